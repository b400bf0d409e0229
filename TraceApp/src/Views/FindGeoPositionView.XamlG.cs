/*
 * Loads this page's XAML markup at runtime and links two named elements from it to private fields,
 * so the rest of the class can reach them. The page is tied to FindGeoPositionViewModel and
 * registered in the flow under FlowKey.FindPosition.
 */
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Syncfusion.XForms.ComboBox;
using TraceApp.Abstract;
using TraceApp.Controls;
using TraceApp.Langs;
using TraceApp.Model.CommonModel;
using TraceApp.Model.SQLTableModel;
using TraceApp.UserControl;
using TraceApp.Utils;
using TraceApp.Utils.Helpers;
using TraceApp.ViewModels;
using TraceApp.ViewModels.Toolings;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [FlowSequenceInfo(typeof(FindGeoPositionViewModel), typeof(FindGeoPositionView), FlowKey.FindPosition, false)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FindGeoPositionView : TypedContentPageBase<FindGeoPositionViewModel>
    {
        private void __InitComponentRuntime() {
            // Loading must come first because the named elements and their name scope exist only
            // after the markup is parsed.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml<FindGeoPositionView>(this, typeof(FindGeoPositionView));
            this.FindPosition = NameScopeExtensions.FindByName<TraceApp.Abstract.TypedContentPageBase<TraceApp.ViewModels.FindGeoPositionViewModel>>((Xamarin.Forms.Element)this, "FindPosition");
            // The map element named GpsMap is fetched as the CustomFindGPSMap control type.
            this.GpsMap = NameScopeExtensions.FindByName<TraceApp.UserControl.CustomFindGPSMap>((Xamarin.Forms.Element)this, "GpsMap");
        }
        /// <summary>
        /// Holds the element named FindPosition, typed as the view-model-bound page base.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private TypedContentPageBase<FindGeoPositionViewModel> FindPosition;
        [global::System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private CustomFindGPSMap GpsMap;
    }
}
