// Stand-in for a Chrome Custom Tab (the device's browser): it opens the URL, follows the web's redirects
// and ends where a redirect leaves the web for an app's own scheme (a sign-in's redirect with its code),
// answering that URL; null when a page stays open (the user closes the tab). Each URL opened is appended
// to <app data>/device/browser.log.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Android.App;

namespace TraceApp.Droid
{
    public class ChromeCustomTabsWebView
    {
        private const int MaxRedirects = 10;
        private readonly Activity _activity;

        public ChromeCustomTabsWebView(Activity activity)
        {
            _activity = activity;
        }

        public async Task<string> InvokeAsync(string url)
        {
            var device = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), "device");
            Directory.CreateDirectory(device);
            File.AppendAllText(Path.Combine(device, "browser.log"), url + "\n");
            using (var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                var page = new Uri(url);
                for (var i = 0; i < MaxRedirects; i++)
                {
                    using (var response = await http.GetAsync(page).ConfigureAwait(false))
                    {
                        var location = response.Headers.Location;
                        if (location == null)
                        {
                            return null;
                        }
                        page = location.IsAbsoluteUri ? location : new Uri(page, location);
                        if (page.Scheme != Uri.UriSchemeHttp && page.Scheme != Uri.UriSchemeHttps)
                        {
                            return page.OriginalString;
                        }
                    }
                }
            }
            return null;
        }
    }
}
