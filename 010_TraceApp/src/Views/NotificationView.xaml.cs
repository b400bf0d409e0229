#region Using

using TraceApp.Abstract;
using TraceApp.DAL;
using TraceApp.DAL.NotificationClasses;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;
using TraceApp.ViewModels;
using TraceApp.Utils;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using TraceApp.Configuration;
using Dranelia_XamarinWidgets.DataList;
using GF_Ui;
using GF_Ui.Controls;
using Dranelia_XamarinWidgets.Menu;
using TraceApp.Utils.Log;

#endregion

namespace TraceApp.Views
{
    [FlowSequenceInfo(typeof(NotificationViewModel), typeof(NotificationView), FlowKey.NotificationFlow,
        true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationView : TypedContentPageBase<NotificationViewModel>
    {
        /// <summary>
        /// Screen for the notification flow, typed to NotificationViewModel through its base class.
        /// </summary>
        public NotificationView()
        {
            // Creates the controls declared in this page's XAML, so it must run before any named
            // element is touched.
            InitializeComponent();
        }
    }
}
