/*
 * Reads appointments and their states, types and importance entries from the local database,
 * changes appointments, and builds the alerts shown for new or changed appointments. Each change
 * stamps the appointment with the current staff id and local time, writes the row, and inserts a
 * TransferStack entry that records the change. Appointments point to states, staff and orders by
 * their server (Garrilix) ids, while callers of the change methods pass the appointment's local
 * Id. Almost every method catches its own exceptions, logs them and returns null, an empty value
 * or nothing, so callers see a failure only as a missing result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Models;
using NortaTro.Services.Database;
using NortaTro.Services.Dependency;
using NortaTro.Services.Dialog;
using NortaTro.Services.Notification;

namespace NortaTro.Services.Data
{
    public class AppointmentDataService : BaseDataService
    {

		/// <summary>
		/// Used only by UpdateAppointmentAsync to record the appointment in the recently used list.
		/// </summary>
		RecentlyUsedItemsDataService _recentlyUsedItemsDataService { get; }
        /// <summary>
        /// Used to resolve the appointment's staff member by server id when the alert text is
        /// built.
        /// </summary>
        StaffDataService _staffDataService { get; }
		INotificationManager _notificationManager { get; }
        IDialogService _dialogService { get; }

		public AppointmentDataService(
			LogService logService,
			IDbService dbService,
			RecentlyUsedItemsDataService recentlyUsedItemsDataService,
            StaffDataService staffDataService,
			IDependencyService dependencyService,
			IDialogService dialogService)
			: base(logService, dbService)
        {
			_recentlyUsedItemsDataService = recentlyUsedItemsDataService;
            _staffDataService = staffDataService;
            // The notification manager comes from the dependency service, not the constructor. If
            // Get returns null, the ?. call in ShowNotificationForNewAppointment skips the
            // scheduled notification and the dialog still shows.
            _notificationManager = dependencyService.Get<INotificationManager>();
            _dialogService = dialogService;
        }

        public async Task<AppointmentImportant> GetAppointmentImportanceByGarrilixIdAsync(int importantId)
        {
            try
            {
                // Matches on the server id. Like the other readers here, the query is passed to
                // AttemptAndRetry with 10, and null comes back if nothing matches or the call
                // throws.
                return await _dbService.AttemptAndRetry(() => {
                    return database.Table<AppointmentImportant>()
                        .Where(i => i.GarrilixId == importantId)
                        .FirstOrDefaultAsync();
                }, 10);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, "AppointmentDataService.cs", "GetAppointmentImportanceByGarrilixIdAsync");
                return null;
            }
        }

        /// <summary>
        /// Every appointment change except a staff reassignment goes through here:
        /// SetAppointmentState and DeleteAppointmentAsync set their field and then call this
        /// method.
        /// </summary>
        public async Task UpdateAppointmentAsync(Appointment appointment)
		{
			try
			{
				// _garrilixStaffId comes from the base class and records who made the change.
				appointment.ModUserId = _garrilixStaffId;
				appointment.ModTimeLocal = DateTime.Now;
                // The row is written before the queue entry is inserted, so a failed write throws
                // into the catch and no TransferStack entry is created.
                await _dbService.UpdateDbEntry(appointment);
                await _recentlyUsedItemsDataService.UpdateRecentlyUsedItems(RecentlyUsedItemType.Appointment, appointment.Id);
                // This entry carries only the local Id, the server id as text and the subject.
                // SetAppointmentStaff also fills GarrilixId and ClientId.
                var transferStack = new TransferStack
				{
					Type = TransferStackType.UpdateAppointment,
					InDate = DateTime.Now,
					ObjectId = appointment.Id,
					ObjectNumber = appointment.GarrilixId.ToString(),
					ObjectDescription = appointment.Subject
				};
                await _dbService.InsertDbEntry(transferStack);
            }
			catch (Exception ex)
			{
				await _logService.WriteLogAsync(ex, "AppointmentDataService.cs", "UpdateAppointmentAsync");
			}
		}

		public async Task<List<Appointment>> GetAllAppointmentsAsync()
		{
			try
			{
				return await _dbService.AttemptAndRetry(() => {
                    // Only rows with both Valid and Visible set are returned. On failure the
                    // result is null, not an empty list.
                    return database.Table<Appointment>()
                                   .Where(i => i.Valid && i.Visible)
                                   .ToListAsync();
                }, 10);
			}
			catch (Exception ex)
			{
				await _logService.WriteLogAsync(ex, "AppointmentDataService.cs", "GetAllAppointmentsAsync");
				return null;
			}
		}

		/// <summary>
		/// Looks up by the local primary key. GetAppointmentByGarrilixIdAsync looks up by the
		/// server id instead.
		/// </summary>
		public async Task<Appointment> GetAppointmentByLocalIdAsync(int id)
		{
			// Stays null when no row matches or the query throws, so callers must check for null.
			Appointment appointment = null;
			try
			{
                appointment = await _dbService.AttemptAndRetry(() => {
                    return database.Table<Appointment>()
                       .FirstOrDefaultAsync(i => i.Id == id);
                }, 10);
			}
			catch (Exception ex)
			{
				await _logService.WriteLogAsync(ex, "AppointmentDataService.cs", "GetAppointmentByLocalIdAsync");
			}
			return appointment;
		}

		public async Task<Appointment> GetAppointmentByGarrilixIdAsync(int garrilixId)
        {
            Appointment appointment = null;
            try
            {
                appointment = await _dbService.AttemptAndRetry(() => {
                    return database.Table<Appointment>()
                       .Where(i => i.GarrilixId == garrilixId)
                       .FirstOrDefaultAsync();
                }, 10);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, "AppointmentDataService.cs", "GetAppointmentByGarrilixIdAsync");
            }
            return appointment;
        }

        private string GetAppointmentDateString(Appointment appointment)
		{
			string result = string.Empty;
			try
			{
				// "ddd" gives the abbreviated day name in the current culture, with any periods
				// removed.
				var dayOfWeek = appointment.DateFrom.ToString("ddd").Replace(".", "");

				// Only an AllDayEvent of true gives the date-only form. Otherwise both ends get
				// date and time, joined by the German "bis".
				if (appointment.AllDayEvent == true)
				{
					result = dayOfWeek + " " + appointment.DateFrom.ToShortDateString();
				}
				else
				{
					result = dayOfWeek + " " + appointment.DateFrom.ToShortDateString() + " " + appointment.DateFrom.ToShortTimeString() + " bis " + appointment.DateTo.ToShortDateString() + " " + appointment.DateTo.ToShortTimeString();
				}
			}
			catch (Exception ex)
			{
				// This method is synchronous, so it uses the blocking WriteLog and returns an
				// empty string on failure.
				_logService.WriteLog(ex, "AppointmentDataService.cs", "GetAppointmentDateString");
			}
			return result;
		}

		/// <summary>
		/// With an empty oldInfo and delete false the alert announces a new appointment. A
		/// non-empty oldInfo, which should be an earlier trimmed info string, makes it a change
		/// alert that includes the old text. delete counts only when oldInfo is empty.
		/// </summary>
		public async Task ShowNotificationForNewAppointment(Appointment appointment, string oldInfo = "", bool delete = false)
		{
			try {

                // No alert unless the app-wide switch is on and App.LicenseAppointments parses as
                // the boolean true. A missing or unparsable value also suppresses it.
                if (!App.showAppointmentNotifications || !bool.TryParse(App.LicenseAppointments, out var hasAppointmentLicense) || !hasAppointmentLicense)
					return;

                // StateId holds the state's server id, so the state is found by GarrilixId.
                // Appointments whose state has StateType 2 get no alert.
                var appointmentState = await GetAppointmentStateByGarrilixIdAsync(appointment.StateId);
                if (appointmentState != null && appointmentState.StateType == 2)
                    return;

                var appDate = appointment.DateFrom.ToString("ddd").Replace(".", "");
                // An empty Order stands in when the appointment has no order id or the order is
                // not found. Its fields then go into the text as empty strings.
                var order = new Order();
                if (appointment.GarrilixOrderId != null)
                {
                    order = await _dbService.GetItemByGarrilixIdAsync<Order>(Convert.ToInt32(appointment.GarrilixOrderId));
                    if (order == null)
                        order = new Order();
                }
                var title = "Neuer Termin";
                var infoString = await GetAppointmentNotificationInfoString(appointment, order);
                // An unchanged text gives no alert. Because the builder returns string.Empty on
                // failure and oldInfo defaults to "", a failed build with no oldInfo also ends
                // here.
                if (infoString.Trim() == oldInfo)
                    return;
                if(!string.IsNullOrEmpty(oldInfo))
                {
                    title = "Terminänderung";
                    infoString = infoString + "\n---------------\nAlter Termin:\n" + oldInfo;
                }
                else if (delete)
                {
                    title = "Termin entfernt";
                }
                // The same title and text go to the platform notification and then to a modal
                // dialog that waits for "OK".
                _notificationManager?.ScheduleNotification(title, infoString);
                await _dialogService.ShowAlertAsync(infoString, title, "OK");
            } catch (Exception ex) {
				await _logService.WriteLogAsync(ex, "AppointmentDataService.cs", "ShowNotificationForNewAppointment");
			}
		}

		public async Task<string> GetAppointmentNotificationInfoString(Appointment appointment, Order order)
		{
			try {
				// The staff lookup is synchronous. A missing staff member becomes a blank name, so
				// staff.Name below cannot fail on null.
				var staff = _staffDataService.GetStaffByGarrilixId(appointment.GarrilixStaffId);
				if (staff == null)
					staff = new Staff { Name = "" };
                var dateString = GetAppointmentDateString(appointment);
                var addressInfo = string.Empty;
                // The delivery address info is preferred. The order's general address info is used
                // only when the delivery one is null or empty.
                if (!string.IsNullOrEmpty(order.AddressDeliveryAddressInfo))
                    addressInfo = order.AddressDeliveryAddressInfo;
                else if (!string.IsNullOrEmpty(order.AddressInfo))
                    addressInfo = order.AddressInfo;
                var appointmentState = await GetAppointmentStateByGarrilixIdAsync(appointment.StateId);
                string stateName = string.Empty;
                if (appointmentState != null)
                    stateName = appointmentState.Name;
                // One line per field, then a single Replace pass that removes one blank line. For
                // example, an empty addressInfo turns ":\n\nInfo" into ":\nInfo". Three newlines
                // in a row become two, so two empty fields side by side still leave one blank
                // line.
                return (appointment.Subject + "\n(" + order.Name1 + ")\n" + dateString + "\n" + order.DocumentNumber + ":\n" + addressInfo + "\n" + appointment.Info + "\n" + staff.Name + "\nStatus: " + stateName).Replace("\n\n", "\n"); ;
			} catch (Exception ex) {
				await _logService.WriteLogAsync(ex, "AppointmentDataService.cs", "GetAppointmentNotificationInfoString");
                return string.Empty;
			}
		}

        /// <summary>
        /// Looks up by server id. ShowNotificationForNewAppointment and
        /// GetAppointmentNotificationInfoString pass an appointment's StateId here.
        /// </summary>
        public async Task<AppointmentState> GetAppointmentStateByGarrilixIdAsync(int garrilixStateId)
        {
            try
            {
                return await _dbService.AttemptAndRetry(() => {
                    return database.Table<AppointmentState>()
                       .Where(i => i.GarrilixId == garrilixStateId)
                       .FirstOrDefaultAsync();
                }, 10);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, "AppointmentDataService.cs", "GetAppointmentStateByGarrilixIdAsync");
                return null;
            }
        }

        /// <summary>
        /// Looks up by the local primary key, unlike GetAppointmentStateByGarrilixIdAsync.
        /// </summary>
        public async Task<AppointmentState> GetAppointmentStateByIdAsync(int stateId)
		{
			try
			{
				return await _dbService.AttemptAndRetry(() => {
					return database.Table<AppointmentState>()
						   .Where(i => i.Id == stateId)
						   .FirstOrDefaultAsync();
				}, 10);
			}
			catch (Exception ex)
			{
				await _logService.WriteLogAsync(ex, "AppointmentDataService.cs", "GetAppointmentStateByIdAsync");
				return null;
			}
		}

		public async Task<List<AppointmentState>> GetAllAppointmentStatesAsync()
		{
			try
			{
                return await _dbService.AttemptAndRetry(() => {
                    return database.Table<AppointmentState>()
                                   .Where(i => i.Visible)
                                   .ToListAsync();
                }, 10);
			}
			catch (Exception ex)
			{
				await _logService.WriteLogAsync(ex, "AppointmentDataService.cs", "GetAllAppointmentStatesAsync");
				return null;
			}
		}

		/// <summary>
		/// appointmentId is the local id, and garrilixStateId is the server id of the state.
		/// </summary>
		public async Task SetAppointmentState(int appointmentId, int garrilixStateId)
		{
			try
			{
                // Both lookups run before the null check on the appointment, so a missing
                // appointment still costs the state query.
                var appointment = await _dbService.AttemptAndRetry(() => {
                    return database.Table<Appointment>()
                        .Where(i => i.Id == appointmentId)
                        .FirstOrDefaultAsync();
                }, 10);

				var appointmentState = await _dbService.AttemptAndRetry(() => {
                    return database.Table<AppointmentState>()
                        .Where(i => i.GarrilixId == garrilixStateId)
                        .FirstOrDefaultAsync();
                } , 10);

                if (appointment != null)
				{
					// The server id of the state is stored, which matches how StateId is looked up
					// elsewhere in this class.
					appointment.StateId = appointmentState.GarrilixId;
					await UpdateAppointmentAsync(appointment);
				}
			}
			catch (Exception ex)
			{
				await _logService.WriteLogAsync(ex, "AppointmentDataService.cs", "SetAppointmentState");
			}
		}

		/// <summary>
		/// Gives the appointment (local id) to another staff member (server id) and queues the
		/// reassignment; the queue entry keeps the previous staff member's server id.
		/// </summary>
		public async Task SetAppointmentStaff(int appointmentId, int garrilixStaffId)
		{
			try
			{
				var appointment = await GetAppointmentByLocalIdAsync(appointmentId);
				// Assigning the same staff id again is a no-op: nothing is stamped and nothing is
				// queued.
				if (appointment != null && appointment.GarrilixStaffId != garrilixStaffId)
				{
					var oldGarrilixStaffId = appointment.GarrilixStaffId;
					appointment.GarrilixStaffId = garrilixStaffId;
					appointment.ModUserId = _garrilixStaffId;
					appointment.ModTimeLocal = DateTime.Now;
					// This bypasses UpdateAppointmentAsync, so the recently used list is not
					// updated and the queue entry has the type UpdateAppointmentStaffAssign, not
					// UpdateAppointment.
					await _dbService.UpdateDbEntry(appointment);
					await _dbService.InsertDbEntry(new TransferStack
					{
						Type = TransferStackType.UpdateAppointmentStaffAssign,
						InDate = DateTime.Now,
						ObjectId = appointment.Id,
						GarrilixId = appointment.GarrilixId,
						ObjectNumber = appointment.GarrilixId.ToString(),
						ObjectDescription = appointment.Subject,
						GarrilixStaffId = oldGarrilixStaffId,
						ClientId = appointment.ClientId
					});
				}
			}
			catch (Exception ex)
			{
				await _logService.WriteLogAsync(ex, "AppointmentDataService.cs", "SetAppointmentStaff");
			}
		}

		/// <summary>
		/// Marks the appointment (local id) deleted and queues it like any other change.
		/// </summary>
		public async Task DeleteAppointmentAsync(int appointmentId)
		{
			try
			{
				var appointment = await GetAppointmentByLocalIdAsync(appointmentId);
				if (appointment != null)
				{
					// Only the flag is set. The row stays in the table and UpdateAppointmentAsync
					// stamps it, writes it and queues it.
					appointment.Deleted = true;
					await UpdateAppointmentAsync(appointment);
				}
			}
			catch (Exception ex)
			{
				await _logService.WriteLogAsync(ex, "AppointmentDataService.cs", "DeleteAppointmentAsync");
			}
		}

		/// <summary>
		/// Matches on the server id and returns null when nothing matches or the query throws.
		/// </summary>
		public async Task<AppointmentType> GetAppointmentTypeByGarrilixIdAsync(int typeId)
		{
			try
			{
				return await _dbService.AttemptAndRetry(() => {
					return database.Table<AppointmentType>()
						   .Where(i => i.GarrilixId == typeId)
						   .FirstOrDefaultAsync();
				}, 10);
			}
			catch (Exception ex)
			{
				await _logService.WriteLogAsync(ex, "AppointmentDataService.cs", "GetAppointmentTypeByGarrilixIdAsync");
				return null;
			}
		}

		public async Task<List<AppointmentType>> GetAllAppointmentTypesAsync()
		{
			try
			{
				// Like the state list, types are filtered only on Visible. A failure gives null,
				// not an empty list.
				return await _dbService.AttemptAndRetry(() => {
					return database.Table<AppointmentType>()
								   .Where(i => i.Visible)
								   .ToListAsync();
				}, 10);
			}
			catch (Exception ex)
			{
				await _logService.WriteLogAsync(ex, "AppointmentDataService.cs", "GetAllAppointmentTypesAsync");
				return null;
			}
		}
    }
}
