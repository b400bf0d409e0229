// Stand-in for Android.Content and Android.Content.PM/Res: contexts, intents and the package manager of a
// device whose installed apps are listed in device/packages.txt ("package[;versionName]" lines) plus this
// app (device/build.txt PackageName/VersionName). Starting another app's activity writes a JSON line to
// device/launches.log; a web page viewed without a named app goes to device/browser.log.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        ExcludeFromRecents = 0x00800000,
        ClearTop = 0x04000000,
        MultipleTask = 0x08000000,
        NewTask = 0x10000000,
        SingleTop = 0x20000000,
        NoHistory = 0x40000000
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(string packageName, string className)
        {
            PackageName = packageName;
            ClassName = className;
        }

        public ComponentName(Context context, Type type) : this(context.PackageName, type.FullName)
        {
            Type = type;
        }

        public string PackageName { get; }
        public string ClassName { get; }
        internal Type Type { get; }
    }

    public sealed class IntentSender : Java.Lang.Object
    {
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string ExtraText = "android.intent.extra.TEXT";

        private readonly List<string> _categories = new List<string>();
        private Bundle _extras;

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            // In this stub a null context falls back to the application context, whereas Android
            // fails with a null pointer exception.
            Component = new ComponentName(packageContext ?? Application.Context, type);
        }

        public string Action { get; set; }
        public Net.Uri Data { get; set; }
        public string DataString => Data?.ToString();
        public string Type { get; private set; }
        public string Package { get; private set; }
        public ComponentName Component { get; set; }
        public ActivityFlags Flags { get; set; }
        public ICollection<string> Categories => _categories.Count == 0 ? null : _categories.ToList();

        // A copy, as Android gives; null when the intent has no extras.
        public Bundle Extras => _extras == null ? null : new Bundle(_extras);

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent AddCategory(string category)
        {
            // Categories are kept in a list, so adding one twice keeps both, whereas an Android
            // intent holds them as a set.
            _categories.Add(category);
            return this;
        }

        public Intent SetData(Net.Uri data)
        {
            // In this stub SetData leaves Type alone and SetType leaves Data alone, whereas on
            // Android each of them clears the other.
            Data = data;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetPackage(string packageName)
        {
            Package = packageName;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtras(Bundle extras)
        {
            (_extras ??= new Bundle()).PutAll(extras);
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            (_extras ??= new Bundle()).PutString(name, value);
            return this;
        }

        public string GetStringExtra(string name)
        {
            return _extras?.GetString(name);
        }

        public override string ToString()
        {
            // This gives a JSON object, used as the launches log line, not the text form that
            // Android's Intent gives.
            var extras = new Dictionary<string, string>();
            if (_extras != null)
            {
                foreach (var key in _extras.KeySet())
                {
                    extras[key] = _extras.GetString(key);
                }
            }
            return JsonSerializer.Serialize(new Dictionary<string, object>
            {
                ["action"] = Action,
                ["package"] = Package ?? Component?.PackageName,
                ["component"] = Component?.ClassName,
                ["data"] = DataString,
                ["type"] = Type,
                ["flags"] = Flags.ToString(),
                ["categories"] = _categories,
                ["extras"] = extras
            });
        }
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string LocationService = "location";
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";
        public const string LayoutInflaterService = "layout_inflater";

        private static readonly Dictionary<string, Java.Lang.Object> s_services = new Dictionary<string, Java.Lang.Object>();

        public virtual string PackageName => DeviceFiles.Setting("PackageName", "com.teltalin.traceapp");

        public virtual PackageManager PackageManager => new PackageManager(this);

        public virtual Context ApplicationContext => Application.Context;

        // One instance of each system service per device.
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            lock (s_services)
            {
                if (!s_services.TryGetValue(name, out var service))
                {
                    // The inflater is made once, for the first context that asks, and is then
                    // shared by all contexts, whereas on Android each activity gets its own.
                    service = name switch
                    {
                        LocationService => new Locations.LocationManager(),
                        ConnectivityService => new Net.ConnectivityManager(),
                        InputMethodService => new Views.InputMethods.InputMethodManager(),
                        LayoutInflaterService => new Views.LayoutInflater(this),
                        _ => null
                    };
                    s_services[name] = service;
                }
                return service;
            }
        }

        // An activity of this app goes to the host (Instrumentation.StartActivityHook); any other is
        // another app's or the browser's: it is only recorded.
        public virtual void StartActivity(Intent intent)
        {
            if (Instrumentation.StartActivityHook != null && Instrumentation.StartActivityHook(this, intent))
            {
                return;
            }
            // An intent with neither a package nor a component is never refused here, only logged,
            // whereas Android throws ActivityNotFoundException when no installed activity matches
            // it.
            var target = intent.Package ?? intent.Component?.PackageName;
            if (target != null && !PackageManager.IsInstalled(target))
            {
                throw new ActivityNotFoundException("No Activity found to handle " + intent);
            }
            var scheme = intent.Data?.Scheme;
            if (target == null && intent.Action == Intent.ActionView && (scheme == "http" || scheme == "https"))
            {
                DeviceFiles.Append("browser.log", intent.DataString);
                return;
            }
            DeviceFiles.Append("launches.log", intent.ToString());
        }

        public virtual ComponentName StartService(Intent service)
        {
            return Service.Start(this, service);
        }
    }

    public class ContextWrapper : Context
    {
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1,
        MetaData = 128
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1
    }

    [Flags]
    public enum ConfigChanges
    {
        Locale = 4,
        Orientation = 128,
        ScreenLayout = 256,
        UiMode = 512,
        ScreenSize = 1024,
        SmallestScreenSize = 2048
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        private readonly Context _context;

        internal PackageManager(Context context)
        {
            _context = context;
        }

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }

        // This app and the lines of device/packages.txt: "package[;versionName]".
        internal static Dictionary<string, string> Installed()
        {
            var packages = new Dictionary<string, string>();
            foreach (var line in DeviceFiles.ReadLines("packages.txt") ?? new string[0])
            {
                var parts = line.Split(';');
                packages[parts[0].Trim()] = parts.Length > 1 ? parts[1].Trim() : "1.0";
            }
            packages[Application.Context.PackageName] = DeviceFiles.Setting("VersionName", "1.0");
            return packages;
        }

        internal static bool IsInstalled(string packageName)
        {
            return Installed().ContainsKey(packageName);
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName == null || !Installed().TryGetValue(packageName, out var version))
            {
                throw new NameNotFoundException(packageName);
            }
            return new PackageInfo { PackageName = packageName, VersionName = version };
        }

        public Intent GetLaunchIntentForPackage(string packageName)
        {
            if (packageName == null || !IsInstalled(packageName))
            {
                return null;
            }
            // Any installed package gets an intent that names only the package. Android gives null
            // for a package with no launcher activity, and otherwise sets that activity's
            // component and NewTask.
            return new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher).SetPackage(packageName);
        }
    }
}

namespace Android.Content.Res
{
    public class ColorStateList : Java.Lang.Object
    {
        private ColorStateList(Graphics.Color color)
        {
            DefaultColor = color;
        }

        public Graphics.Color DefaultColor { get; }

        public static ColorStateList ValueOf(Graphics.Color color)
        {
            return new ColorStateList(color);
        }
    }
}
