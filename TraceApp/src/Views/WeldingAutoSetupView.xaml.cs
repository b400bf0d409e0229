/*
 * Code-behind for the XAML page paired with WeldingAutoSetupViewModel under flow key
 * WeldingBuserInit.
 */
using TraceApp.Abstract;
using TraceApp.Utils;
using TraceApp.ViewModels;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [FlowSequenceInfo(typeof(WeldingAutoSetupViewModel), typeof(WeldingAutoSetupView), TraceApp.Model.SQLTableModel.FlowKey.WeldingBuserInit, false)]
    public partial class WeldingAutoSetupView : TypedContentPageBase<WeldingAutoSetupViewModel>
    {
        public WeldingAutoSetupView()
        {
            // Loads the page's controls from its build-time compiled XAML before anything can use
            // them.
            InitializeComponent();
        }
    }
}
