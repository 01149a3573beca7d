/*
 * Sends one queued staff record to the server and clears it from the transfer stack once the
 * server accepts it. The record is loaded by its local id, and selected fields are copied into a
 * model that is always marked valid. The model is posted to the staffs endpoint. The stack item is
 * deleted only after a successful post with no error text. Other outcomes are logged and leave the
 * item in place.
 */
using NortaTro.Enums;
using NortaTro.Data.Entities;
using NortaTro.Models;

using NortaTro.Services.Database;
using NortaTro.Services.HttpRequest;

using System;
using System.Threading.Tasks;

namespace NortaTro.Services.Data.Transfer
{
    public class TransferStaff : BaseDataService
    {
        IHttpRequestService _httpRequestService { get; }
        TransferStackDataService _transferStackDataService { get; }
        public TransferStaff(LogService logService,
                             IDbService dbService,
                             IHttpRequestService httpRequestService,
                             TransferStackDataService transferStackDataService)
            : base(logService, dbService)
        {
            _httpRequestService = httpRequestService;
            _transferStackDataService = transferStackDataService;
        }

        /// <summary>
        /// If no staff row matches the item's ObjectId, nothing is posted or deleted, and the
        /// result is returned as it was constructed.
        /// </summary>
        public async Task<TransferResult> Transfer(TransferStackModel item)
        {
            var result = new TransferResult();

            try
            {
                var staff = await _dbService.GetItemByLocalIdAsync<Staff>(item.ObjectId);

                if (staff != null)
                {
                    StaffModel staffModel = new StaffModel();

                    staffModel.Id = staff.Id;
                    staffModel.GarrilixId = staff.GarrilixId;
                    staffModel.ClientId = staff.ClientId;
                    staffModel.Password = staff.Password;
                    staffModel.RfId = staff.RfId;
                    staffModel.Valid = true;


                    TransferResult xResult = await _httpRequestService.PostData(staffModel, "/api/Staffs");

                    // The server's error text is copied before the success check, so on failure
                    // the caller sees the same message that gets logged.
                    result.ErrorString = xResult.ErrorString;
                    // A response flagged as successful but carrying error text still counts as a
                    // failure.
                    if (xResult.Success && string.IsNullOrEmpty(xResult.ErrorString))
                    {
                        // The delete comes before Success is set, so an exception here leaves the
                        // result unsuccessful.
                        await _transferStackDataService.DeleteTransferStackItem(item);

                        result.Success = true;
                        result.ErrorString = string.Empty;
                    }
                    else
                    {
                        await _logService.WriteLogAsync(xResult.ErrorString, "xResult.Success = " + xResult.Success.ToString(), LogLevel.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged rather than rethrown, and the caller gets the result as
                // filled in up to that point.
                await _logService.WriteLogAsync(ex);
            }

            return result;
        }
    }
}
