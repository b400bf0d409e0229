/*
 * Code-behind for the geo-position page: it loads the compiled XAML and leaves behaviour to
 * TypedContentPageBase and GeoPositionViewModel, while the attribute registers the page under
 * FlowKey.GeoPosition.
 */
using TraceApp.Abstract;
using TraceApp.Model.SQLTableModel;
using TraceApp.Utils;
using TraceApp.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [FlowSequenceInfo(typeof(GeoPositionViewModel), typeof(GeoPositionView), FlowKey.GeoPosition, true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GeoPositionView : TypedContentPageBase<GeoPositionViewModel>
    {
        public GeoPositionView()
        {
            // Builds the controls declared in the XAML, so they exist before the page appears.
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            // Only runs the base page's appearing logic.
            base.OnAppearing();
        }
    }
}
