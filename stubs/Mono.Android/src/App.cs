// Stand-in for Android.App: activities, the application context and services of a headless device.
// Instrumentation runs the lifecycle callbacks for the host (stubs/AndroidHost), which sets
// Instrumentation.StartActivityHook / FinishHook to start and finish this app's activities.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    /// <summary>
    /// Always null in this stub. On Android it gives the view in the activity's window that has
    /// focus, if there is one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Name { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public bool Exported { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public string[] DataSchemes { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Exported { get; set; }
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
    }

    public class Application : ContextWrapper
    {
        private static Application s_context;

        public static Context Context => s_context ??= new Application();

        public override Context ApplicationContext => this;
    }

    public class Activity : ContextWrapper
    {
        private Window _window;

        public Intent Intent { get; set; }
        public Window Window => _window ??= new Window(this);
        public View CurrentFocus => null;
        public virtual ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;
        public bool IsFinishing { get; private set; }
        public bool IsDestroyed { get; private set; }

        public void StartActivity(Type type)
        {
            StartActivity(new Intent(this, type));
        }

        public virtual void Finish()
        {
            if (IsFinishing)
            {
                return;
            }
            IsFinishing = true;
            Instrumentation.FinishHook?.Invoke(this);
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        internal void PerformCreate(Bundle state) => OnCreate(state);
        internal void PerformStart() => OnStart();
        internal void PerformRestart() => OnRestart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        internal void PerformDestroy()
        {
            IsFinishing = true;
            IsDestroyed = true;
            OnDestroy();
        }
    }

    public abstract class Service : ContextWrapper
    {
        private static readonly List<Service> s_running = new List<Service>();

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnCreate()
        {
        }

        public virtual void OnTaskRemoved(Intent rootIntent)
        {
        }

        // The first start creates the service; it then runs until the task goes.
        internal static ComponentName Start(Context context, Intent intent)
        {
            // In this stub only an intent with a component Type starts anything, and an implicit
            // one gives null, whereas Android throws for implicit service intents. Starting a
            // service that is already running does nothing here, whereas Android calls
            // OnStartCommand on every start.
            var type = intent.Component?.Type;
            if (type == null)
            {
                return null;
            }
            lock (s_running)
            {
                if (!s_running.Any(s => s.GetType() == type))
                {
                    var service = (Service)Activator.CreateInstance(type);
                    s_running.Add(service);
                    service.OnCreate();
                }
            }
            return intent.Component;
        }

        internal static Service[] Running()
        {
            lock (s_running)
            {
                return s_running.ToArray();
            }
        }
    }

    // What the system does to activities: the host calls these in lifecycle order.
    public class Instrumentation
    {
        private static readonly List<Activity> s_live = new List<Activity>();

        // Set by the host: asked first for every StartActivity; true when the intent named an
        // activity of this app, which the host starts.
        public static Func<Context, Intent, bool> StartActivityHook { get; set; }

        // Set by the host: an activity called Finish().
        public static Action<Activity> FinishHook { get; set; }

        // The activity last created or resumed and not yet destroyed.
        public static Activity CurrentActivity
        {
            get
            {
                lock (s_live)
                {
                    return s_live.LastOrDefault();
                }
            }
        }

        internal static void MakeCurrent(Activity activity, bool live)
        {
            lock (s_live)
            {
                s_live.Remove(activity);
                if (live)
                {
                    s_live.Add(activity);
                }
            }
        }

        public Activity NewActivity(Type type, Intent intent)
        {
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            return activity;
        }

        public void CallActivityOnCreate(Activity activity, Bundle icicle)
        {
            MakeCurrent(activity, true);
            activity.PerformCreate(icicle);
        }

        public void CallActivityOnStart(Activity activity)
        {
            activity.PerformStart();
        }

        public void CallActivityOnRestart(Activity activity)
        {
            activity.PerformRestart();
        }

        public void CallActivityOnResume(Activity activity)
        {
            MakeCurrent(activity, true);
            activity.PerformResume();
        }

        public void CallActivityOnPause(Activity activity)
        {
            activity.PerformPause();
        }

        public void CallActivityOnStop(Activity activity)
        {
            activity.PerformStop();
        }

        public void CallActivityOnDestroy(Activity activity)
        {
            MakeCurrent(activity, false);
            activity.PerformDestroy();
        }

        public void CallActivityOnNewIntent(Activity activity, Intent intent)
        {
            activity.PerformNewIntent(intent);
        }

        // The user removed the app's task: each running service hears it.
        public void CallServicesOnTaskRemoved(Intent rootIntent)
        {
            foreach (var service in Service.Running())
            {
                service.OnTaskRemoved(rootIntent);
            }
        }
    }
}

namespace Plugin.CurrentActivity
{
    public class CrossCurrentActivity
    {
        public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();

        public Android.App.Activity Activity => Android.App.Instrumentation.CurrentActivity;
    }
}

namespace Xamarin.Essentials
{
    // The Android-only part of Essentials.
    public static class Platform
    {
        public static Android.App.Activity CurrentActivity => Android.App.Instrumentation.CurrentActivity;

        public static Context AppContext => Android.App.Application.Context;

        public static void Init(Android.App.Activity activity, Bundle bundle)
        {
            // This only makes the activity current and ignores the bundle. The Essentials Init
            // also hooks the application's activity lifecycle callbacks.
            Android.App.Instrumentation.MakeCurrent(activity, true);
        }

        /// <summary>
        /// The results are dropped here, unlike Essentials, which passes them to its pending
        /// permission requests.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}
