/*
 * A Xamarin.Forms content view whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.UserControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SyncButtons : ContentView
    {
        public SyncButtons()
        {
            // Builds the XAML-defined children, so they exist only after this call.
            InitializeComponent();
        }
    }
}
