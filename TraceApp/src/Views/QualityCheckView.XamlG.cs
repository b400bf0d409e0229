/*
 * Loads this page's XAML layout at runtime and stores the element named "QualityCheckPage" in a
 * typed field, while the attributes tie the page to its XAML file and to QualityCheckViewModel
 * under the quality-check flow key.
 */
using TraceApp.Abstract;
using TraceApp.ViewModels;
using TraceApp.Model.SQLTableModel;
using TraceApp.Utils;
using Xamarin.Forms;


namespace TraceApp.Views
{
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Views/QualityCheckView.xaml")]
    [FlowSequenceInfo(typeof(QualityCheckViewModel), typeof(QualityCheckView), FlowKey.QualityCheck, true)]
    public partial class QualityCheckView : TypedContentPageBase<QualityCheckViewModel>
    {
        [global::System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private TypedContentPageBase<TraceApp.ViewModels.QualityCheckViewModel> QualityCheckPage;

        private void __InitComponentRuntime()
        {
            // Loading must come first, because named elements exist only after the XAML is parsed.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(QualityCheckView));
            // The generic type must match the element's actual type, or the lookup's cast fails.
            QualityCheckPage = this.FindByName<TraceApp.Abstract.TypedContentPageBase<TraceApp.ViewModels.QualityCheckViewModel>> ("QualityCheckPage");
        }
    }
}
