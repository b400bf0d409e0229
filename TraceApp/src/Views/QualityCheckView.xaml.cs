/*
 * Code-behind for the quality-check page, typed to QualityCheckViewModel; tapping a list row
 * passes that item to the view model as the selected step.
 */
using TraceApp.Abstract;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;
using TraceApp.Resx;
using TraceApp.UserControl;
using TraceApp.Utils;
using TraceApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [FlowSequenceInfo(typeof(QualityCheckViewModel), typeof(QualityCheckView), FlowKey.Cmm, true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QualityCheckView : TypedContentPageBase<QualityCheckViewModel>
    {
        public QualityCheckView()
        {
            InitializeComponent();
        }

        private void ListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // A tapped item that is not a StepDataModel becomes null here, which clears the
            // selection.
            Model.SelectedQcStep = e.Item as StepDataModel;
        }
    }
}
