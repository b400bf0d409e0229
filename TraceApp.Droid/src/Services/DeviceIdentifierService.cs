/*
 * Returns the Android build serial as the device identifier.
 */
using TraceApp.Services.Interfaces;

namespace TraceApp.Droid.Services
{

    class DeviceIdentifierService : IDeviceIdentifierService
    {
        public string GetDeviceId() => Android.OS.Build.Serial;

    }

}
