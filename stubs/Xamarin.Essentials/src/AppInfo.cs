// Stand-in for Xamarin.Essentials' AppInfo, VersionTracking and DeviceInfo: the system theme comes from
// <app data>/device/theme.txt ("Dark" or "Light", default Light), the app version from the entry assembly,
// and the device is an Android one.
using System;
using System.Reflection;

namespace Xamarin.Essentials
{
    public enum AppTheme
    {
        Unspecified,
        Light,
        Dark
    }

    public static class AppInfo
    {
        public static AppTheme RequestedTheme
        {
            get
            {
                var lines = DeviceFiles.ReadLines("theme.txt");
                return lines != null && lines.Length > 0 && Enum.TryParse(lines[0], true, out AppTheme theme) ? theme : AppTheme.Light;
            }
        }
    }

    public static class VersionTracking
    {
        public static string CurrentVersion
        {
            get
            {
                var assembly = Assembly.GetEntryAssembly();
                var version = assembly?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                              ?? assembly?.GetName().Version?.ToString() ?? "1.0";
                var plus = version.IndexOf('+');
                return plus >= 0 ? version.Substring(0, plus) : version;
            }
        }
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string _name;

        private DevicePlatform(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Only Android is defined here, unlike Xamarin.Essentials, whose DevicePlatform also
        /// offers iOS, UWP, Unknown and others; a default DevicePlatform here has a null name,
        /// which ToString gives as empty.
        /// </summary>
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public bool Equals(DevicePlatform other) => string.Equals(_name, other._name, StringComparison.Ordinal);

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => _name?.GetHashCode() ?? 0;

        public override string ToString() => _name ?? string.Empty;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
    }
}
