/*
 * Constructs the ABDItemListView page, whose layout comes from XAML compiled at build time.
 */
namespace TraceApp.Views
{
    using Application = Xamarin.Forms.Application;
    using TraceApp.Abstract;
    using TraceApp.Core;
    using TraceApp.Core.Factory;
    using TraceApp.Factory;
    using TraceApp.Model;
    using TraceApp.Resx;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ABDItemListView : ContentPageBase
    {
        public ABDItemListView()
        {
            // Builds the XAML-defined elements; any code using named elements must run after this
            // call.
            InitializeComponent();
        }
    }
}
