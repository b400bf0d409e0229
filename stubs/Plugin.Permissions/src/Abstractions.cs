// Stand-in for Plugin.Permissions (not served here): the permission types TraceApp uses.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.Permissions.Abstractions
{
    /// <summary>
    /// The real enum has many more members; numeric values differ.
    /// </summary>
    public enum Permission
    {
        Camera,
        Location,
        Storage
    }

    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);

        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}
