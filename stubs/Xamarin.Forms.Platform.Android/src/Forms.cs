// Stand-in for Xamarin.Forms.Platform.Android's Forms.Init: headless platform services for Forms on this
// machine (actions run inline on the calling thread, timers on real timers, sizes estimated, the theme
// from device/theme.txt "dark" or light otherwise, Application.Properties in the app data folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static global::Android.Content.Context Context { get; private set; }

        public static bool IsInitialized { get; private set; }

        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            Context = activity;
            if (IsInitialized)
            {
                return;
            }
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            // The idiom is always Phone here, unlike Android's Forms.Init, which picks Tablet when
            // the device's smallest screen width reaches 600 dp.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, AndroidSystemResourcesProvider>();
            DependencyService.Register<IDeserializer, AndroidDeserializer>();
            Dialogs.Listen();
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    internal sealed class AndroidDeviceInfo : DeviceInfo
    {
        private const double Density = 2.625;

        /// <summary>
        /// The screen is fixed rather than read from the display: 1080 by 2340 pixels at density
        /// 2.625, which gives a scaled size of about 411.4 by 891.4.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 2340);
        public override Size ScaledScreenSize => new Size(1080 / Density, 2340 / Density);
        public override double ScalingFactor => Density;
    }

    // Application.Properties kept in the app's files folder (PropertyStore.forms), as Android's platform does.
    internal sealed class AndroidDeserializer : IDeserializer
    {
        private static readonly DataContractSerializer s_serializer = new DataContractSerializer(typeof(Dictionary<string, object>));

        private static string PathOf() =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), "PropertyStore.forms");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            if (!File.Exists(PathOf()))
            {
                return Task.FromResult<IDictionary<string, object>>(null);
            }
            using (var stream = File.OpenRead(PathOf()))
            {
                return Task.FromResult((IDictionary<string, object>)s_serializer.ReadObject(stream));
            }
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            lock (s_serializer)
            {
                using (var stream = File.Create(PathOf()))
                {
                    s_serializer.WriteObject(stream, new Dictionary<string, object>(properties));
                }
            }
            return Task.CompletedTask;
        }
    }

    internal sealed class AndroidSystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            resources[Device.Styles.TitleStyleKey] = TextStyle(24);
            resources[Device.Styles.SubtitleStyleKey] = TextStyle(16);
            resources[Device.Styles.BodyStyleKey] = TextStyle(14);
            resources[Device.Styles.CaptionStyleKey] = TextStyle(12);
            resources[Device.Styles.ListItemTextStyleKey] = TextStyle(16);
            resources[Device.Styles.ListItemDetailTextStyleKey] = TextStyle(14);
            return resources;
        }

        private static Style TextStyle(double size)
        {
            var style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = size });
            return style;
        }
    }

    internal sealed class AndroidPlatformServices : IPlatformServices
    {
        private static readonly HttpClient s_http = new HttpClient();

        /// <summary>
        /// No thread is ever reported as needing a hop, and BeginInvokeOnMainThread runs the action
        /// at once on the caller's thread, where Android posts it to the UI thread's looper.
        /// </summary>
        public bool IsInvokeRequired => false;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Android takes the theme from the configuration's night mode; here it is Dark only when
        /// device/theme.txt in the personal folder holds "dark", trimmed and in any case, and Light
        /// otherwise, including when the file is missing.
        /// </summary>
        public OSAppTheme RequestedTheme =>
            ReadDeviceFile("theme.txt")?.Trim().Equals("dark", StringComparison.OrdinalIgnoreCase) == true ? OSAppTheme.Dark : OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            action();
        }

        public Ticker CreateTicker()
        {
            return new TimerTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            return string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        // Android's sizes in scaled pixels.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Default:
                    return typeof(Button).IsAssignableFrom(targetElementType) || typeof(Label).IsAssignableFrom(targetElementType) ? 14 : 18;
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: throw new ArgumentOutOfRangeException(nameof(size));
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await s_http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            // A failed status throws HttpRequestException here, while Android's platform services
            // log it and give a null stream.
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new AppFolderStorage();
        }

        // As on Android: a VIEW intent for the URI.
        public void OpenUriAction(Uri uri)
        {
            var intent = new global::Android.Content.Intent(global::Android.Content.Intent.ActionView, global::Android.Net.Uri.Parse(uri.ToString()));
            intent.SetFlags(global::Android.Content.ActivityFlags.NewTask);
            global::Android.App.Application.Context.StartActivity(intent);
        }

        // The callback runs on the timer's thread until it answers false.
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            // The callback runs on a thread-pool timer thread, not on the UI thread as with
            // Android's handler. Each tick is one-shot and is rescheduled only after the callback
            // returns true, so slow callbacks never overlap.
            timer = new Timer(_ =>
            {
                if (callback())
                {
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                }
                else
                {
                    timer.Dispose();
                }
            });
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication()
        {
            (Forms.Context as global::Android.App.Activity)?.Finish();
        }

        // Nothing is drawn: a text element measures about half its font size per character.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Android measures the native view; here only the Text and FontSize properties, read
            // by reflection, count. For example, "Hello" at size 14 is 35 wide; with a width
            // constraint of 20 it wraps to 2 lines and is 33.6 high. An element with no string
            // Text is always 40 by 40.
            var text = view.GetType().GetProperty("Text")?.GetValue(view) as string;
            var fontSize = view.GetType().GetProperty("FontSize")?.GetValue(view) as double? ?? 14;
            if (text == null)
            {
                return new SizeRequest(new Size(40, 40));
            }
            var width = Math.Min(text.Length * fontSize * 0.5, double.IsInfinity(widthConstraint) ? double.MaxValue : widthConstraint);
            var lines = Math.Max(1, Math.Ceiling(text.Length * fontSize * 0.5 / Math.Max(width, 1)));
            return new SizeRequest(new Size(width, lines * fontSize * 1.2));
        }

        private static string ReadDeviceFile(string name)
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), "device", name);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        private sealed class TimerTicker : Ticker
        {
            private Timer _timer;

            protected override void EnableTimer()
            {
                // Signals come from a thread-pool timer every 16 ms, not from frame callbacks on
                // Android's UI thread.
                _timer = new Timer(_ => SendSignals(), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        // The app's files folder.
        private sealed class AppFolderStorage : IIsolatedStorageFile
        {
            private static string Full(string path) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), path);

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(Full(path));
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
                Task.FromResult<Stream>(File.Open(Full(path), mode, access));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
        }
    }
}
