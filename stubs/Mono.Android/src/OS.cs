// Stand-in for Android.OS, Android.Net, Android.Provider, Android.Manifest and AndroidX ContextCompat:
// the device's build (device/build.txt Model/Serial), its network (down while device/offline exists) and
// the permissions the user refused (device/permissions.txt, one name per line; absent = all granted).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;

namespace Android.OS
{
    public interface IBinder : Runtime.IJavaObject
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    public static class Build
    {
        public static string Model => DeviceFiles.Setting("Model", "Pixel 6");
        public static string Serial => DeviceFiles.Setting("Serial", "0123456789ABCDEF");
    }

    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public Bundle()
        {
        }

        /// <summary>
        /// A null source gives an empty bundle here through PutAll's null check; Android's copy
        /// constructor throws a NullPointerException for null.
        /// </summary>
        public Bundle(Bundle source)
        {
            PutAll(source);
        }

        public void PutString(string key, string value)
        {
            _values[key] = value;
        }

        public string GetString(string key)
        {
            return _values.TryGetValue(key, out var value) ? value : null;
        }

        public bool ContainsKey(string key)
        {
            return _values.ContainsKey(key);
        }

        /// <summary>
        /// A copy of the keys is returned, so later puts don't show in it, unlike Android, whose
        /// keySet is a live view of the bundle.
        /// </summary>
        public ICollection<string> KeySet()
        {
            return _values.Keys.ToList();
        }

        public void PutAll(Bundle bundle)
        {
            foreach (var pair in bundle?._values ?? new Dictionary<string, string>())
            {
                _values[pair.Key] = pair.Value;
            }
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _text;

        private Uri(string text)
        {
            _text = text;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public string Scheme
        {
            get
            {
                var colon = _text.IndexOf(':');
                return colon > 0 ? _text.Substring(0, colon) : null;
            }
        }

        public string Host => System.Uri.TryCreate(_text, UriKind.Absolute, out var uri) ? uri.Host : null;

        public override string ToString()
        {
            return _text;
        }
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected { get; internal set; }
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        // The device's network is down while device/offline exists.
        public NetworkInfo ActiveNetworkInfo => DeviceFiles.Exists("offline") ? null : new NetworkInfo { IsConnected = true };
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
    }
}

namespace Android
{
    public sealed class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
            public const string Camera = "android.permission.CAMERA";
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        // device/permissions.txt names the refused permissions, as "android.permission.X" or "X"; the
        // Essentials names Location/LocationWhenInUse/LocationAlways refuse the location permissions.
        public static Permission CheckSelfPermission(Context context, string permission)
        {
            var refused = Android.DeviceFiles.ReadLines("permissions.txt") ?? new string[0];
            var shortName = permission.Replace("android.permission.", string.Empty);
            var isLocation = shortName == "ACCESS_FINE_LOCATION" || shortName == "ACCESS_COARSE_LOCATION";
            foreach (var line in refused)
            {
                var name = line.Replace("android.permission.", string.Empty);
                if (string.Equals(name, shortName, StringComparison.OrdinalIgnoreCase)
                    || (isLocation && name.StartsWith("Location", StringComparison.OrdinalIgnoreCase)))
                {
                    return Permission.Denied;
                }
            }
            return Permission.Granted;
        }
    }
}
