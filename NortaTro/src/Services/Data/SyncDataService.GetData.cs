/*
 * Pulls data from the Garrilix server into the local database as part of SyncDataService.
 * SyncGetData uses the shared App.SyncFromIsBusy flag to keep pulls from overlapping, and runs the
 * sync only when Xamarin.Essentials reports internet access. It logs how long the run took, and it
 * logs the user out when the synced staff record shows a changed password or a deactivated
 * account. SyncUpdateAppointment copies one server appointment onto its existing local row, turns
 * server ids of related records into local row ids, saves the row and may show a notification.
 * Both methods log exceptions instead of throwing them.
 */
using Acr.UserDialogs;
using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Helpers;
using NortaTro.Models;
using NortaTro.ViewModels.Base;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace NortaTro.Services.Data
{
    public partial class SyncDataService : BaseDataService
    {
        /// <summary>
        /// The returned result has SyncIsBusy set to true only when another pull was already
        /// running, so callers can tell a skipped run from a finished one. The other arguments are
        /// passed to Sync unchanged.
        /// </summary>
        public async Task<SyncReturnResult> SyncGetData(int staffId, SyncType syncType, bool forceFirstSync = false, bool getStaffLocalSettings = false, List<object> recordsToGet = null)
        {
            SyncReturnResult returnResult = new SyncReturnResult
            {
                SyncIsBusy = true
            };

            try
            {
                // A second call made while a pull is running returns at once. It does not change
                // the flag and writes no log.
                if (App.SyncFromIsBusy)
                {
                    return returnResult;
                }

                returnResult.SyncIsBusy = false;

                DateTime syncStart = DateTime.Now;

                // Without internet access the sync is skipped and the network state is logged. The
                // result still reports that sync was not busy.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    App.SyncFromIsBusy = true;

                    try
                    {
                        try
                        {
                            // If Sync throws, returnResult stays the object built above with
                            // SyncIsBusy set to false, so the caller gets a plain result and no
                            // exception.
                            returnResult = await Sync(staffId, syncType, forceFirstSync, getStaffLocalSettings, recordsToGet);

                            // This check runs after the sync because the local staff table may now
                            // hold a new password or new flags for the logged-in user.
                            if (returnResult.StaffsModified)
                            {
                                var garrilixStaffId = App.garrilixStaffId;
                                var staff = await _staffDataService.GetStaffByGarrilixIdAsync(garrilixStaffId);
                                // The freshly synced record is compared with the password App kept
                                // from login, and a mismatch means the password was changed on the
                                // server. A missing settings profile or Valid set to false counts
                                // as a deactivated account. If no local staff row is found,
                                // nothing happens.
                                if (staff != null)
                                {
                                    //Kennwort wurde geändert -> der/die Feldmitarbeiter(in) muss sich neu anmelden
                                    if (staff.Password != App.staffLoginPassword)
                                    {
                                        await _dialogService.ShowAlertAsync("Kennwort wurde geändert", "Sie werden abgemeldet", "OK");
                                        OnLogoutRequested();
                                    }
                                    else if (staff.GarrilixMobileSettingProfileId == null || !staff.Valid)
                                    {
                                        await _dialogService.ShowAlertAsync($"Benutzer wurde deaktiviert: {staff.LoginName}", "Sie werden abgemeldet", "OK");
                                        OnLogoutRequested();
                                    }
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            await _logService.WriteLogAsync(ex);
                        }
                    }
                    finally
                    {
                        // This runs whether or not the sync threw. The logged duration is measured
                        // from syncStart, so it also includes the time the alert dialogs above
                        // stayed open.
                        await _logService.WriteLogAsync("Duration", $"syncType: {syncType.ToString()}", logLevel: LogLevel.Debug, timeSpan: DateTime.Now - syncStart);
                    }
                }
                else
                {
                    await _logService.WriteLogAsync("NetworkAccess", $"{Connectivity.NetworkAccess.ToString()}");
                }
                // The flag is cleared after either branch so the next call can run.
                App.SyncFromIsBusy = false;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }

            return returnResult;
        }

        /// <summary>
        /// Only an appointment that already exists locally is updated, and a server id with no
        /// local row is ignored.
        /// </summary>
        private async Task SyncUpdateAppointment(AppointmentModel garrilixAppointment)
        {
            try
            {
                //local Appointment holen 
                var localAppointment = await _dbService.AttemptAndRetry(() => _dbService.GetItemByGarrilixIdAsync<Appointment>(garrilixAppointment.AppointmentId));

                if (localAppointment != null)
                {
                    var appointmentDataService = ViewModelLocator.Resolve<AppointmentDataService>();

                    int garrilixOrderId = Convert.ToInt32(localAppointment.GarrilixOrderId);
                    var localOrder = await _dbService.GetItemByGarrilixIdAsync<Order>(garrilixOrderId);

                    // The notification text is built from the local appointment and order before
                    // any field is overwritten, so it describes the appointment as it was before
                    // the update.
                    var notificationInfoString = await appointmentDataService.GetAppointmentNotificationInfoString(localAppointment, localOrder);

                    localAppointment.ClientId = garrilixAppointment.ClientId;
                    localAppointment.Subject = garrilixAppointment.Subject;
                    localAppointment.Info = garrilixAppointment.Info;
                    localAppointment.DateFixed = garrilixAppointment.DateFixed;
                    localAppointment.DateFrom = garrilixAppointment.DateFrom;
                    localAppointment.DateTo = garrilixAppointment.DateTo;
                    // The date string is derived from the date fields copied just above.
                    localAppointment.DateString = AppointmentModel.GetAppointmentDateString(localAppointment);
                    localAppointment.AllDayEvent = garrilixAppointment.AllDayEvent;
                    localAppointment.AddressId = garrilixAppointment.AddressId;
                    localAppointment.GarrilixDepartmentId = garrilixAppointment.DepartmentId;
                    localAppointment.ForeignId = garrilixAppointment.ForeignId;
                    localAppointment.Location = garrilixAppointment.Location;
                    localAppointment.EquipmentEventId = garrilixAppointment.EquipmentEventId;
                    localAppointment.GarrilixImportantId = garrilixAppointment.ImportantId;
                    if (garrilixAppointment.ImportantId != null)
                    {
                        // The Garrilix ID is mapped to the local row ID. If no local row exists, the
                        // ID becomes null.
                        localAppointment.ImportantId = (await _dbService.GetItemByGarrilixIdAsync<AppointmentImportant>(garrilixAppointment.ImportantId.Value))?.Id;
                    }
                    // The server owner id is stored as it is. When it is present, the local
                    // OwnerStaffId is replaced with the id of the local Staff row that carries
                    // that Garrilix id.
                    localAppointment.GarrilixOwnerStaffId = garrilixAppointment.OwnerStaffId;
                    if (garrilixAppointment.OwnerStaffId != null)
                    {
                        int ownerGarrilixId = Convert.ToInt32(garrilixAppointment.OwnerStaffId);
                        var owner = await _dbService.GetItemByGarrilixIdAsync<Staff>(ownerGarrilixId);
                        localAppointment.OwnerStaffId = owner.Id;
                    }

                    localAppointment.TypeId = garrilixAppointment.TypeId;
                    localAppointment.GarrilixOrderId = garrilixAppointment.OrderId;
                    // This works like ImportantId: a server order with no local row leaves OrderId
                    // null.
                    if (garrilixAppointment.OrderId != null)
                    {
                        localAppointment.OrderId = (await _dbService.GetItemByGarrilixIdAsync<Order>(garrilixAppointment.OrderId.Value))?.Id;
                    }
                    localAppointment.ZoneId = garrilixAppointment.ZoneId;
                    localAppointment.ZipCode = garrilixAppointment.ZipCode;
                    localAppointment.StateId = garrilixAppointment.StateId;
                    localAppointment.GarrilixStaffId = garrilixAppointment.StaffId;
                    localAppointment.Valid = garrilixAppointment.Valid;
                    localAppointment.Visible = garrilixAppointment.Visible;
                    localAppointment.Deleted = garrilixAppointment.Deleted;
                    // DateTime.Today keeps only the date, so every appointment synced on the same
                    // day gets the same SyncDate.
                    localAppointment.SyncDate = DateTime.Today;
                    // A missing modifying user is stored as 0.
                    localAppointment.ModUserId = garrilixAppointment.ModUserId != null ? Convert.ToInt32(garrilixAppointment.ModUserId) : 0;

                    // This test uses the order id just copied from the server. When that id is
                    // null, none of the field changes above are saved and no notification is
                    // shown.
                    if (localAppointment.GarrilixOrderId != null)
                    {
                        await _dbService.UpdateDbEntry(localAppointment);

                        // The notification is skipped when the modifying user id equals
                        // _garrilixStaffId.
                        if (localAppointment.ModUserId != _garrilixStaffId)
                        {
                            await appointmentDataService.ShowNotificationForNewAppointment(localAppointment, notificationInfoString);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, so the method returns normally and the
                // local row may be left unsaved.
                await _logService.WriteLogAsync(ex);
            }
        }
    }
}
