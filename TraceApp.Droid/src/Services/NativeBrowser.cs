/*
 * Opens a URL through a ChromeCustomTabsWebView bound to the current main activity, and returns
 * the string that its InvokeAsync call yields.
 */
using System;
using System.Threading.Tasks;
using TraceApp.Services.Interfaces;
namespace TraceApp.Droid.Services
{
    public class NativeBrowser : INativeBrowser
    {

        public async Task<string> LaunchBrowserAsync(string url)
        {
            var chromeCustomTabsWebView = new ChromeCustomTabsWebView(MainActivity.Current);
            string deepLink = await chromeCustomTabsWebView.InvokeAsync(url);
            return deepLink;


        }

    }
}
