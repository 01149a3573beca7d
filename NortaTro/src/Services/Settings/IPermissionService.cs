using System.Threading.Tasks;
using Xamarin.Essentials;

namespace NortaTro.Services.Settings
{
    /// <summary>
    /// Platform permissions; implemented by the platform head (Xamarin DependencyService).
    /// </summary>
    public interface IPermissionService
    {
        /// <summary>
        /// Current location permission; with request true the user is asked when it is missing.
        /// </summary>
        Task<PermissionStatus> RequestLocationPermission(bool request);

        Task<PermissionStatus> RequestCameraPermission();

        /// <summary>
        /// Opens the app's page in the platform settings.
        /// </summary>
        void LaunchAppSettings();
    }
}
