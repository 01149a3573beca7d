// Stand-in for Xamarin.Essentials' permissions and app settings page, as the Android head calls them: a check
// asks Android (ContextCompat.CheckSelfPermission), a request asks the person through the activity
// (RequestPermissions) and completes when the activity passes the answer to Platform.OnRequestPermissionsResult.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AndroidX.Core.Content;
using AndroidPermission = Android.Content.PM.Permission;

namespace Xamarin.Essentials
{
    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() => new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() => new TPermission().RequestAsync();

        public abstract class BasePermission
        {
            /// <summary>
            /// The Android permissions this one stands for; all of them must be granted.
            /// </summary>
            protected abstract string[] AndroidPermissions { get; }

            public Task<PermissionStatus> CheckStatusAsync() =>
                Task.FromResult(AndroidPermissions.All(p => ContextCompat.CheckSelfPermission(Platform.Activity, p) == AndroidPermission.Granted) ? PermissionStatus.Granted : PermissionStatus.Denied);

            public async Task<PermissionStatus> RequestAsync()
            {
                if (await CheckStatusAsync() == PermissionStatus.Granted)
                    return PermissionStatus.Granted;
                var results = await Platform.RequestPermissions(AndroidPermissions);
                return results.All(r => r == AndroidPermission.Granted) ? PermissionStatus.Granted : PermissionStatus.Denied;
            }
        }

        public class Camera : BasePermission
        {
            protected override string[] AndroidPermissions => new[] { global::Android.Manifest.Permission.Camera };
        }

        public class LocationWhenInUse : BasePermission
        {
            protected override string[] AndroidPermissions => new[] { global::Android.Manifest.Permission.AccessCoarseLocation, global::Android.Manifest.Permission.AccessFineLocation };
        }
    }

    public static class AppInfo
    {
        /// <summary>
        /// Opens the app's page in the system settings; the device has none and prints what it would open.
        /// </summary>
        public static void ShowSettingsUI() => System.Console.WriteLine("open: app settings");
    }
}
