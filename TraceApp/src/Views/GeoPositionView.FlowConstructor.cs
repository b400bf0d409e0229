/*
 * Page constructor that loads the compiled XAML, registers the page element with the interop
 * globals, and binds one new view model shared with flow.
 */
using TraceApp.Model;
using TraceApp.Utils;
using TraceApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [FlowSequenceInfo(typeof(GeoPositionViewModel), typeof(GeoPositionView), SQLTableModel.FlowKey.Geoposition, true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GeoPositionView : Abstract.TypedContentPageBase<GeoPositionViewModel>
    {
        public GeoPositionView()
        {
            // Must run first so GeoPositionPage is set before Set uses it.
            InitializeComponent();

            var g = new Dranelia.InterApp.Xamarin.XamarinGlobals();
            g.Set(this.GeoPositionPage, true);

            // The chained assignment makes flow.viewModel and BindingContext the same instance.
            BindingContext = flow.viewModel = new GeoPositionViewModel(flow);
        }
    }
}
