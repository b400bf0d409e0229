/*
 * Code-behind for a page typed to JobDataViewModel that tracks which of two tabs, "Job" or
 * "Construction", is current and copies the job picked in a Syncfusion combo box into the view
 * model's SelectedJob.
 */
using System;

using Xamarin.Forms;
using TraceApp.Abstract;
using TraceApp.ViewModels;
using Xamarin.Forms.Xaml;
using TraceApp.Utils;
using Syncfusion.XForms.ComboBox;
using TraceApp.Model;
using SelectionChangedEventArgs = Syncfusion.XForms.ComboBox.SelectionChangedEventArgs;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [FlowSequenceInfo(typeof(JobDataViewModel), typeof(JobDataView), TraceApp.Model.SQLTableModel.FlowKey.Job, true)]
    public partial class JobDataView : TypedContentPageBase<JobDataViewModel>
    {
        string _CurrentTab;
        public string CurrentTab
        {
            get => _CurrentTab;
            set
            {
                // An ordinal, case-sensitive comparison; assigning the same tab again raises no
                // change notification.
                if (String.Equals(_CurrentTab, value))
                    return;

                _CurrentTab = value;
                OnPropertyChanged();
            }
        }

        public JobDataView()
        {
            InitializeComponent();

            // Set after InitializeComponent, so the page starts on the "Job" tab.
            CurrentTab = "Job";
        }

        void TabJob_Clicked(object sender, EventArgs e)
        {
            CurrentTab = "Job";
        }

        void TabConstruction_Clicked(object sender, EventArgs e)
        {
            CurrentTab = "Construction";
        }

        void SfComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection or one that is not a JobModel leaves SelectedJob unchanged.
            if (e.Value is JobModel mm)
            {
                Model.SelectedJob = mm;
            }
        }
    }
}
