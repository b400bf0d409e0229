/*
 * Code-behind for a resource dictionary whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.Resources
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Icons : ResourceDictionary
    {
        public Icons()
        {
            // Loads the XAML-defined resources into this dictionary.
            InitializeComponent();
        }
    }
}
