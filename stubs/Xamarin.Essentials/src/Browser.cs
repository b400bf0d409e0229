// Stand-in for Xamarin.Essentials' Browser and Launcher: the browser and the other apps are device stand-ins;
// each URL opened is appended to <app data>/device/browser.log, each launch to <app data>/device/launches.log.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode
    {
        SystemPreferred = 0,
        External = 1
    }

    public static class Browser
    {
        public static Task<bool> OpenAsync(string uri) => OpenAsync(uri, BrowserLaunchMode.SystemPreferred);

        public static Task<bool> OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            if (string.IsNullOrWhiteSpace(uri))
            {
                throw new ArgumentNullException(nameof(uri));
            }
            return OpenAsync(new Uri(uri), launchMode);
        }

        public static Task<bool> OpenAsync(Uri uri) => OpenAsync(uri, BrowserLaunchMode.SystemPreferred);

        /// <summary>
        /// Here launchMode is ignored and the result is always true, unlike Xamarin.Essentials,
        /// which uses the mode to choose between an in-app browser and the external one.
        /// </summary>
        public static Task<bool> OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }
            DeviceFiles.AppendLog("browser.log", uri.OriginalString);
            return Task.FromResult(true);
        }
    }

    public static class Launcher
    {
        public static Task<bool> OpenAsync(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri))
            {
                throw new ArgumentNullException(nameof(uri));
            }
            DeviceFiles.AppendLog("launches.log", new Uri(uri).OriginalString);
            return Task.FromResult(true);
        }
    }
}
