/*
 * Shows toast messages: LongAlert posts to the main thread, while ShortAlert builds and shows the
 * toast on the caller's thread.
 */
using Android.App;
using TraceApp.Services.Interfaces;
using Android.Widget;
using Xamarin.Essentials;

namespace TraceApp.Droid.Services
{
	public class MessageService : IMessageService
    {
		public void LongAlert(string message)
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				Toast.MakeText(Application.Context, message, ToastLength.Long).Show();

			});
		}

		public void ShortAlert(string message)
		{
			Toast.MakeText(Application.Context, message, ToastLength.Short).Show();
		}
    }
}
