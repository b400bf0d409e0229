/*
 * Runs the app's ChromeCustomTabsWebView against an HttpListener on a free local port. On that
 * listener, /authorize redirects to /login, /login redirects to the app's scheme, and /page
 * answers 200. InvokeAsync must return the redirect that leaves for the app's scheme, and return
 * null when a page ends without one. Each opened URL must be logged to
 * Documents/device/browser.log under HOME, which points at a temporary folder and is restored
 * afterwards.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using TraceApp.Droid;
using Xunit;

namespace TraceApp.Tests.Start
{
    /// <summary>
    /// The Custom Tab stand-in against a local web: redirects are followed until one leaves for the
    /// app's scheme.
    /// </summary>
    [Collection(Business.AppDataFolder.Name)]
    public class BrowserTests
    {
        [Fact]
        public async Task EndsOnTheRedirectToTheAppsSchemeAndLogsTheUrlOpened()
        {
            var oldHome = Environment.GetEnvironmentVariable("HOME");
            var home = Directory.CreateTempSubdirectory("traceapp-browser-").FullName;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // The port comes from a listener started and stopped at once, then reused for
            // HttpListener.
            var web = $"http://localhost:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add(web);
            listener.Start();
            // The discarded task answers requests until the listener is disposed at the end of the
            // test. Every path except /page gets a 302.
            _ = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    var path = context.Request.Url.AbsolutePath;
                    context.Response.StatusCode = path == "/page" ? 200 : 302;
                    context.Response.RedirectLocation = path == "/authorize" ? "/login?step=2" : path == "/login" ? "com.vendor.traceapp:/oauth2redirect?code=c1&state=s1" : null;
                    context.Response.Close();
                }
            });
            try
            {
                Environment.SetEnvironmentVariable("HOME", home);
                var browser = new ChromeCustomTabsWebView(null);

                Assert.Equal("com.vendor.traceapp:/oauth2redirect?code=c1&state=s1", await browser.InvokeAsync(web + "authorize?client_id=x"));
                Assert.Null(await browser.InvokeAsync(web + "page"));
                // The log holds the URLs passed to InvokeAsync, in order, and not the redirect
                // targets.
                Assert.Equal(new[] { web + "authorize?client_id=x", web + "page" }, File.ReadAllLines(Path.Combine(home, "Documents", "device", "browser.log")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOME", oldHome);
            }
        }
    }
}
