/*
 * Defines a scan page, compiled from XAML at build time, whose constructor only loads its markup
 * layout.
 */
using TraceApp.Abstract;
using TraceApp.Factory;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewScanView : ContentPageBase
    {
        public NewScanView()
        {
            // Builds the controls declared in the XAML; without it the page shows nothing.
            InitializeComponent();
        }
    }
}
