 /*
  * A Xamarin.Forms settings page bound to its typed view-model; each entry's text-change handler
  * asks that view-model to refresh its flange, gasket or adaptor data.
  */
 using Xamarin.Forms;
 using Xamarin.Forms.Xaml;
using TraceApp.Abstract;
using TraceApp.Resx;
using TraceApp.Utils;
using TraceApp.ViewModels;

namespace TraceApp.Views
{
    [FlowSequenceInfo(typeof(NMSettingsViewModel), typeof(NMSettingsView), TraceApp.Model.SQLTableModel.FlowKey.Unknown, false)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NMSettingsView : TypedContentPageBase<NMSettingsViewModel>
    {
        private NMSettingsViewModel nmSettingsViewModel;
        public NMSettingsViewModel NMSettingsViewModel
        {
            get => nmSettingsViewModel;
            set
            {
                // Equals(object, object) tolerates null, so re-assigning the same instance or null
                // raises no change notification.
                if (Equals(nmSettingsViewModel, value))
                {
                    return;
                }

                nmSettingsViewModel = value;
                OnPropertyChanged();
            }
        }

        public NMSettingsView()
        {
            InitializeComponent();
            // One Model instance becomes both binding context and property, so the handlers reach
            // the object the XAML binds to.
            BindingContext = NMSettingsViewModel = Model;

        }
        /// <summary>
        /// The null-conditional call skips the update if the binding context is not an
        /// NMSettingsViewModel.
        /// </summary>
        void Flange_Entry_Completed(object sender, TextChangedEventArgs e)
        {

            (BindingContext as NMSettingsViewModel)?.UpdateFlangeInfo();
       
        }
        void Gasket_Entry_Completed(object sender, TextChangedEventArgs e)
        {
            (BindingContext as NMSettingsViewModel)?.UpdateGasketInfo();
        }

        void Adaptor_Entry_Completed(object sender, TextChangedEventArgs e)
        {
            (BindingContext as NMSettingsViewModel)?.UpdateAdaptorInfo();
        }
    }
}
