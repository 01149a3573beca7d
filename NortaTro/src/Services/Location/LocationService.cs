/*
 * Gets one device position through Xamarin.Essentials and logs what was found. Only disabled
 * location services or denied access show an alert to the user. The result is typed object because
 * it can hold three kinds of value: a Location, null when no fix was obtained, or the caught
 * FeatureNotEnabledException or PermissionException. Callers must test the runtime type before
 * using it.
 */
using NortaTro.Services.Data;
using NortaTro.Services.Dialog;
using NortaTro.Enums;
using NortaTro.ViewModels.Base;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace NortaTro.Services.Location
{
    public class LocationService : ILocationService
    {
        /// <summary>
        /// Get current Location
        /// </summary>
        public async Task<object> GetUserLocation()
        {
            Xamarin.Essentials.Location currentLocation = null;
            // Both services are resolved on every call, not kept in fields.
            var logService = ViewModelLocator.Resolve<LogService>();
            var dialogService = ViewModelLocator.Resolve<IDialogService>();
            try
            {
                // Waits at most 5 seconds for a high-accuracy fix.
                currentLocation = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.High, TimeSpan.FromSeconds(5d)));

                // A null result without an exception means no fix was returned; that is logged and
                // null is returned.
                if (currentLocation != null)
                {
                    // The timestamp is converted to local time and logged as day.month.year with a
                    // 24-hour clock.
                    await logService.WriteLogAsync("Location found", $"lat: {currentLocation.Latitude} / long: {currentLocation.Longitude} / accuracy: {currentLocation.Accuracy}m / {currentLocation.Timestamp.LocalDateTime.ToString("dd.MM.yyyy HH:mm:ss")}");
                    // Mock locations are logged but still returned.
                    if (currentLocation.IsFromMockProvider)
                    {
                        await logService.WriteLogAsync("Location found", "Location IsFromMockProvider = true");
                    }
                }
                else
                {
                    await logService.WriteLogAsync("Location not found");
                }

                return currentLocation;
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Handle not supported on device exception
                await logService.WriteLogAsync(fnsEx);
                // currentLocation is still null here when GetLocationAsync itself threw.
                return currentLocation;
            }
            catch (FeatureNotEnabledException fneEx)
            {
                await dialogService.ShowAlertAsync("Bitte aktivieren Sie die Ortungsdienste in den Einstellungen Ihres Geräts.", "Ortungsdienste deaktiviert", "OK");
                // Handle not enabled on device exception
                await logService.WriteLogAsync(fneEx);
                // The exception is returned rather than rethrown, so a caller can tell disabled
                // services apart from a missing fix.
                return fneEx;
            }
            catch (PermissionException pEx)
            {
                await dialogService.ShowAlertAsync("Bitte erlauben Sie die Garrilix mobil Zugriff auf die Ortungsdienste in den Einstellungen Ihres Geräts.", "Zugriff verweigert", "OK");
                // Handle permission exception
                await logService.WriteLogAsync(pEx);
                // Denied permission is handled the same way: alert, log, then return the exception
                // object.
                return pEx;
            }
            catch (Exception ex)
            {
                // Unable to get location
                await logService.WriteLogAsync(ex);
                // Any other error is only logged, with no alert.
                return currentLocation;
            }
        }
    }
}
