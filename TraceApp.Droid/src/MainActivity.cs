using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using NmeaParser;
using TraceApp.Droid.Services;
using Xamarin.Forms.Platform.Android;

namespace TraceApp.Droid
{
    /// <summary>
    /// The Forms activity SplashActivity starts: Essentials and Forms are set up, the App is loaded with the
    /// Android services, and the link that opened it (its data, or the extras another app sent) is the
    /// App's URL.
    /// </summary>
    [Activity(Label = "CONNECT Conrivo", Name = "com.teltalin.traceapp.MainActivity", Theme = "@style/MainTheme", LaunchMode = LaunchMode.SingleTop,
        Exported = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode
        | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Locale)]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "com.teltalin.traceapp")]
    public class MainActivity : FormsAppCompatActivity
    {
        public static MainActivity Current { get; private set; }

        public static MainActivity MainActivityInstance => Current;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Current = this;
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            App.HandleURL = () => Task.FromResult(Url(Intent));
            StartService(new Intent(this, typeof(EndBehaviorService)));
            LoadApplication(new App(new AndroidInitializer(), Link(Intent)?.Host.Equals("abd", StringComparison.OrdinalIgnoreCase) == true));
            if (Url(Intent).Length > 0)
            {
                App.ManageUrl();
            }
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            Intent = intent;
            App.ManageUrl();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (Current == this)
            {
                Current = null;
            }
        }

        /// <summary>
        /// Each sentence the Bluetooth GNSS receiver sends (BluetoothLeica hooks it up).
        /// </summary>
        public void Listener_MessageReceived(object sender, NmeaMessageReceivedEventArgs e)
        {
            Console.WriteLine($"[NMEA] {e.Message}");
        }

        private static Uri Link(Intent intent)
        {
            return intent?.DataString == null ? null : new Uri(intent.DataString);
        }

        /// <summary>
        /// An ABD link whole, another link's query ("?..."), or the extras as one; empty when none.
        /// </summary>
        private static string Url(Intent intent)
        {
            var link = Link(intent);
            if (link != null)
            {
                return link.Host.Equals("abd", StringComparison.OrdinalIgnoreCase) ? link.OriginalString : link.Query;
            }
            var extras = intent?.Extras;
            if (extras == null || extras.KeySet().Count == 0)
            {
                return string.Empty;
            }
            return "?" + string.Join("&", extras.KeySet().Select(k => Uri.EscapeDataString(k) + "=" + Uri.EscapeDataString(extras.GetString(k) ?? "")));
        }
    }
}
