/*
 * Keeps the screen on while enabled by adding or clearing KeepScreenOn on the window of
 * Forms.Context, which is expected to be an Activity; the flag lasts only as long as that window.
 */
using Android.Views;
using TraceApp.Services.Interfaces;
using Xamarin.Forms;

namespace TraceApp.Droid.Services
{
    public class WakeDeviceService : IWakeDeviceService
    {
        public void SetWakeMode(bool on)
        {
            Window w = (Xamarin.Forms.Forms.Context as Android.App.Activity).Window;

            if (on)
            {
                w.AddFlags(WindowManagerFlags.KeepScreenOn);
            }
            else
            {
                w.ClearFlags(WindowManagerFlags.KeepScreenOn);
            }
        }
    }
}
