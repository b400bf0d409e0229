/*
 * StartedApp launches the app's Android assembly through AndroidDevice, with HOME pointed at a new
 * temporary folder and console output captured. Its Dispose stops the device and puts HOME and the
 * console back. It serves as a class fixture, or, given a link, as one start per using block.
 * StartTests checks that a plain start lands on EntryPointView and that every type bound in the
 * container resolves. LinkStartTests starts twice with links and checks where each start ends and
 * what it saved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AndroidHost;
using InterApp.DI;
using Ninject;
using TorviTra;
using TorviTra.Interfaces;
using TraceApp.Droid;
using TraceApp.Droid.Services;
using TraceApp.Services;
using TraceApp.Services.Interfaces;
using TraceApp.ViewModels;
using TraceApp.Views;
using Xamarin.Forms;
using Xunit;

namespace TraceApp.Tests.Start
{
    using App = global::TraceApp.App;

    /// <summary>
    /// The app started once as the launcher starts it, over a fresh app data folder, its console
    /// output kept.
    /// </summary>
    public sealed class StartedApp : IDisposable
    {
        /// <summary>
        /// HOME and the console writer are captured at construction so Dispose can restore them for
        /// the later tests in the collection.
        /// </summary>
        private readonly string _oldHome = Environment.GetEnvironmentVariable("HOME");
        private readonly TextWriter _console = Console.Out;
        private readonly StringWriter _log = new StringWriter();

        public StartedApp() : this(null)
        {
        }

        internal StartedApp(string link)
        {
            // AppData is a Documents folder inside a new temporary folder, and HOME is set to that
            // folder, so the app's files land under HOME/Documents.
            AppData = Directory.CreateDirectory(Path.Combine(Directory.CreateTempSubdirectory("traceapp-start-").FullName, "Documents")).FullName;
            Environment.SetEnvironmentVariable("HOME", Path.GetDirectoryName(AppData));
            // Synchronized because the app's threads may write while the test reads Log.
            Console.SetOut(TextWriter.Synchronized(_log));
            // Launched last so that the start's output and files go to the redirected console and
            // the new HOME.
            Device = AndroidDevice.Launch(typeof(MainActivity).Assembly, link);
        }

        public AndroidDevice Device { get; }

        public string AppData { get; }

        public string Log => _log.ToString();

        public void Dispose()
        {
            // The device is stopped before the console is restored, so its last output still goes
            // to the captured log.
            Device.Stop();
            Console.SetOut(_console);
            Environment.SetEnvironmentVariable("HOME", _oldHome);
        }
    }

    [Collection(Business.AppDataFolder.Name)]
    public class StartTests : IClassFixture<StartedApp>
    {
        private readonly StartedApp _started;

        public StartTests(StartedApp started)
        {
            _started = started;
        }

        [Fact]
        public void StartEndsOnEntryPointViewAndTheContainerResolvesEveryService()
        {
            // SplashActivity (no history) started MainActivity with an intent of its own.
            var activity = Assert.Single(_started.Device.Activities);
            Assert.Same(MainActivity.Current, activity);
            Assert.Null(activity.Intent.Action);

            var app = Assert.IsType<App>(Application.Current);
            Assert.Same(App.CurrentApp, app);
            Assert.IsType<ShellWelcome>(app.MainPage);
            // The navigation line shows that EntryPointView actually appeared, not only that it
            // was built.
            Assert.Contains("[NAV] Page appear: TraceApp.Views.EntryPointView", _started.Log);
            // ILanguageService asked Localize, which asked DroidInstallModules (Dranelia.AndroidNativeBinding's binding) for the languages.
            Assert.Contains("Need to be installed languages: ", _started.Log);
            var page = Assert.IsType<EntryPointView>(MainActivity.Current.ShownPage);
            var model = Assert.IsType<EntryPointViewModel>(page.Model);
            // No credential in a new app data folder: the view model offers the login.
            Assert.True(SpinWait.SpinUntil(() => model.EnableLoginButton, TimeSpan.FromSeconds(10)));

            // Reads the kernel's private binding table to list every bound service type. Each type
            // is resolved through the generic Resolve by reflection, and failures are collected so
            // that one run reports them all.
            var bindings = (IDictionary)typeof(StandardKernel).GetField("_bindings", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(app.Container);
            var failures = new List<string>();
            foreach (Type service in bindings.Keys)
            {
                try
                {
                    Assert.NotNull(typeof(DIContainer).GetMethod(nameof(DIContainer.Resolve), Type.EmptyTypes).MakeGenericMethod(service).Invoke(app.Container, null));
                }
                catch (TargetInvocationException e)
                {
                    // Invoke wraps the resolve error, so the inner exception carries the real
                    // message.
                    failures.Add(service.Name + ": " + e.InnerException.Message);
                }
            }
            Assert.True(failures.Count == 0, string.Join("\n", failures));
            // A few interfaces are then checked for their Android implementations.
            Assert.IsType<UriHandlerXamarin>(app.Container.Resolve<IUriHandler>());
            Assert.IsType<InterAppAndroid>(app.Container.Resolve<IInterApp>());
            Assert.IsType<Localize>(app.Container.Resolve<ILocalize>());
            Assert.IsType<NativeBrowser>(app.Container.Resolve<INativeBrowser>());
        }
    }

    [Collection(Business.AppDataFolder.Name)]
    public class LinkStartTests
    {
        [Fact]
        public void LinksStartMainActivityWithTheirUrlAndAbdFlag()
        {
            // The extra text a%3Bb is URL-decoded to a;b, which is what the shared file must hold.
            using (var welding = new StartedApp("com.teltalin.traceapp://weldingair?Status=PROTOCOL&titleID=W1&android.intent.extra.TEXT=a%3Bb"))
            {
                Assert.IsType<MainActivity>(Assert.Single(welding.Device.Activities));
                // The log shows the link rewritten to the app's own scheme, keeping Status and
                // titleID.
                Assert.Contains("uri received: tracktracescheme://com.teltalin.trace-app/?Status=PROTOCOL&titleID=W1", welding.Log);
                // The protocol file the welding app sent, kept where IncomingUriParser reads it.
                var file = Path.Combine(welding.AppData, "WeldinAir", "TraceApp_Share", "W1.txt");
                // Polled through ReadShared because the file appears only after the start returns.
                Assert.True(SpinWait.SpinUntil(() => ReadShared(file) == "a;b", TimeSpan.FromSeconds(10)));
                // It holds no QR code of an asset: the welding error, then WorkView over the sign-in.
                Assert.True(SpinWait.SpinUntil(() => MainActivity.Current.ShownPage is WorkView, TimeSpan.FromSeconds(10)));
                // The entry view is taken from the shell's current content, since WorkView is
                // shown over it.
                var entry = ((IShellContentController)Shell.Current.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent();
                // A welding link must not set OpenAbdAfter.
                Assert.False(((EntryPointView)entry).Model.OpenAbdAfter);
            }
            // Started after the first StartedApp was disposed, so this start gets its own folder
            // and HOME.
            using (var abd = new StartedApp("com.teltalin.traceapp://ABD/sketch?data=H4sI"))
            {
                // An ABD link ends on EntryPointView with OpenAbdAfter set, and the whole link is
                // kept in App.url.
                Assert.True(((EntryPointView)MainActivity.Current.ShownPage).Model.OpenAbdAfter);
                Assert.Equal("com.teltalin.traceapp://ABD/sketch?data=H4sI", App.url);
            }
        }

        // The app writes the file after the start returns: null until it is there and closed.
        private static string ReadShared(string path)
        {
            try
            {
                return File.ReadAllText(path);
            }
            catch (IOException)
            {
                // IOException covers a missing file or folder and a file still held open by the
                // writer, so the polling simply retries.
                return null;
            }
        }
    }
}
