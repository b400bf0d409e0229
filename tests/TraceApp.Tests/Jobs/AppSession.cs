using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using AndroidHost;
using SkiaSharp;
using TraceApp.Abstract;
using TraceApp.Business;
using TraceApp.Business.Services;
using TraceApp.Droid;
using TraceApp.Model.SQLTableModel;
using TraceApp.Resx;
using TraceApp.Services.Interfaces;
using TraceApp.Tests.Server;
using TraceApp.ViewModels;
using TraceApp.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using ZXing;

namespace TraceApp.Tests.Jobs
{
    /// <summary>
    /// The app started as the launcher starts it (SplashActivity, MainActivity, App) over a fresh app
    /// data folder and an emptied database, against the test server; as a class fixture it is also
    /// signed in: EntryPointView's Login (Authenticator and the browser stand-in), the first region,
    /// licence and installer, Next, the downloads, then Welcome (its certificate warning answered).
    /// The app is process-wide (one App, one database connection), so use it from tests of the
    /// AppDataFolder collection, one session at a time.
    /// </summary>
    public sealed class AppSession : IAsyncLifetime, IDisposable
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        private readonly string _oldHome = Environment.GetEnvironmentVariable("HOME");
        private readonly TextWriter _console = Console.Out;
        private readonly StringWriter _log = new StringWriter();
        private readonly TextWriter _logWriter;
        private readonly ConditionalWeakTable<Page, object> _appeared = new ConditionalWeakTable<Page, object>();
        private readonly ConditionalWeakTable<Page, object> _watched = new ConditionalWeakTable<Page, object>();
        private readonly ConditionalWeakTable<Page, object> _disappeared = new ConditionalWeakTable<Page, object>();
        private EntryPointView _entry;

        // Set once the page's first OnNavigatingTo is over.
        private static readonly FieldInfo s_navigatedTo = typeof(ContentPageBase).GetField("_navigatedTo", BindingFlags.NonPublic | BindingFlags.Instance);

        private static int s_frame;

        public AppSession()
        {
            _logWriter = TextWriter.Synchronized(_log);
            AppData = Directory.CreateDirectory(Path.Combine(Directory.CreateTempSubdirectory("traceapp-session-").FullName, "Documents")).FullName;
        }

        public static TraceServerFixture Server => TraceServerFixture.Instance;

        public AndroidDevice Device { get; private set; }

        /// <summary>
        /// The app data folder ($HOME/Documents).
        /// </summary>
        public string AppData { get; }

        /// <summary>
        /// The console output of the app since the session began ([NAV] lines, the logger's lines).
        /// </summary>
        public string Log
        {
            get
            {
                lock (_logWriter)
                {
                    return _log.ToString();
                }
            }
        }

        public global::TraceApp.App App => global::TraceApp.App.CurrentApp;

        public Page ShownPage => MainActivity.Current?.ShownPage;

        public T Resolve<T>() where T : class => App.Container.Resolve<T>();

        /// <summary>
        /// A session of its own, signed in, for a test that changes what a class fixture shares.
        /// </summary>
        public static async Task<AppSession> StartAsync()
        {
            var session = new AppSession();
            try
            {
                await session.InitializeAsync();
                return session;
            }
            catch
            {
                session.Dispose();
                throw;
            }
        }

        public async Task InitializeAsync()
        {
            await LaunchAsync();
            await SignInAsync();
        }

        /// <summary>
        /// Starts the app over the fresh app data folder and waits for EntryPointView to offer the
        /// login, then empties the database that other tests of the process may have filled.
        /// </summary>
        public async Task<EntryPointViewModel> LaunchAsync()
        {
            _ = Server;
            foreach (var left in Dialogs.Pending)
            {
                left.Answer(null);
            }
            Environment.SetEnvironmentVariable("HOME", Path.GetDirectoryName(AppData));
            Console.SetOut(_logWriter);
            Start();
            var entry = await WaitUntilAsync(() => (ShownPage as ContentPageBase)?.Model as EntryPointViewModel, x => x.EnableLoginButton);
            var initialization = Resolve<IInitializationService>();
            await initialization.DeleteAllTable();
            await initialization.CreateAllTable();
            return entry;
        }

        /// <summary>
        /// The user leaves the app and starts it again over the same app data folder (the process
        /// ends in between, closing the document store).
        /// </summary>
        public void Restart()
        {
            Device.Stop();
            Resolve<ILocalDataBase>().Dispose();
            Start();
        }

        /// <summary>
        /// Login on the shown EntryPointView, the first choices kept, then NextAsync.
        /// </summary>
        public async Task<WelcomeViewModel> SignInAsync()
        {
            var entry = await WaitUntilAsync(() => (ShownPage as ContentPageBase)?.Model as EntryPointViewModel, x => x.EnableLoginButton);
            entry.LoginCommand.Execute(null);
            await WaitUntilAsync(() => entry, x => x.EnableSelectionPanel || ShownPage?.BindingContext != x);
            return await NextAsync(entry);
        }

        /// <summary>
        /// Next on EntryPointView unless the single choices moved on already, then WelcomeAsync.
        /// </summary>
        public Task<WelcomeViewModel> NextAsync(EntryPointViewModel entry)
        {
            if (ShownPage?.BindingContext == entry)
            {
                entry.NextCommand.Execute(null);
            }
            return WelcomeAsync();
        }

        /// <summary>
        /// Waits until the session's downloads end on Welcome; its warning about the user's expired
        /// or expiring certificates (kept in CertificateWarning) is answered, any other dialog on
        /// the way fails.
        /// </summary>
        public async Task<WelcomeViewModel> WelcomeAsync()
        {
            var welcome = await WaitUntilAsync(() => ShownPage is WelcomeView || Dialogs.Pending.Count == 0
                ? EntryDone() ? Appeared<WelcomeViewModel>() : null
                : throw new InvalidOperationException("Sign-in stopped on " + Dialogs.Pending[0]));
            var user = Resolve<IUiService>().GetProperty<User>("UserProperty");
            var certificates = await Resolve<IUserService>().GetCurrentCertificatesAsync(user.UserId);
            CertificateWarning = null;
            if (certificates.Any(x => x.Expired || x.ExpiringSoon))
            {
                CertificateWarning = await AnswerAsync();
                if (CertificateWarning.Title != AppResources.caution)
                {
                    throw new InvalidOperationException("Sign-in stopped on " + CertificateWarning);
                }
            }
            return welcome;
        }

        /// <summary>
        /// The certificate warning Welcome showed after the last sign-in, if any.
        /// </summary>
        public DialogRequest CertificateWarning { get; private set; }

        /// <summary>
        /// The view model of the shown page once it is a TModel whose page has appeared (its
        /// navigation callbacks done; not the app's first page) and the condition holds.
        /// </summary>
        public Task<TModel> WaitForPageAsync<TModel>(Func<TModel, bool> condition = null, TimeSpan? timeout = null) where TModel : ViewModelBase
        {
            return WaitUntilAsync(Appeared<TModel>, condition, timeout);
        }

        // EntryPointView's first navigation ends a second after the start by clearing the history
        // of the shell then shown, which would take pages a test had opened by then.
        private bool EntryDone() => _entry == null || FirstNavigationOver(_entry);

        /// <summary>
        /// The page's first OnNavigatingTo is over.
        /// </summary>
        public static bool FirstNavigationOver(ContentPageBase page) => (bool)s_navigatedTo.GetValue(page);

        /// <summary>
        /// The Shell's navigation to the shown page is over: its stack and location end with it.
        /// </summary>
        public bool ShellNavigationOver()
        {
            var page = ShownPage;
            var stack = Shell.Current.Navigation.NavigationStack;
            return stack[stack.Count - 1] == page && Shell.Current.CurrentState.Location.OriginalString.EndsWith("/" + Routing.GetRoute(page));
        }

        // A page not seen leaving since it was made may have appeared before it was watched: its
        // first navigation being over stands for its appearing. One seen leaving has its next
        // appearing seen.
        private TModel Appeared<TModel>() where TModel : ViewModelBase =>
            ShownPage is ContentPageBase page && (_appeared.TryGetValue(page, out _) || !_disappeared.TryGetValue(page, out _) && FirstNavigationOver(page))
                ? page.Model as TModel : null;

        /// <summary>
        /// Polls until value gives non-null and the condition holds; fails with what is shown.
        /// </summary>
        public async Task<T> WaitUntilAsync<T>(Func<T> value, Func<T, bool> condition = null, TimeSpan? timeout = null) where T : class
        {
            var until = DateTime.UtcNow + (timeout ?? Timeout);
            while (true)
            {
                var current = value();
                if (current != null && (condition == null || condition(current)))
                {
                    return current;
                }
                if (DateTime.UtcNow > until)
                {
                    var dialogs = string.Join("; ", Dialogs.Pending);
                    throw new TimeoutException($"Waited for {typeof(T).Name}; shown: {ShownPage?.GetType().Name}; dialogs: {dialogs}\n{LogTail()}");
                }
                await Task.Delay(50);
            }
        }

        /// <summary>
        /// The oldest dialog the app shows, answered with choice (by default its Accept, else its
        /// Cancel button).
        /// </summary>
        public async Task<DialogRequest> AnswerAsync(string choice = null, TimeSpan? timeout = null)
        {
            var dialog = await Dialogs.NextAsync(timeout ?? Timeout) ?? throw new TimeoutException($"No dialog; shown: {ShownPage?.GetType().Name}\n{LogTail()}");
            dialog.Answer(choice ?? dialog.Accept ?? dialog.Cancel);
            return dialog;
        }

        /// <summary>
        /// Writes a device input under &lt;app data&gt;/device/ (camera/, photo.jpg, gps.txt, ...).
        /// </summary>
        public string WriteDeviceFile(string name, byte[] content)
        {
            var path = Path.Combine(AppData, "device", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, content);
            return path;
        }

        public string WriteDeviceFile(string name, string text) => WriteDeviceFile(name, System.Text.Encoding.UTF8.GetBytes(text));

        /// <summary>
        /// A barcode of the text, drawn with ZXing.Net, put before the camera as its next frame.
        /// </summary>
        public void ShowCamera(BarcodeFormat format, string text)
        {
            var square = format == BarcodeFormat.QR_CODE || format == BarcodeFormat.DATA_MATRIX;
            var writer = new BarcodeWriterPixelData
            {
                Format = format,
                Options = new ZXing.Common.EncodingOptions { Width = square ? 300 : 600, Height = square ? 300 : 200, Margin = 10 }
            };
            var pixels = writer.Write(text);
            using (var bitmap = new SKBitmap(new SKImageInfo(pixels.Width, pixels.Height, SKColorType.Bgra8888, SKAlphaType.Premul)))
            {
                Marshal.Copy(pixels.Pixels, 0, bitmap.GetPixels(), pixels.Pixels.Length);
                using (var png = bitmap.Encode(SKEncodedImageFormat.Png, 100))
                {
                    WriteDeviceFile($"camera/{++s_frame:D5}.png", png.ToArray());
                }
            }
        }

        /// <summary>
        /// The lines a device stand-in wrote (browser.log, launches.log, toasts.log); none when absent.
        /// </summary>
        public string[] DeviceLog(string name)
        {
            var path = Path.Combine(AppData, "device", name);
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        public Task DisposeAsync()
        {
            Dispose();
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            // Work the app left running (a page still being laid out) ends before another
            // session's app takes Application.Current, whose resources it reads.
            var until = DateTime.UtcNow.AddSeconds(5);
            for (var length = -1; Log.Length != length && DateTime.UtcNow < until; Thread.Sleep(300))
            {
                length = Log.Length;
            }
            Device?.Stop();
            Device = null;
            Console.SetOut(_console);
            Environment.SetEnvironmentVariable("HOME", _oldHome);
        }

        private void Start()
        {
            Device = AndroidDevice.Launch(typeof(MainActivity).Assembly);
            _entry = ShownPage as EntryPointView;
            App.DescendantAdded += (s, e) => Watch(e.Element);
            App.PageAppearing += (s, page) => Watch(page);
        }

        // Pages added later are watched for the end of each appearing and for their leaving.
        private void Watch(Element element)
        {
            if (!(element is ContentPageBase page))
            {
                return;
            }
            lock (_watched)
            {
                if (_watched.TryGetValue(page, out _))
                {
                    return;
                }
                _watched.Add(page, null);
            }
            page.OnPageAppearingDone += (m, a) => _appeared.AddOrUpdate(page, null);
            page.Disappearing += (p, a) =>
            {
                _appeared.Remove(page);
                _disappeared.AddOrUpdate(page, null);
            };
        }

        private string LogTail() => string.Join("\n", Log.Split('\n').Where(x => !x.Contains("Executing")).TakeLast(30));
    }
}
