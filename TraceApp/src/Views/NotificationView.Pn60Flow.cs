/*
 * Declares the notification page for the PN_60 flow step, linking it to NotificationViewModel
 * through the flow attribute and building its layout from compiled XAML.
 */
using Rg.Plugins.Popup.Extensions;

using TraceApp.Abstract;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;
using TraceApp.Resx;
using TraceApp.Utils;
using TraceApp.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static TraceApp.Model.NewBag;

namespace TraceApp.Views
{
    [FlowSequenceInfo(typeof(NotificationViewModel), typeof(NotificationView), FlowKey.PN_60, true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NotificationView : TypedContentPageBase<NotificationViewModel>
	{
		public NotificationView ()
		{
			// Loads the page's compiled XAML layout; named elements are only set after this call.
			InitializeComponent ();
		}
	}
}
