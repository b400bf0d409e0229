/*
 * Reads GNSS positions from a paired Bluetooth serial receiver: it opens an RFCOMM socket to the
 * device chosen by name, wraps the socket's input stream in an NMEA stream device and a
 * GnssMonitor, and forwards throttled location changes to a command and an event. The connection
 * state (socket, listener, monitor and chosen device) lives in fields and is torn down by
 * StopPreviousListeners before each reconnect and on Stop. GetLocalization waits on a semaphore
 * that the first forwarded position releases. GetPrecisePosition prefers a mock-provider location
 * with altitude, and otherwise uses the monitor.
 */
#region using

using LanriVex.Extensions;
using Android.Bluetooth;
using NmeaParser;
using NmeaParser.Gnss;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using TraceApp.Model;
using TraceApp.Services.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;
using BluetoothDevice = Android.Bluetooth.BluetoothDevice;
using BluetoothSocket = Android.Bluetooth.BluetoothSocket;
using UUID = Java.Util.UUID;

#endregion

namespace TraceApp.Droid.Services
{
    [Preserve(AllMembers = true)]
    public class BluetoothLeica : IBluetoothLeicaService
    {
        /// <summary>
        /// Starts at zero with a maximum of one, so a waiter blocks until PostionChanged releases
        /// it; GetLocalization replaces it before each wait.
        /// </summary>
        private SemaphoreSlim _connectionLock = new SemaphoreSlim(0, 1);
        private StreamDevice _listener;
        /// <summary>
        /// Starting five seconds in the past lets the very first location change pass the 500 ms
        /// throttle.
        /// </summary>
        private DateTime _lastUpdate = DateTime.Now.AddSeconds(-5);

        private BluetoothSocket _socket;
        public ICommand PositionChangedCommand { get; set; }
        public EventHandler<PrecisePosition> OnPositionChanged { get; set; }

        private GnssMonitor _monitor;
        private BluetoothNMEADevice _nmeaDevice;

        public List<BluetoothNMEADevice> GetDevices()
        {
            List<BluetoothNMEADevice> devices = new List<BluetoothNMEADevice>();
            foreach (var dev in NmeaParser.BluetoothDevice.GetBluetoothSerialDevices())
            {
                // Only the device names are kept, and CreateListener later uses them to find the
                // paired device again.
                devices.Add(new BluetoothNMEADevice() { Name = dev.Name });
            }
            // When no paired serial device is found, any existing connection is shut down.
            if (devices.IsEmpty())
            {
                StopPreviousListeners();
            }
            return devices;
        }

        public GnssMonitor GetGnssMonitor()
        {
            return _monitor;
        }

        public async Task GetLocalization(BluetoothNMEADevice device)
        {
            try
            {
                // Reconnects only when there is no monitor yet or its horizontal error is NaN; a
                // monitor with a known error is kept, and the call returns at once.
                if (_monitor == null || double.IsNaN(_monitor.HorizontalError))
                {
                    _nmeaDevice = device;
                    StopPreviousListeners();
                    await CreateListener(device);
                    // Raw messages also go to the main activity's handler; the same handler is
                    // removed in StopPreviousListeners.
                    _listener.MessageReceived += MainActivity.MainActivityInstance.Listener_MessageReceived;
                    await _listener.OpenAsync();
                    _monitor = new GnssMonitor(_listener);
                    _monitor.LocationChanged += PostionChanged;
                    _connectionLock = new SemaphoreSlim(0, 1);
                    // Waits up to 5000 ms for the first forwarded position, then returns whether
                    // or not one arrived.
                    await _connectionLock.WaitAsync(5000);
                }
            }
            catch (Exception ex)
            {
                // A failure is only written to the error output, and by this point the previous
                // connection has already been stopped.
                Console.Error.WriteLine(ex.Message);
            }
        }

        private async Task CreateListener(BluetoothNMEADevice device)
        {
            BluetoothDevice bdevice =
                NmeaParser.BluetoothDevice.GetBluetoothSerialDevices()
                    .FirstOrDefault(a => a.Name == device.Name);
            if (bdevice != null)
            {
                // The socket uses a fixed service UUID; if the asynchronous connect fails, a fresh
                // socket is created and connected synchronously, and an exception from that second
                // attempt reaches GetLocalization's handler.
                _socket = bdevice.CreateRfcommSocketToServiceRecord(UUID.FromString("00001101-0000-1000-8000-00805f9b34fb"));
                try
                {
                    await _socket.ConnectAsync();
                }
                catch (Exception)
                {
                    _socket.Dispose();
                    _socket = bdevice.CreateRfcommSocketToServiceRecord(UUID.FromString("00001101-0000-1000-8000-00805f9b34fb"));
                    _socket.Connect();
                }
                // When no paired device matches the name, _listener stays null (the old one was
                // stopped), so GetLocalization fails and only logs.
                _listener = new StreamDevice(_socket.InputStream);
            }
        }

        public async Task<PrecisePosition> GetPrecisePosition(CancellationToken token)
        {
            var location = await Geolocation.GetLocationAsync();
            // A mock-provider location that has an altitude takes priority over the receiver;
            // other device locations are not returned.
            if (location != null && location.IsFromMockProvider && location.Altitude != null)
            {
                return new PrecisePosition(location.Longitude, location.Latitude, location.Altitude, location.Accuracy, null);
            }
            if (_monitor == null)
            {
                // With no monitor, a connection to the last chosen device is attempted first,
                // which can wait up to 5 s.
                await GetLocalization(_nmeaDevice);
            }
            if (_monitor != null && ValidLocationNMEA(_monitor))
            {
                // The monitor's HorizontalError fills both of the last two values.
                return new PrecisePosition(_monitor.Longitude, _monitor.Latitude, _monitor.Altitude, _monitor.HorizontalError, _monitor.HorizontalError);
            }
            return null;
        }

        public void PostionChanged(object sender, EventArgs arg)
        {
            // Changes within 500 ms of the last forwarded one are dropped; for example, changes at
            // 0, 300 and 600 ms forward the first and the third.
            if ((DateTime.Now - _lastUpdate).TotalMilliseconds < 500)
            {
                return;
            }

            _lastUpdate = DateTime.Now;
            GnssMonitor monitor = GetGnssMonitor();
            PrecisePosition position = new PrecisePosition(monitor.Longitude, monitor.Latitude, monitor.Altitude, monitor.HorizontalError, monitor.HorizontalError);
            PositionChangedCommand?.Execute(position);
            OnPositionChanged?.Invoke(this, position);
            // Releasing only at a count of zero keeps the semaphore at its maximum of one, since a
            // second release would throw SemaphoreFullException.
            if (_connectionLock.CurrentCount == 0)
            {
                _connectionLock.Release();
            }
        }

        private void StopPreviousListeners()
        {
            try
            {
                // Handlers are detached before the listener and socket are disposed, and any
                // teardown error is only logged.
                if (_monitor != null) _monitor.LocationChanged -= PostionChanged;
                if (_listener != null)
                {
                    _listener.MessageReceived -= MainActivity.MainActivityInstance.Listener_MessageReceived;
                    _listener.Dispose();
                }
                _socket?.Dispose();
                _monitor = null;
                _listener = null;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        public void Stop()
        {
            StopPreviousListeners();
        }

        public bool ValidLocationNMEA(GnssMonitor monitor)
        {
            // A position counts as valid when latitude and longitude are both numbers; altitude
            // and error may still be NaN.
            if (double.IsNaN(monitor.Latitude) || double.IsNaN(monitor.Longitude))
            {
                return false;
            }
            return true;
        }
    }
}
