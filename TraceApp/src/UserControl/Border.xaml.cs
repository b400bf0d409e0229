/*
 * Border control built on Syncfusion's SfBorder, with its content defined in the paired XAML.
 */
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.UserControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Border : SfBorder
    {
        public Border()
        {
            InitializeComponent();
        }
    }
}
