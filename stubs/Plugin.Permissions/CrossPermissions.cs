// Stand-in for the Plugin.Permissions plugin's permission check: on this device the person has allowed the app
// everything it asks for, so every permission is granted.
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Photos, Storage }

    public enum PermissionStatus { Granted, Unknown }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static PermissionsImplementation Current => PermissionsImplementation.Current;
    }

    public partial class PermissionsImplementation
    {
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(PermissionStatus.Granted);
    }
}
