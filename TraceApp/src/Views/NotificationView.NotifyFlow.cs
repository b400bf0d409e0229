using TraceApp.Abstract;
using TraceApp.Converter;
using TraceApp.Model.SQLTableModel;
using TraceApp.Resx;
using TraceApp.Utils;
using TraceApp.ViewModels;
using TraceApp.Views.Stencil;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [FlowSequenceInfo(typeof(NotificationViewModel), typeof(NotificationView), FlowKey.Notify, true)]
    public partial class NotificationView : TypedContentPageBase<NotificationViewModel>
    {
    }
}
