using System.Threading.Tasks;

namespace TraceApp.Utils
{
    /// <summary>
    /// Returns Xamarin.Essentials PermissionStatus, so callers compare against its Granted and
    /// Denied values.
    /// </summary>
    public interface IBluetoothPermission
    {
        /// <summary>
        /// Checks the app Bluetooth permission manifest file to see what permissions were requested and gets their request status.
        /// </summary>
        Task<Xamarin.Essentials.PermissionStatus> CheckStatusAsync();
        /// <summary>
        /// Request Bluetooth permission access
        /// </summary>
        Task<Xamarin.Essentials.PermissionStatus> RequestAsync();
    }
}
