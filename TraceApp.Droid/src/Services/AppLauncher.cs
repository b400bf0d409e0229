/*
 * Opens the system details screen for this app's own package, where the user can review its
 * settings and permissions.
 */
using Android.Content;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using TraceApp.Utils;

namespace TraceApp.Droid.Services
{
    public class AppLauncher : IAppLauncher
    {
        public Task OpenAppSettings()
        {
            // When no activity is current the application context is used; the NewTask flag set
            // below is what lets a non-activity context start an activity.
            var context = Platform.CurrentActivity ?? Platform.AppContext;

            var intent = new Intent();
            intent.SetAction(Android.Provider.Settings.ActionApplicationDetailsSettings);
            intent.AddCategory(Intent.CategoryDefault);
            // The "package:" URI tells the settings screen which app's details to show.
            intent.SetData(Android.Net.Uri.Parse("package:" + Platform.AppContext.PackageName));

            var flags = ActivityFlags.NewTask | ActivityFlags.NoHistory | ActivityFlags.ExcludeFromRecents;

            intent.SetFlags(flags);
            context.StartActivity(intent);

            return Task.CompletedTask;
        }
    }
}
