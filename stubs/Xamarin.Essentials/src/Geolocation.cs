// Stand-in for Xamarin.Essentials' Geolocation: the phone GPS reads <app data>/device/gps.txt, one fix per line
// "latitude;longitude;altitude;accuracy[;mock]" (invariant culture, empty altitude/accuracy = unknown, a fifth
// field "mock" marks a mock-provider fix); the last line is the current fix. No file = provider disabled.
// A refused location permission (device/permissions.txt) raises PermissionException.
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum GeolocationAccuracy
    {
        Default = 0,
        Lowest = 1,
        Low = 2,
        Medium = 3,
        High = 4,
        Best = 5
    }

    public class GeolocationRequest
    {
        public GeolocationRequest()
        {
            Timeout = TimeSpan.Zero;
            DesiredAccuracy = GeolocationAccuracy.Default;
        }

        public GeolocationRequest(GeolocationAccuracy accuracy) : this()
        {
            DesiredAccuracy = accuracy;
        }

        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public TimeSpan Timeout { get; set; }

        public GeolocationAccuracy DesiredAccuracy { get; set; }
    }

    public static class Geolocation
    {
        private const string GpsFile = "gps.txt";

        public static Task<Location> GetLastKnownLocationAsync()
        {
            EnsurePermission();
            var lines = DeviceFiles.ReadLines(GpsFile);
            if (lines == null || lines.Length == 0)
            {
                return Task.FromResult<Location>(null);
            }
            var location = Parse(lines[lines.Length - 1]);
            location.Timestamp = File.GetLastWriteTimeUtc(DeviceFiles.PathOf(GpsFile));
            return Task.FromResult(location);
        }

        public static Task<Location> GetLocationAsync() => GetLocationAsync(new GeolocationRequest(), CancellationToken.None);

        public static Task<Location> GetLocationAsync(GeolocationRequest request) => GetLocationAsync(request, CancellationToken.None);

        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            // Only the token's state at call time is checked, and the request's accuracy and
            // timeout go unused; Xamarin.Essentials waits up to the timeout for a fix at the
            // requested accuracy.
            cancelToken.ThrowIfCancellationRequested();
            EnsurePermission();
            var lines = DeviceFiles.ReadLines(GpsFile);
            if (lines == null)
            {
                throw new FeatureNotEnabledException("Location services are not enabled on device.");
            }
            // An empty file is an enabled provider that got no fix before the timeout.
            return Task.FromResult(lines.Length == 0 ? null : Parse(lines[lines.Length - 1]));
        }

        /// <summary>
        /// Only the recorded answer is read and no prompt is shown; Xamarin.Essentials requests
        /// LocationWhenInUse here, which may ask the user, and throws PermissionException only if
        /// it is still not granted.
        /// </summary>
        private static void EnsurePermission()
        {
            var permission = new Permissions.LocationWhenInUse();
            if (permission.Status != PermissionStatus.Granted)
            {
                throw new PermissionException("LocationWhenInUse permission was not granted: " + permission.Status);
            }
        }

        private static Location Parse(string line)
        {
            var fields = line.Split(';');
            if (fields.Length < 2)
            {
                throw new FormatException("device/gps.txt: a fix needs latitude;longitude: " + line);
            }
            var location = new Location(ParseDouble(fields[0]).Value, ParseDouble(fields[1]).Value)
            {
                Altitude = fields.Length > 2 ? ParseDouble(fields[2]) : null,
                Accuracy = fields.Length > 3 ? ParseDouble(fields[3]) : null,
                IsFromMockProvider = fields.Length > 4 && string.Equals(fields[4].Trim(), "mock", StringComparison.OrdinalIgnoreCase)
            };
            return location;
        }

        private static double? ParseDouble(string text)
        {
            text = text.Trim();
            return text.Length == 0 ? null : double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
