/*
 * A non-bindable Android service that calls the app's ManageKill when the user removes the app's
 * task, for example by swiping it from recent apps.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Plugin.CurrentActivity;
using Xamarin.Forms;

namespace TraceApp.Droid.Services
{
    [Service()]
    public class EndBehaviorService : Service
    {
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override void OnTaskRemoved(Intent rootIntent)
        {
            (Xamarin.Forms.Application.Current as App)?.ManageKill();
            base.OnTaskRemoved(rootIntent);
        }
    }
}
