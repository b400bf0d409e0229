/*
 * Defines the Xamarin.Forms page for the notification flow, tied by attribute to
 * NotificationViewModel and FlowKey.NotificationFlow, with its XAML compiled at build time.
 */
#region Using

using TraceApp.Abstract;
using TraceApp.DAL;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;
using TraceApp.ViewModels;
using TraceApp.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using GF_Ui;

#endregion

namespace TraceApp.Views
{
    [FlowSequenceInfo(typeof(NotificationViewModel), typeof(NotificationView), FlowKey.NotificationFlow,
        true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationView : TypedContentPageBase<NotificationViewModel>
    {
        public NotificationView()
        {
            // Loads the compiled XAML layout; named elements from the markup are unset until this
            // call returns.
            InitializeComponent();
        }
    }
}
