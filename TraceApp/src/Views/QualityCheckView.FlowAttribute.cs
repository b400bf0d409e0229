using TraceApp.Abstract;
using TraceApp.Extensions;
using TraceApp.ViewModels;
using TraceApp.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TraceApp.Model.SQLTableModel;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [FlowSequenceInfo(typeof(QualityCheckViewModel), typeof(QualityCheckView), FlowKey.QualityCheckView, true)]
    public partial class QualityCheckView : TypedContentPageBase<QualityCheckViewModel>
    {
    }
}
