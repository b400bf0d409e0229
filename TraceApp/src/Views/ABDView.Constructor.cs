/*
 * Supplies the parameterless constructor for this partial Xamarin.Forms view, which builds the
 * page from its XAML markup.
 */
using ExifLibrary;
using FormsVideoLibrary;
using TraceApp.Business;
using TraceApp.DAL;
using TraceApp.Events;
using TraceApp.Helpers;
using TraceApp.Ressources;
using TraceApp.ViewModel.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ABDView
    {
        public ABDView()
        {
            // Must run before other members use XAML-named elements, since those fields stay null
            // until it runs.
            InitializeComponent();
        }
    }
}
