/*
 * XAML page code-behind deriving from TypedContentPageBase with ScanEANAndTraceabilityViewModel as
 * its type argument; it adds no logic of its own.
 */
using TraceApp.Abstract;
using TraceApp.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.QrCode;





namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanEANAndTraceabilityView : TypedContentPageBase<ScanEANAndTraceabilityViewModel>
    {
        #region Constructor
        public ScanEANAndTraceabilityView()
        {
            // Builds the controls declared in the page's XAML, which the XamlCompilation attribute
            // compiles at build time.
            InitializeComponent();
        }
        #endregion
    }
}
