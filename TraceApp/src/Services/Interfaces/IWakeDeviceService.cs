/*
 * Declares one switch that turns a device wake mode on or off.
 */
namespace TraceApp.Services.Interfaces
{
    public interface IWakeDeviceService
    {
        void SetWakeMode(bool on);
    }
}
