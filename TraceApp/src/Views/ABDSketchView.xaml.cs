/*
 * Code-behind for a compiled XAML page, typed to ABDSketchViewModel through its generic base page.
 */
using TraceApp.Abstract;
using TraceApp.Model;
using TraceApp.Resx;
using TraceApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ABDSketchView : TypedContentPageBase<ABDSketchViewModel>
    {
        public ABDSketchView()
        {
            // Builds the page's XAML-declared controls; named elements stay unset until this call
            // runs.
            InitializeComponent();
        }
    }
}
