using TraceApp.Abstract;
using TraceApp.Model.SQLTableModel;
using TraceApp.Utils;
using TraceApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [FlowSequenceInfo(typeof(GpsMeasurementViewModel), typeof(GpsMeasurementView), FlowKey.GPS_MEASUREMENT)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GpsMeasurementView : TypedContentPageBase<GpsMeasurementViewModel>
    {
    }
}
