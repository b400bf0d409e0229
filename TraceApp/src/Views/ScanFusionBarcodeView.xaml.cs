/*
 * Code-behind for a XAML page typed with ScanFusionBarcodeViewModel through TypedContentPageBase;
 * it only loads its compiled markup.
 */
using TraceApp.Abstract;
using TraceApp.Resx;
using TraceApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanFusionBarcodeView : TypedContentPageBase<ScanFusionBarcodeViewModel>
    {
		
        public ScanFusionBarcodeView()
        {
            // Creates the controls declared in the page's XAML, so named elements exist only after
            // this call.
            InitializeComponent();
        }

    }
}
