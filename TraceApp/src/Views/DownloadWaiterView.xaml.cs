/*
 * Code-behind for a XAML page, compiled ahead of time, whose constructor only loads its markup.
 */
using TraceApp.Abstract;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DownloadWaiterView : ContentPageBase
    {
        public DownloadWaiterView()
        {
            // Creates the controls declared in the XAML; they cannot be used before this call.
            InitializeComponent();
        }
    }
}
