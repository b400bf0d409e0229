/*
 * Code-behind for a view whose layout is defined entirely in its compiled XAML markup.
 */
using TraceApp.Abstract;
using TraceApp.ViewModels;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanJobQrView
    {
        public ScanJobQrView()
        {
            // Builds the elements declared in XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
