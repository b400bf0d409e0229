using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.UserControl
{
    /// <summary>
    /// Layer laid over a ZXingScannerView; the pages put their instructions and buttons in its rows.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ZXingOverlay : Grid
    {
        public ZXingOverlay()
        {
            InitializeComponent();
        }
    }
}
