/*
 * Checks location permission and records staff GPS positions. A caller sets the tracking flag
 * through SetSettingTrackLocation. TrackingSettingsAreValid and RequestLocationSettings then
 * request permission, prompt the user if needed and store the outcome in the shared
 * App.allowGpsLocation flag. InsertStaffLocationAsync takes a recent fix, stores it as a
 * StaffLocation row and queues a TransferStack item that refers to that row.
 * SetStaffLocationGarrilixRecordId later writes a server record id onto rows matched by local
 * record id and type. Failures in these steps are written to the log and not passed to callers.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using NortaTro.Exceptions;
using NortaTro.Services.Message;
using NortaTro.Services.Location;
using NortaTro.Services.Settings;
using NortaTro.Data.Entities;
using NortaTro.Services.Database;
using NortaTro.Services.Dependency;
using NortaTro.Enums;

namespace NortaTro.Services.Data
{
    /// <summary>
    /// Uses _logService, _dbService and database from BaseDataService.
    /// </summary>
    public class LocationTrackingService : BaseDataService
    {
        /// <summary>
        /// Not injected directly like the other services; the constructor resolves it through
        /// IDependencyService.
        /// </summary>
        private IPermissionService _permissionService { get; }

        private MessageService _messageService { get; }
        private ILocationService _locationService { get; }

        private SettingDataService _settingDataService { get; }
        private TransferStackDataService _transferStackDataService { get; }

        // settings
        private bool settingTrackLocation { get; set; }

        public LocationTrackingService(LogService logService, IDbService dbService, IDependencyService dependencyService, MessageService messageService, SettingDataService settingDataService, TransferStackDataService transferStackDataService, ILocationService locationService)
        : base(logService, dbService)
        {
            _permissionService = dependencyService.Get<IPermissionService>();
            _messageService = messageService;

            _settingDataService = settingDataService;
            _transferStackDataService = transferStackDataService;
            _locationService = locationService;
        }

        /// <summary>
        /// The flag starts false, so until this is called InsertStaffLocationAsync returns at once
        /// and TrackingSettingsAreValid returns true.
        /// </summary>
        public void SetSettingTrackLocation(bool trackLocation)
        {
            settingTrackLocation = trackLocation;
        }

        /// <summary>
        /// Returns true when tracking is off, or when it is on and permission ends up granted.
        /// Example: tracking on, flag false, user cancels the prompt, so RequestLocationSettings
        /// leaves App.allowGpsLocation false and this returns false.
        /// </summary>
        public async Task<bool> TrackingSettingsAreValid()
        {
            // The result is discarded here; only App.allowGpsLocation decides what happens below.
            if (settingTrackLocation)
                await _permissionService.RequestLocationPermission(false);

            if (settingTrackLocation && !App.allowGpsLocation)
            {
                await RequestLocationSettings();

                if (!App.allowGpsLocation)
                    return false;
            }

            // Reached only when tracking is off or App.allowGpsLocation is true, so this evaluates
            // to true in both cases.
            return settingTrackLocation == false || App.allowGpsLocation == settingTrackLocation;
        }

        /// <summary>
        /// Always ends by writing App.allowGpsLocation from status, even when the guard skips the
        /// request: status then stays Denied and the flag is set to false.
        /// </summary>
        public async Task RequestLocationSettings()
        {
            // Denied as the starting value means an exception or a skipped branch leaves GPS
            // disallowed.
            PermissionStatus status = PermissionStatus.Denied;

            try
            {
                if (settingTrackLocation && !App.allowGpsLocation)
                {

                    //If we don't have permission, continue
                    status = await _permissionService.RequestLocationPermission(true);

                    // A refusal from the request with argument true leads to an explanation dialog
                    // that offers to open the platform's settings.
                    if (status != PermissionStatus.Granted)
                    {
                        // Only on UWP does the accept button open system settings, so it gets a
                        // settings label; other platforms use OK.
                        string acceptButton = Device.RuntimePlatform == Device.UWP ? "Einstellungen" : "OK";
                        string message = "Bitte erlauben Sie Garrilix mobil den Zugriff auf Ihren Standort, um Buchungen erfassen zu können.";
                        // The Android text also asks the user to turn on device GPS.
                        if (Device.RuntimePlatform == Device.Android)
                            message = "Bitte erlauben Sie Garrilix mobil den Zugriff auf Ihren Standort und aktivieren Sie die GPS-Erfassung an Ihrem Gerät, um Buchungen erfassen zu können.";

                        // A true result is taken as the user agreeing to open settings; cancelling
                        // skips straight to the final permission check.
                        var openSettings = await _messageService.ShowMessage("Standort deaktiviert", message, acceptButton, "Abbrechen");
                        if (openSettings)
                        {
                            // Each platform takes its own route. UWP opens the location privacy
                            // page by URI and Android uses the permission service. iOS either
                            // attempts a location lookup or opens the app settings page.
                            if (Device.RuntimePlatform == Device.UWP)
                                await Launcher.OpenAsync(new Uri("ms-settings:privacy-location"));
                            else if (Device.RuntimePlatform == Device.Android)
                                _permissionService.LaunchAppSettings();
                            else if (Device.RuntimePlatform == Device.iOS)
                            {
                                // status cannot be Granted inside this block, so the real choice
                                // is between Disabled and any other status.
                                if (status != PermissionStatus.Granted)
                                {
                                    if (status != PermissionStatus.Disabled)
                                    {
                                        await _locationService.GetUserLocation();
                                    }
                                    else
                                    {
                                        await Launcher.OpenAsync("app-settings:");
                                    }

                                }
                                else
                                {
                                    await Launcher.OpenAsync("app-settings:");
                                }
                            }
                        }

                        //Best practice to always check that the permission was granted.
                        status = await _permissionService.RequestLocationPermission(false);
                    }
                    else
                        status = PermissionStatus.Granted; //permission granted

                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed; status keeps whatever value it had, and the
                // flag below reflects that.
                await _logService.WriteLogAsync(ex);
            }

            // Only a Granted status sets the flag to true.
            App.allowGpsLocation = status == PermissionStatus.Granted;
        }

        /// <summary>
        /// Nothing happens when tracking is off or the lookup does not return a Location. A fix
        /// older than two minutes throws LocationOutdatedException, which the catch below logs, so
        /// no row is written and the caller sees nothing.
        /// </summary>
        public async Task InsertStaffLocationAsync(int staffId, int garrilixStaffId, StaffLocationType type, int typeSub, int localRecordId)
        {
            try
            {
                if (!settingTrackLocation)
                    return;
                
                var userLocation = await _locationService.GetUserLocation();
                if (userLocation is Xamarin.Essentials.Location location)
                {
                    // Example: at 10:05:00 the limit is 10:03:00, so a fix stamped 10:02:59 is
                    // rejected and one stamped 10:03:00 is kept.
                    DateTime minValidTime = DateTime.Now.AddMinutes(-2);
                    // This entry is stored only when debug logging is enabled in LogService.
                    await _logService.WriteLogAsync("location timestamps", "minValidTime: " + minValidTime.ToString("dd.MM.yyyy HH:mm:ss") + " / LocalDateTime: " + location.Timestamp.LocalDateTime.ToString("dd.MM.yyyy HH:mm:ss"), LogLevel.Debug);
                    if (location.Timestamp.LocalDateTime >= minValidTime)
                    {

                        // EventDate is the time of the fix, not the insert time. CreateUserId
                        // comes from App.garrilixStaffId, while GarrilixStaffId comes from the
                        // parameter.
                        StaffLocation staffLocation = new StaffLocation
                        {
                            Latitude = location.Latitude,
                            Longitude = location.Longitude,
                            ClientId = App.clientId,
                            CreateUserId = App.garrilixStaffId,
                            EventDate = location.Timestamp.LocalDateTime,
                            LocalRecordId = localRecordId,
                            GarrilixStaffId = garrilixStaffId,
                            StaffId = staffId,
                            Type = (int)type,
                            TypeSub = typeSub,
                            DbGuid = await _settingDataService.GetDBGuid(),

                            DeviceName = DeviceInfo.Name,
                            DeviceType = DeviceInfo.Model
                        };
                        // ObjectId below reads staffLocation.Id after this insert, so the insert
                        // must come first.
                        await _dbService.InsertDbEntry(staffLocation);


                        // The queued item points at the new row through ObjectId and copies its
                        // staff and client ids.
                        TransferStack transferStack = new TransferStack
                        {
                            Type = TransferStackType.InsertStaffLocation,
                            InDate = DateTime.Now,
                            ObjectId = staffLocation.Id,
                            StaffId = staffLocation.StaffId,
                            GarrilixStaffId = staffLocation.GarrilixStaffId,
                            ClientId = staffLocation.ClientId
                        };

                        await _transferStackDataService.InsertTransferStackItemAsync(transferStack);

                    }
                    else
                        throw new LocationOutdatedException(location);
                }

            }
            catch (Exception ex)
            {
                // Any failure, including an outdated fix, ends here and is only logged.
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// type is compared with the stored int value of StaffLocationType. Rows that already carry
        /// recordGarrilixId are skipped, so repeated calls write nothing. No matching rows means no
        /// updates.
        /// </summary>
        public async Task SetStaffLocationGarrilixRecordId(int localRecordId, int recordGarrilixId, int type)
        {
            try
            {

                // The query goes through AttemptAndRetry like the other reads in these services.
                var locations = await _dbService.AttemptAndRetry(() => database.Table<StaffLocation>().Where(i => i.LocalRecordId == localRecordId && i.Type == type).ToListAsync());
                foreach (var location in locations)
                {
                    if (location != null && location.GarrilixRecordId != recordGarrilixId)
                    {
                        location.GarrilixRecordId = recordGarrilixId;
                        await _dbService.UpdateDbEntry(location);
                    }
                }

            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }
    }
}
