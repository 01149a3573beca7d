/*
 * Sends queued appointment changes to the server. Transfer posts the full appointment and stores
 * the returned server id; TransferAppointmentStaffAssign reports a change of assigned staff. Both
 * load the appointment by the queue item's ObjectId, post a model through the HTTP service, and
 * copy the error string into the result. Both delete the queue item only when the server reports
 * success with no error text. A missing appointment returns the result without setting Success and
 * without logging. Unlike the activity transfer, the local Id is sent unchanged and the returned
 * GarrilixId is not placed in the result.
 */
using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Models;
using NortaTro.Services.Database;
using NortaTro.Services.HttpRequest;
using System;
using System.Threading.Tasks;

namespace NortaTro.Services.Data.Transfer
{
    public class TransferAppointment : BaseDataService
    {
        private IHttpRequestService _httpRequestService { get; }
        private TransferStackDataService _transferStackDataService { get; }

        public TransferAppointment(LogService logService
                                , IDbService dbService
                                , IHttpRequestService httpRequestService
                                , TransferStackDataService transferStackDataService)
                                       : base(logService, dbService)
        {
            _httpRequestService = httpRequestService;
            _transferStackDataService = transferStackDataService;
        }

        public async Task<TransferResult> Transfer(TransferStackModel item)
        {
            TransferResult transferResult = new TransferResult();
            try
            {
                // Unlike the activity transfer, the load is inside the try, so a database failure
                // here is logged rather than thrown.
                Appointment appointment = await _dbService.GetItemByLocalIdAsync<Appointment>(item.ObjectId);
                if (appointment != null)
                {
                    int appointmentId = appointment.Id;

                    // OrderId and StaffId are filled from the Garrilix-prefixed local fields, so
                    // the server receives its own ids. ModUserId comes from the static
                    // App.garrilixStaffId, not from the appointment row.
                    var appointmentModel = new AppointmentModel
                    {
                        Id = appointment.Id, GarrilixId = appointment.GarrilixId, ClientId = appointment.ClientId, StateId = appointment.StateId, TypeId = appointment.TypeId
                       , AllDayEvent = appointment.AllDayEvent, Deleted = appointment.Deleted, Valid = appointment.Valid, Subject = appointment.Subject, Info = appointment.Info
                       , DateFrom = appointment.DateFrom, DateTo = appointment.DateTo, OrderId = appointment.GarrilixOrderId, StaffId = appointment.GarrilixStaffId
                       , ModUserId = App.garrilixStaffId
                    };

                    // Posts to /api/Appointments. This call is not wrapped in a separate helper,
                    // so an HTTP exception falls to the outer catch.
                    TransferResult xResult = await _httpRequestService.PostData(appointmentModel, "/api/Appointments");
                    transferResult.ErrorString = xResult.ErrorString;
                    if (xResult.Success)
                    {
                        // Success requires a positive GarrilixId and an empty error string. For
                        // example, Success true with GarrilixId 0 is logged and the queue item is
                        // kept.
                        if(xResult.GarrilixId > 0 && String.IsNullOrEmpty(xResult.ErrorString))
                        {
                            // Besides the id, this also stamps SyncDate with the local current
                            // time before saving.
                            await AppointmentSetGarrilixId(appointment, xResult.GarrilixId);
                            await _transferStackDataService.DeleteTransferStackItem(item);
                            // Only Success is set here; transferResult.GarrilixId keeps its
                            // default.
                            transferResult.Success = true;
                        }
                        else
                        {
                            await _logService.WriteLogAsync(xResult.ErrorString, "xResult.Success = " + xResult.Success, LogLevel.Error, null);
                        }
                    }
                    else
                    {
                        await _logService.WriteLogAsync(xResult.ErrorString, "xResult.Success = " + xResult.Success, LogLevel.Error, null);
                    }
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }

            return transferResult;
        }

        /// <summary>
        /// Writes the server id and the sync time onto the entity and saves the whole row. A failed
        /// save is logged and not rethrown, so Transfer still deletes the queue item afterwards.
        /// </summary>
        private async Task AppointmentSetGarrilixId(Appointment appointment, int garrilixId)
        {
            try
            {
                appointment.GarrilixId = garrilixId;
                appointment.SyncDate = DateTime.Now;
                await _dbService.UpdateDbEntry(appointment);
            } 
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Reports a change of assigned staff for an appointment that the server already knows by
        /// its GarrilixId.
        /// </summary>
        public async Task<TransferResult> TransferAppointmentStaffAssign(TransferStackModel item)
        {
            TransferResult transferResult = new TransferResult();
            try
            {
                // When no appointment is found, the method returns without posting, logging, or
                // deleting the queue item.
                Appointment appointment = await _dbService.GetItemByLocalIdAsync<Appointment>(item.ObjectId);
                if (appointment != null)
                {
                    int appointmentId = appointment.Id;

                    var appointmentStaffAssignModel = new AppointmentStaffAssignModel();
                    appointmentStaffAssignModel.ClientId = appointment.ClientId;
                    appointmentStaffAssignModel.GarrilixStaffId = appointment.GarrilixStaffId;
                    // If the appointment has not yet been transferred, this sends the
                    // appointment's GarrilixId as it is stored locally, which may be unset.
                    appointmentStaffAssignModel.GarrilixAppointmentId = appointment.GarrilixId;
                    // The previous staff id comes from the queue item, while the new one on the
                    // line above comes from the appointment row. The queue entry therefore has to
                    // carry the old value.
                    appointmentStaffAssignModel.OldGarrilixStaffId = item.GarrilixStaffId;

                    // Posts to /api/AppointmentStaffAssign; the response carries no id that this
                    // method uses.
                    TransferResult xResult = await _httpRequestService.PostData(appointmentStaffAssignModel, "/api/AppointmentStaffAssign");
                    transferResult.ErrorString = xResult.ErrorString;
                    if (xResult.Success)
                    {
                        // Unlike Transfer, GarrilixId is not checked here; a successful response
                        // with an empty error string is enough to delete the queue item.
                        if (String.IsNullOrEmpty(xResult.ErrorString))
                        {
                            await _transferStackDataService.DeleteTransferStackItem(item);
                            transferResult.Success = true;
                        }
                        else
                        {
                            await _logService.WriteLogAsync(xResult.ErrorString, "xResult.Success = " + xResult.Success, LogLevel.Error, null);
                        }
                    }
                    else
                    {
                        await _logService.WriteLogAsync(xResult.ErrorString, "xResult.Success = " + xResult.Success, LogLevel.Error, null);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the load, the post, or the deletion all end here. Success is
                // then left unset and the queue item stays if deletion had not happened.
                await _logService.WriteLogAsync(ex);
            }

            return transferResult;
        }
    }
}
