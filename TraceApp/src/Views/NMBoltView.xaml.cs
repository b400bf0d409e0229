/*
 * Code-behind for the bolt page. It takes its view model from the base class's Model and uses it
 * as the binding context. Focusing an entry that shows "0" clears it. Picking a chart point opens
 * that bolt. Editing the entry recolors the selected bolt unless a shared flag suppresses it.
 */
using System.Collections.ObjectModel;
using TraceApp.StatiClass;
using TraceApp.Utils;
using TraceApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TraceApp.Abstract;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [FlowSequenceInfo(typeof(NMBoltViewModel), typeof(NMBoltView), FlowKey.NMBolt, false)]
    public partial class NMBoltView : TypedContentPageBase<NMBoltViewModel>
    {
        NMBoltViewModel nmBoltViewModel;
        public NMBoltViewModel NMBoltViewModel
        {
            get => nmBoltViewModel;
            set
            {
                // Returning early on the same instance avoids a redundant property-changed
                // notification.
                if (Equals(nmBoltViewModel, value))
                    return;
                nmBoltViewModel = value;
                OnPropertyChanged(nameof(NMBoltViewModel));
            }
        }

        public NMBoltView()
        {
            InitializeComponent();

            // Assigning through the property sets BindingContext and NMBoltViewModel to one
            // instance.
            BindingContext = NMBoltViewModel = Model;
        }


        void OnManualEntryFocusedChanged(object sender, FocusEventArgs args)
        {
            if (sender is Entry e)
            {
                if (e.IsFocused)
                {
                    // Only an exact "0" is cleared; any other text stays on focus.
                    if (e.Text == "0")
                        e.Text = string.Empty;

                }
                
            }
        }


        void SfChart_SelectionChanged(object sender, Syncfusion.SfChart.XForms.ChartSelectionEventArgs e)
        {
            // Negative indices are skipped, so no item lookup or navigation happens.
            if (e.SelectedDataPointIndex >= 0)
            {
                var bolt = (e.SelectedSeries.ItemsSource as ObservableCollection<BoltItem>)[e.SelectedDataPointIndex];
                (BindingContext as NMBoltViewModel)?.GoToBolt(bolt.BoltId);
            }
        }

        private void ManualEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // While ProductFilter.PreventTorqueTextchanged is true, text changes leave the bolt
            // color unchanged.
            if (!ProductFilter.PreventTorqueTextchanged)
            {
                (BindingContext as NMBoltViewModel).UpdateSelectedBoltColor();
            }
        }

       
    }
}
