using Syncfusion.XForms.ComboBox;
using TraceApp.Abstract;
using TraceApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewABDView : TypedContentPageBase<NewABDViewModel>
    {
        public NewABDView()
        {
            InitializeComponent();
        }

        private void SfComboBox_OnSelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            // Stores the chosen job as text in JobName.Model, the same property the job combo box
            // binds two-way; a null value clears it.
            Model.JobName.Model = e.Value?.ToString();
        }
    }
}
