/*
 * Xamarin.Forms page bound to WeldingAutoInProgressViewModel, which its FlowSequenceInfo attribute
 * pairs with this view under the welding journey flow key.
 */
using TraceApp.Abstract;
using TraceApp.Utils;
using TraceApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [FlowSequenceInfo(typeof(WeldingAutoInProgressViewModel), typeof(WeldingAutoInProgressView), TraceApp.Model.SQLTableModel.FlowKey.WELDING_JOURNEY, false)]
    public partial class WeldingAutoInProgressView : TypedContentPageBase<WeldingAutoInProgressViewModel>
    {
        public WeldingAutoInProgressView()
        {
            // Builds the controls from the compiled XAML, so they stay null until this runs.
            InitializeComponent();
        }
    }
}
