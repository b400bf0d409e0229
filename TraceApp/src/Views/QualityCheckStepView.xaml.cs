/*
 * Defines the page for a quality-check step, linked by its attribute to QualityCheckStepViewModel
 * and the quality-check flow key, and typed on that view model through its base page.
 */
using TraceApp.Abstract;
using TraceApp.Model.Flows;
using TraceApp.Model.SQLTableModel;
using TraceApp.Native.FilePicker;
using TraceApp.Utils;
using TraceApp.ViewModels;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [FlowSequenceInfo(typeof(QualityCheckStepViewModel), typeof(QualityCheckStepView), FlowKey.FLOW_QUALITY_CHECK, false)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QualityCheckStepView : TypedContentPageBase<QualityCheckStepViewModel>
    {
        public QualityCheckStepView()
        {
            // Loads the compiled XAML layout; the constructor does nothing else.
            InitializeComponent();
        }
    }
    
}
