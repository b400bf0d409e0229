// Stand-in for Xamarin.Essentials' Permissions: the user's answer comes from <app data>/device/permissions.txt,
// which lists one refused permission per line (a class name such as LocationWhenInUse or Bluetooth, "Location",
// or an Android permission such as android.permission.BLUETOOTH_SCAN / BLUETOOTH_SCAN); anything else is granted.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown = 0,
        Denied = 1,
        Disabled = 2,
        Granted = 3,
        Restricted = 4
    }

    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().RequestAsync();

        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> CheckStatusAsync();

            public abstract Task<PermissionStatus> RequestAsync();
        }

        public class BasePlatformPermission : BasePermission
        {
            public virtual (string androidPermission, bool isRuntime)[] RequiredPermissions => new (string androidPermission, bool isRuntime)[0];

            /// <summary>The names under which device/permissions.txt may refuse this permission.</summary>
            internal virtual IEnumerable<string> DeviceNames
            {
                get
                {
                    var typeName = GetType().Name;
                    var names = new List<string> { typeName };
                    if (typeName.EndsWith("Permission") && typeName.Length > "Permission".Length)
                    {
                        names.Add(typeName.Substring(0, typeName.Length - "Permission".Length));
                    }
                    foreach (var (androidPermission, _) in RequiredPermissions)
                    {
                        names.Add(androidPermission);
                        names.Add(androidPermission.Split('.').Last());
                    }
                    return names;
                }
            }

            internal PermissionStatus Status => DeviceFiles.IsRefused(DeviceNames) ? PermissionStatus.Denied : PermissionStatus.Granted;

            /// <summary>
            /// Check and request give the same answer, with no prompt, and only Denied or Granted;
            /// in Xamarin.Essentials RequestAsync may ask the user, and other statuses can come
            /// back.
            /// </summary>
            public override Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(Status);

            public override Task<PermissionStatus> RequestAsync() => Task.FromResult(Status);
        }

        public class LocationWhenInUse : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new[]
            {
                ("android.permission.ACCESS_COARSE_LOCATION", true),
                ("android.permission.ACCESS_FINE_LOCATION", true)
            };

            internal override IEnumerable<string> DeviceNames => base.DeviceNames.Append("Location");
        }
    }
}
