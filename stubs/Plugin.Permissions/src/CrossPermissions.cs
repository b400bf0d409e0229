// Stand-in for Plugin.Permissions (not served here): the user's answer comes from <app data>/device/permissions.txt,
// one refused permission name per line (Camera, Location, Storage); a permission not listed is granted.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new DevicePermissions();
    }

    internal sealed class DevicePermissions : IPermissions
    {
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(StatusOf(permission));

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions ?? Array.Empty<Permission>())
            {
                results[permission] = StatusOf(permission);
            }
            return Task.FromResult(results);
        }

        /// <summary>
        /// Gives only Denied or Granted, read from the file on each call, with no prompt; the real
        /// plugin can also report Disabled, Restricted or Unknown.
        /// </summary>
        private static PermissionStatus StatusOf(Permission permission)
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), "device", "permissions.txt");
            var refused = File.Exists(path) && File.ReadAllLines(path)
                .Any(l => string.Equals(l.Trim(), permission.ToString(), StringComparison.OrdinalIgnoreCase));
            return refused ? PermissionStatus.Denied : PermissionStatus.Granted;
        }
    }
}
