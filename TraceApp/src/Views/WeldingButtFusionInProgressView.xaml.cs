/*
 * Xamarin.Forms page for the welding butt-fusion in-progress step, tied through its attribute and
 * typed base class to its view model and the welding flow key.
 */
using TraceApp.Utils;
using TraceApp.ViewModels;
using TraceApp.Model.SQLTableModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [FlowSequenceInfo(typeof(WeldingButtFusionInProgressViewModel), typeof(WeldingButtFusionInProgressView), FlowKey.Welding, false)]
    public partial class WeldingButtFusionInProgressView : Abstract.TypedContentPageBase<WeldingButtFusionInProgressViewModel>
    {
        public WeldingButtFusionInProgressView()
        {
            // Builds the compiled XAML layout; named elements are unset until this runs.
            InitializeComponent();
        }
    }
}
