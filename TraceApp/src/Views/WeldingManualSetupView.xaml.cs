/*
 * Code-behind pairing this XAML page with WeldingManualSetupViewModel under the MANUAL_WELD flow
 * key, which the attribute records.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TraceApp.Abstract;
using TraceApp.Model;
using TraceApp.ViewModels;
using TraceApp.Extensions;
using TraceApp.Resx;
using TraceApp.Utils;

namespace TraceApp.Views
{
    [FlowSequenceInfo(typeof(WeldingManualSetupViewModel), typeof(WeldingManualSetupView), TraceApp.Model.SQLTableModel.FlowKey.MANUAL_WELD, false)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WeldingManualSetupView : TypedContentPageBase<WeldingManualSetupViewModel>
    {
        public WeldingManualSetupView()
        {
            // Builds the controls declared in the compiled XAML; code touching them must run after
            // this call.
            InitializeComponent();
        }
    }
}
