/*
 * Code-behind for the dark-theme XAML resource dictionary; the constructor loads its resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.Style
{
    public partial class DarkThemeTraceApp : ResourceDictionary
    {
        public DarkThemeTraceApp()
        {
            InitializeComponent();
        }
    }
}
