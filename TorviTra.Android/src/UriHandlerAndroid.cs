/*
 * Launches an Android app for a URI. IUriFix.FixScheme maps the URI to a package id, and that
 * package's launch intent is started from the application context. The result is false when the
 * package has no launch intent or any step throws.
 */
using Android.App;
using TorviTra.Interfaces;
using System;
using System.Threading.Tasks;

namespace TorviTra
{
    public class UriHandlerAndroid : IUriHandler
    {
        protected IUriFix UriFix;

        public UriHandlerAndroid(IUriFix uriFix)
        {
            UriFix = uriFix;
        }

        public Task<bool> OpenUri(string uri, string source_app = "")
        {
            try
            {
                var packageId = UriFix.FixScheme(uri);
                var intent = Application.Context.PackageManager.GetLaunchIntentForPackage(packageId);
                if (intent != null)
                {
                    // NewTask is required here because the application context is not an activity.
                    intent.AddFlags(global::Android.Content.ActivityFlags.NewTask | global::Android.Content.ActivityFlags.MultipleTask);
                    Application.Context.StartActivity(intent);
                    return Task.FromResult(true);
                }
            }
            catch (Exception)
            {
            }
            return Task.FromResult(false);
        }
    }
}
