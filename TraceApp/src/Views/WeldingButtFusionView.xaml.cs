/*
 * Declares the butt fusion welding page, whose attribute ties it to WeldingButtFusionViewModel
 * under the WeldingButtFusion flow key.
 */
using TraceApp.Abstract;
using TraceApp.Utils;
using TraceApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    /// <summary>
    /// View werden für Fusion Schweißen benutzt
    /// </summary>
    [FlowSequenceInfo(typeof(WeldingButtFusionViewModel), typeof(WeldingButtFusionView), TraceApp.Model.SQLTableModel.FlowKey.WeldingButtFusion, false)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WeldingButtFusionView : ContentPageBase
    {

        public WeldingButtFusionView()
        {
            // Builds the page from its build-time compiled XAML, so named controls stay null until
            // this call.
            InitializeComponent();

        }

    }// class WeldingButtFusionView
}
