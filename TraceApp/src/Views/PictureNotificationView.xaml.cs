/*
 * Code-behind page for picture notifications, typed to PictureNotificationViewModel and registered
 * in the Notify flow with its flag set to false, unlike NotificationView's true.
 */
using FFImageLoading.Forms;
using TraceApp.Abstract;
using TraceApp.Model.SQLTableModel;
using TraceApp.UserControl;
using TraceApp.Utils;
using TraceApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TraceApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [FlowSequenceInfo(typeof(PictureNotificationViewModel), typeof(PictureNotificationView), FlowKey.Notify, false)]
    public partial class PictureNotificationView : TypedContentPageBase<PictureNotificationViewModel>
    {
        public PictureNotificationView()
        {
            // Builds the compiled XAML layout; named markup elements stay null until this runs.
            InitializeComponent();
        }
    }
}
