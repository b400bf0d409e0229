/*
 * Code-behind for a XAML page that derives from TypedContentPageBase with ScanLinkedViewModel as
 * its type argument.
 */
using TraceApp.Abstract;
using TraceApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanLinkedView : TypedContentPageBase<ScanLinkedViewModel>
    {
        public ScanLinkedView()
        {
            // Builds the controls declared in the page's XAML, which must happen before code uses
            // them.
            InitializeComponent();
        }
    }
}
