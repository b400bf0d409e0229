/*
 * A Xamarin.Forms page typed to QualityCheckStepViewModel, with an attribute that pairs that view
 * model and this view under FlowKey.FlowClearance; its layout comes from XAML compiled at build
 * time.
 */
using TraceApp.Abstract;
using TraceApp.Model.SQLTableModel;
using TraceApp.Utils;
using TraceApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xfs = Xamarin.Forms;
using LorleLix;
using Newtonsoft.Json;
using TraceApp.Views;
using TraceApp.Business.LocalRulesEngine;
using Dranelia.Xamarin.Forms;

namespace TraceApp.Views
{
    [FlowSequenceInfo(typeof(QualityCheckStepViewModel), typeof(QualityCheckStepView), FlowKey.FlowClearance, false)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QualityCheckStepView : TypedContentPageBase<QualityCheckStepViewModel>
    {
        public QualityCheckStepView()
        {
            // Builds the controls declared in XAML, so this call must come before any code in the
            // constructor touches them.
            InitializeComponent();
        }
    }
}
