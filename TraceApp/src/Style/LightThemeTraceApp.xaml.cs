/*
 * Code-behind for the light-theme XAML resource dictionary; the constructor loads its resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.Style
{
    public partial class LightThemeTraceApp : ResourceDictionary
    {
        public LightThemeTraceApp()
        {
            InitializeComponent();
        }
    }
}
