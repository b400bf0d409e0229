// Stand-in for the Android OS's activity manager: starts the app's MainLauncher activity (or, for a link,
// the activity whose IntentFilter takes its scheme), runs the lifecycle, starts the activity an Intent names
// and honours Finish and NoHistory. Work is done on the calling thread; a start asked for during a
// lifecycle callback runs once that callback has returned.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;

namespace AndroidHost
{
    public sealed class AndroidDevice
    {
        private readonly Assembly _app;
        private readonly Instrumentation _instrumentation = new Instrumentation();
        private readonly List<Activity> _stack = new List<Activity>();
        private readonly Queue<Action> _queue = new Queue<Action>();
        private bool _draining;

        private AndroidDevice(Assembly app)
        {
            _app = app;
        }

        // The activities of the task, bottom first.
        public IReadOnlyList<Activity> Activities => _stack.ToList();

        public Activity CurrentActivity => _stack.LastOrDefault();

        // True once the last activity has finished.
        public bool HasExited { get; private set; }

        public event EventHandler Exited;

        // Starts the app as the launcher (or a link, with dataUri) does.
        public static AndroidDevice Launch(Assembly app, string dataUri = null)
        {
            var device = new AndroidDevice(app);
            Instrumentation.StartActivityHook = device.OnStartActivity;
            Instrumentation.FinishHook = activity => device.Post(() => device.Destroy(activity));
            var type = dataUri == null ? null : device.FilterFor(Intent.ActionView, Android.Net.Uri.Parse(dataUri).Scheme);
            type ??= device.Launcher() ?? throw new InvalidOperationException("No activity has MainLauncher = true in " + app.GetName().Name);
            var intent = new Intent(Application.Context, type);
            if (dataUri == null)
            {
                intent.SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher);
            }
            else
            {
                intent.SetAction(Intent.ActionView).SetData(Android.Net.Uri.Parse(dataUri));
            }
            device.Post(() => device.Start(type, intent));
            return device;
        }

        // The user leaves: every activity goes, then the task (services hear OnTaskRemoved).
        public void Stop()
        {
            Post(() =>
            {
                var root = _stack.FirstOrDefault()?.Intent;
                foreach (var activity in _stack.AsEnumerable().Reverse().ToList())
                {
                    Destroy(activity);
                }
                _instrumentation.CallServicesOnTaskRemoved(root);
            });
            Instrumentation.StartActivityHook = null;
            Instrumentation.FinishHook = null;
        }

        private bool OnStartActivity(Context from, Intent intent)
        {
            var own = Application.Context.PackageName;
            Type type = null;
            if (intent.Component != null)
            {
                if (intent.Component.PackageName != own)
                {
                    // An intent naming another package's activity is refused here, whereas Android
                    // would start that app's activity.
                    return false;
                }
                type = _app.GetType(intent.Component.ClassName)
                    ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(intent.Component.ClassName)).FirstOrDefault(t => t != null);
            }
            else if (intent.Package == own)
            {
                // When only the package is set, this stub takes the MainLauncher activity whatever
                // the intent's action or data are, whereas Android resolves such an intent against
                // that package's intent filters.
                type = Launcher();
            }
            else if (intent.Package == null && intent.Data != null)
            {
                type = FilterFor(intent.Action, intent.Data.Scheme);
            }
            if (type == null)
            {
                return false;
            }
            Post(() => Start(type, intent));
            return true;
        }

        private Type Launcher()
        {
            return _app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        }

        private Type FilterFor(string action, string scheme)
        {
            // Only the action and the scheme are matched here, whereas Android also checks the
            // filter's categories (an implicit start needs the DEFAULT category) and any host,
            // path or MIME type it names.
            return _app.GetTypes().FirstOrDefault(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f =>
                f.Actions.Contains(action)
                && (string.Equals(f.DataScheme, scheme, StringComparison.OrdinalIgnoreCase)
                    || (f.DataSchemes ?? new string[0]).Contains(scheme, StringComparer.OrdinalIgnoreCase))));
        }

        // A: pause; B: create, start, resume; A: stop, and destroy when it has no history or finished.
        // A single-top activity already on top gets the intent instead.
        private void Start(Type type, Intent intent)
        {
            var previous = CurrentActivity;
            if (previous?.GetType() == type
                && (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.LaunchMode == Android.Content.PM.LaunchMode.SingleTop
                    || intent.Flags.HasFlag(ActivityFlags.SingleTop)))
            {
                _instrumentation.CallActivityOnPause(previous);
                _instrumentation.CallActivityOnNewIntent(previous, intent);
                _instrumentation.CallActivityOnResume(previous);
                return;
            }
            if (previous != null)
            {
                _instrumentation.CallActivityOnPause(previous);
            }
            var activity = _instrumentation.NewActivity(type, intent);
            _stack.Add(activity);
            _instrumentation.CallActivityOnCreate(activity, null);
            _instrumentation.CallActivityOnStart(activity);
            _instrumentation.CallActivityOnResume(activity);
            if (previous != null)
            {
                _instrumentation.CallActivityOnStop(previous);
                if (previous.IsFinishing || previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                {
                    _stack.Remove(previous);
                    _instrumentation.CallActivityOnDestroy(previous);
                }
            }
        }

        // A finishing activity goes; the one below comes back if it was on top.
        private void Destroy(Activity activity)
        {
            if (!_stack.Contains(activity))
            {
                return;
            }
            var wasTop = activity == CurrentActivity;
            _stack.Remove(activity);
            if (wasTop)
            {
                _instrumentation.CallActivityOnPause(activity);
                var below = CurrentActivity;
                if (below != null)
                {
                    _instrumentation.CallActivityOnRestart(below);
                    _instrumentation.CallActivityOnStart(below);
                    _instrumentation.CallActivityOnResume(below);
                }
                _instrumentation.CallActivityOnStop(activity);
            }
            _instrumentation.CallActivityOnDestroy(activity);
            if (_stack.Count == 0 && !HasExited)
            {
                HasExited = true;
                Exited?.Invoke(this, EventArgs.Empty);
            }
        }

        private void Post(Action action)
        {
            lock (_queue)
            {
                _queue.Enqueue(action);
                if (_draining)
                {
                    return;
                }
                _draining = true;
            }
            while (true)
            {
                Action next;
                lock (_queue)
                {
                    if (_queue.Count == 0)
                    {
                        _draining = false;
                        return;
                    }
                    next = _queue.Dequeue();
                }
                try
                {
                    next();
                }
                catch
                {
                    lock (_queue)
                    {
                        _queue.Clear();
                        _draining = false;
                    }
                    throw;
                }
            }
        }
    }
}
