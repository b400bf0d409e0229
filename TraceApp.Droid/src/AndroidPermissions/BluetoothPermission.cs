/*
 * Declares the Android runtime permissions needed to scan for and connect to Bluetooth devices,
 * and requests them through the Xamarin.Essentials permission base only when they are not already
 * granted.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;

namespace TraceApp.Droid.AndroidPermissions
{
    [Preserve(AllMembers = true)]
    public class BluetoothPermission : Permissions.BasePlatformPermission, TraceApp.Utils.IBluetoothPermission
    {


        /// <summary>
        /// Both entries are flagged as runtime permissions, so the base class checks them and
        /// prompts for them at run time rather than treating them as manifest-only.
        /// </summary>
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions
        {
            get
            {
                var result = new System.Collections.Generic.List<(string androidPermission, bool isRuntime)>();
                result.Add((global::Android.Manifest.Permission.BluetoothScan, true));
                result.Add((global::Android.Manifest.Permission.BluetoothConnect, true));
                return result.ToArray();
            }
        }

        public async override Task<PermissionStatus> CheckStatusAsync()
        {
            return await base.CheckStatusAsync();
        }

        public async override Task<PermissionStatus> RequestAsync()
        {
            var status = await CheckStatusAsync();
            if (status != PermissionStatus.Granted)
            {
                // The user is prompted only when the current status is anything other than
                // Granted; a granted status is returned without a dialog.
                return await base.RequestAsync();
            }
            return status;
        }
    }
}
