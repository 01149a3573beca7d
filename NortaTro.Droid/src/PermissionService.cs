using System.Threading.Tasks;
using NortaTro.Services.Settings;
using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: Dependency(typeof(NortaTro.Droid.PermissionService))]
namespace NortaTro.Droid
{
    /// <summary>
    /// Camera and location permissions through Essentials, which asks Android; MainActivity passes the answers on.
    /// </summary>
    public class PermissionService : IPermissionService
    {
        /// <summary>
        /// Also keeps App.allowGpsLocation up to date, which LocationTrackingService reads after the check.
        /// </summary>
        public async Task<PermissionStatus> RequestLocationPermission(bool request)
        {
            var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            if (status != PermissionStatus.Granted && request)
            {
                status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            }
            App.allowGpsLocation = status == PermissionStatus.Granted;
            return status;
        }

        public async Task<PermissionStatus> RequestCameraPermission()
        {
            return await Permissions.RequestAsync<Permissions.Camera>();
        }

        public void LaunchAppSettings()
        {
            AppInfo.ShowSettingsUI();
        }
    }
}
