// Stand-in for the device's hardware: Android.Media (a player that plays nothing and completes after a
// short beep), Android.Bluetooth (bonded devices named in device/bluetooth.txt, one name a line; a socket
// whose input streams the NMEA sentences of device/nmea.txt, a line every 100 ms, the file read again
// after each pass), Android.Locations (the GPS provider is enabled while device/gps.txt exists; its last
// line "lat;lon;alt;accuracy" is the current fix, delivered to listeners every second) and
// Android.Hardware.GeomagneticField (declination from the IGRF-13 2020 field to degree 3); NmeaParser's
// Android list of serial devices is the bonded ones.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object
    {
        private const int BeepMilliseconds = 300;
        private Timer _timer;

        private MediaPlayer(int resourceId)
        {
            ResourceId = resourceId;
        }

        public int ResourceId { get; }
        public bool IsPlaying { get; private set; }
        public float Volume { get; private set; } = 1f;

        public event EventHandler Completion;

        public static MediaPlayer Create(Context context, int resid)
        {
            return new MediaPlayer(resid);
        }

        public void SetVolume(float leftVolume, float rightVolume)
        {
            // Only the louder channel is kept, whereas Android keeps the left and right volumes
            // apart.
            Volume = Math.Max(leftVolume, rightVolume);
        }

        public void Start()
        {
            IsPlaying = true;
            _timer?.Dispose();
            _timer = new Timer(_ =>
            {
                IsPlaying = false;
                Completion?.Invoke(this, EventArgs.Empty);
            }, null, BeepMilliseconds, Timeout.Infinite);
        }

        public void Stop()
        {
            _timer?.Dispose();
            IsPlaying = false;
        }

        public void Reset()
        {
            Stop();
        }

        public void Release()
        {
            // A released player can still be started here, whereas Android throws
            // IllegalStateException when a released player is used again.
            Stop();
        }
    }
}

namespace Android.Bluetooth
{
    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        /// <summary>
        /// Always true in this stub, whereas Android's adapter reports whether the radio is on.
        /// </summary>
        public bool IsEnabled => true;

        public ICollection<BluetoothDevice> BondedDevices =>
            (DeviceFiles.ReadLines("bluetooth.txt") ?? new string[0]).Select((name, i) => new BluetoothDevice(name, i)).ToList();
    }

    public sealed class BluetoothDevice : Java.Lang.Object
    {
        internal BluetoothDevice(string name, int index)
        {
            Name = name;
            // The address comes from the device's line position in bluetooth.txt, so reordering
            // the file changes the addresses.
            Address = "00:11:22:33:44:" + index.ToString("X2");
        }

        public string Name { get; }
        public string Address { get; }

        public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid)
        {
            // The UUID is ignored, so any bonded device answers whatever service is asked for.
            return new BluetoothSocket(this);
        }
    }

    public sealed class BluetoothSocket : Java.Lang.Object
    {
        private NmeaStream _input;
        private bool _closed;

        internal BluetoothSocket(BluetoothDevice device)
        {
            RemoteDevice = device;
        }

        public BluetoothDevice RemoteDevice { get; }
        public bool IsConnected => _input != null && !_closed;
        public Stream InputStream => _input ?? throw new Java.IO.IOException("socket not connected");

        // The receiver answers while it is bonded and device/nmea.txt exists.
        public void Connect()
        {
            if (_closed)
            {
                throw new Java.IO.IOException("socket closed");
            }
            if (!DeviceFiles.Exists("nmea.txt") || !BluetoothAdapter.DefaultAdapter.BondedDevices.Any(d => d.Name == RemoteDevice.Name))
            {
                throw new Java.IO.IOException("read failed, socket might closed or timeout, read ret: -1");
            }
            _input ??= new NmeaStream();
        }

        public Task ConnectAsync()
        {
            return Task.Run(Connect);
        }

        public void Close()
        {
            _closed = true;
            _input?.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            Close();
            base.Dispose(disposing);
        }

        // What the receiver sends: the lines of device/nmea.txt, one every 100 ms, then the file
        // again after a second; a read blocks until a line is due and ends when the socket closes.
        private sealed class NmeaStream : Stream
        {
            private readonly Queue<byte[]> _lines = new Queue<byte[]>();
            private byte[] _current = new byte[0];
            private int _offset;
            private volatile bool _closed;

            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => false;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

            public override int Read(byte[] buffer, int offset, int count)
            {
                while (_offset >= _current.Length)
                {
                    if (_lines.Count == 0)
                    {
                        // A closed socket ends a blocked read with 0 bytes here, whereas a read on
                        // a closed Android Bluetooth socket throws IOException.
                        if (!Wait(1000))
                        {
                            return 0;
                        }
                        foreach (var line in DeviceFiles.ReadLines("nmea.txt") ?? new string[0])
                        {
                            _lines.Enqueue(Encoding.ASCII.GetBytes(line + "\r\n"));
                        }
                        continue;
                    }
                    if (!Wait(100))
                    {
                        return 0;
                    }
                    _current = _lines.Dequeue();
                    _offset = 0;
                }
                var n = Math.Min(count, _current.Length - _offset);
                Array.Copy(_current, _offset, buffer, offset, n);
                _offset += n;
                return n;
            }

            private bool Wait(int milliseconds)
            {
                for (var waited = 0; waited < milliseconds && !_closed; waited += 20)
                {
                    Thread.Sleep(20);
                }
                return !_closed;
            }

            public override void Flush()
            {
            }

            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

            protected override void Dispose(bool disposing)
            {
                _closed = true;
                base.Dispose(disposing);
            }
        }
    }
}

namespace Android.Locations
{
    public enum Availability
    {
        OutOfService = 0,
        TemporarilyUnavailable = 1,
        Available = 2
    }

    public class Location : Java.Lang.Object
    {
        public Location(string provider)
        {
            Provider = provider;
        }

        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public float Accuracy { get; set; }
        public long Time { get; set; }
    }

    public interface ILocationListener : IJavaObject
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras);
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        private readonly Dictionary<ILocationListener, Timer> _updates = new Dictionary<ILocationListener, Timer>();

        public bool IsProviderEnabled(string provider)
        {
            // The network provider is always off in this stub.
            return provider == GpsProvider && DeviceFiles.Exists("gps.txt");
        }

        // The current fix: the last line of device/gps.txt.
        public Location GetLastKnownLocation(string provider)
        {
            var line = IsProviderEnabled(provider) ? DeviceFiles.ReadLines("gps.txt")?.LastOrDefault() : null;
            if (line == null)
            {
                return null;
            }
            var parts = line.Split(';').Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray();
            // Time is always the current time here, so the fix looks fresh however old the line
            // is. On Android the last known fix keeps the time it was taken.
            return new Location(provider)
            {
                Latitude = parts[0],
                Longitude = parts[1],
                Altitude = parts.Length > 2 ? parts[2] : 0,
                Accuracy = parts.Length > 3 ? (float)parts[3] : 0,
                Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
            };
        }

        // Fixes come every second (or minTime, if longer), the first after 200 ms; while the provider
        // is off the listener hears OnProviderDisabled once, and OnProviderEnabled when it is back.
        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            // minDistance is ignored here and a minTime below 1000 ms is raised to 1000. Listeners
            // are called on a timer thread, whereas Android calls them on the looper of the thread
            // that requested the updates.
            RemoveUpdates(listener);
            var period = Math.Max(1000, minTime);
            bool? enabled = null;
            Timer timer = null;
            timer = new Timer(_ =>
            {
                var on = IsProviderEnabled(provider);
                if (enabled != on)
                {
                    if (enabled != null || !on)
                    {
                        if (on)
                        {
                            listener.OnProviderEnabled(provider);
                        }
                        else
                        {
                            listener.OnProviderDisabled(provider);
                        }
                    }
                    enabled = on;
                }
                var fix = on ? GetLastKnownLocation(provider) : null;
                if (fix != null)
                {
                    listener.OnLocationChanged(fix);
                }
                lock (_updates)
                {
                    if (_updates.TryGetValue(listener, out var current) && current == timer)
                    {
                        timer.Change(period, Timeout.Infinite);
                    }
                }
            });
            lock (_updates)
            {
                _updates[listener] = timer;
            }
            timer.Change(200, Timeout.Infinite);
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (_updates)
            {
                if (_updates.TryGetValue(listener, out var timer))
                {
                    timer.Dispose();
                    _updates.Remove(listener);
                }
            }
        }
    }
}

namespace Android.Hardware
{
    public class GeomagneticField : Java.Lang.Object
    {
        private const double EarthRadiusKm = 6371.2;

        // IGRF-13, epoch 2020: n, m, g, h (nT).
        private static readonly double[,] s_coefficients =
        {
            { 1, 0, -29404.8, 0 }, { 1, 1, -1450.9, 4652.5 },
            { 2, 0, -2499.6, 0 }, { 2, 1, 2982.0, -2991.6 }, { 2, 2, 1677.0, -734.6 },
            { 3, 0, 1363.2, 0 }, { 3, 1, -2381.2, -82.1 }, { 3, 2, 1236.2, 241.9 }, { 3, 3, 525.7, -543.4 }
        };

        // Latitude and longitude in degrees, altitude in metres, time in ms since the epoch.
        public GeomagneticField(float gdLatitudeDeg, float gdLongitudeDeg, float altitudeMeters, long timeMillis)
        {
            // timeMillis is not used and the geodetic latitude is treated as geocentric. Android's
            // GeomagneticField uses the World Magnetic Model, with its change over time, and
            // converts the latitude, so the values here differ from Android's.
            var theta = (90 - gdLatitudeDeg) * Math.PI / 180;
            var phi = gdLongitudeDeg * Math.PI / 180;
            var r = EarthRadiusKm + altitudeMeters / 1000.0;
            const double step = 1e-6;
            // North X = (1/r) dV/dtheta, east Y = -(1/(r sin theta)) dV/dphi.
            var north = (Potential(r, theta + step, phi) - Potential(r, theta - step, phi)) / (2 * step) / r;
            var east = -(Potential(r, theta, phi + step) - Potential(r, theta, phi - step)) / (2 * step) / (r * Math.Sin(theta));
            Declination = (float)(Math.Atan2(east, north) * 180 / Math.PI);
        }

        /// <summary>
        /// Only the declination is given, whereas Android's class also reports inclination and
        /// field strength.
        /// </summary>
        public float Declination { get; }

        private static double Potential(double r, double theta, double phi)
        {
            double x = Math.Cos(theta), s = Math.Sin(theta), sum = 0;
            for (var i = 0; i < s_coefficients.GetLength(0); i++)
            {
                int n = (int)s_coefficients[i, 0], m = (int)s_coefficients[i, 1];
                var p = Legendre(n, m, x, s);
                sum += Math.Pow(EarthRadiusKm / r, n + 1) * (s_coefficients[i, 2] * Math.Cos(m * phi) + s_coefficients[i, 3] * Math.Sin(m * phi)) * p;
            }
            return EarthRadiusKm * sum;
        }

        // Schmidt semi-normalised associated Legendre functions up to degree 3.
        private static double Legendre(int n, int m, double x, double s)
        {
            switch (n * 10 + m)
            {
                case 10: return x;
                case 11: return s;
                case 20: return (3 * x * x - 1) / 2;
                case 21: return Math.Sqrt(3) * x * s;
                case 22: return Math.Sqrt(3) / 2 * s * s;
                case 30: return (5 * x * x * x - 3 * x) / 2;
                case 31: return Math.Sqrt(3.0 / 8) * s * (5 * x * x - 1);
                case 32: return Math.Sqrt(15) / 2 * x * s * s;
                default: return Math.Sqrt(5.0 / 8) * s * s * s;
            }
        }
    }
}

namespace NmeaParser
{
    // SharpGIS.NmeaParser's Android part: the paired devices offering a serial port (each paired device here).
    public static class BluetoothDevice
    {
        public static IEnumerable<Android.Bluetooth.BluetoothDevice> GetBluetoothSerialDevices()
        {
            return Android.Bluetooth.BluetoothAdapter.DefaultAdapter.BondedDevices;
        }
    }
}
