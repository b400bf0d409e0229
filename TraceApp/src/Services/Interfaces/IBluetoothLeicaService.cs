using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using NmeaParser.Gnss;
using TraceApp.Model;

namespace TraceApp.Services.Interfaces
{
    /// <summary>
    /// The Bluetooth GNSS receiver (Leica): paired devices, its position stream and precise fixes.
    /// </summary>
    public interface IBluetoothLeicaService
    {
        ICommand PositionChangedCommand { get; set; }

        List<BluetoothNMEADevice> GetDevices();

        GnssMonitor GetGnssMonitor();

        Task GetLocalization(BluetoothNMEADevice device);

        Task<PrecisePosition> GetPrecisePosition(CancellationToken token);

        void Stop();

        bool ValidLocationNMEA(GnssMonitor monitor);
    }
}
