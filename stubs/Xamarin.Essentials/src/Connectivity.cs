// Stand-in for Xamarin.Essentials' Connectivity: the device is online unless <app data>/device/offline exists.
using System.IO;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => File.Exists(DeviceFiles.PathOf("offline")) ? NetworkAccess.None : NetworkAccess.Internet;
    }
}
