using TraceApp.Abstract;
using TraceApp.ViewModels;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    /// <summary>
    /// First torque page: the tool used (brand, model, serial number) and its picture. Route
    /// NMManualTorqueViewModel.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NMManualTorqueView : TypedContentPageBase<NMManualTorqueViewModel>
    {
        public NMManualTorqueView()
        {
            InitializeComponent();
        }
    }
}
