/*
 * Sends one queued local activity to the server and, on success, stores the server's id on the
 * local row and removes the queue entry. Transfer loads the activity by the queue item's ObjectId,
 * copies it into an ActivityModel with Id 0, and posts it through PostGarrilixActivity. Only a
 * successful post with a positive GarrilixId and an empty error string counts as success. After
 * that, ActivitySetGarrilixId saves the id and the stack item is deleted. Other outcomes are
 * logged and leave the queue item in place.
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
    public class TransferActivity : BaseDataService
    {
        private IHttpRequestService _httpRequestService { get; }
        private TransferStackDataService _transferStackDataService { get; }

        public TransferActivity(LogService logService
                                , IDbService dbService
                                , IHttpRequestService httpRequestService
                                , TransferStackDataService transferStackDataService)
                                       : base(logService, dbService)
        {
            _httpRequestService = httpRequestService;
            _transferStackDataService = transferStackDataService;
        }

        /// <summary>
        /// Returns a result whose Success stays false unless the full success path runs. If no
        /// activity exists for item.ObjectId, it returns without logging and the queue item is
        /// kept.
        /// </summary>
        public async Task<TransferResult> Transfer(TransferStackModel item)
        {
            TransferResult transferResult = new TransferResult();
            transferResult.Success = false;
            // This load sits outside the try below, so an exception here reaches the caller
            // instead of being logged. The BaseDocumentId overwrite on the next line is also saved
            // on success, because ActivitySetGarrilixId writes the whole entity.
            Activity activityEntity = await _dbService.GetItemByLocalIdAsync<Activity>(item.ObjectId);
            if (activityEntity != null)
                activityEntity.BaseDocumentId = activityEntity.BaseDocumentGarrilixId; //Dokument

            try
            {
                if (activityEntity != null)
                {
                    // The local Id is kept here so it can be put back before the database update.
                    // Otherwise the update would be called with Id 0.
                    int activityId = activityEntity.Id;
                    // Setting Id to 0 makes the server create a new activity; this changes only
                    // the in-memory entity, and the local Id is restored before it is saved.
                    activityEntity.Id = 0; //Neu anlegen

                    // ActivityTime is built from the time of day of the creation date and time.
                    var activity = new ActivityModel { ActivityDate = activityEntity.ActivityDate, ActivityTime = (activityEntity.CreatedLocal == null ? DateTime.Now.TimeOfDay : ((DateTime)activityEntity.CreatedLocal).TimeOfDay)
                      , ActivityTypeId = activityEntity.ActivityTypeId, BaseDocumentId = activityEntity.BaseDocumentId, BaseDocumentType = activityEntity.BaseDocumentType
                      , ClientId = activityEntity.ClientId, CreateUserId = activityEntity.CreatedGarrilixStaffId, FromActivityId = activityEntity.FromActivityId, Id = activityEntity.Id
                      , GarrilixId = activityEntity.GarrilixId, Info = activityEntity.Info, MainActivityToDocument = activityEntity.MainActivityToDocument, OrderGarrilixId = activityEntity.GarrilixOrderId
                      , Subject = activityEntity.Subject, Type = activityEntity.Type, Valid = activityEntity.Valid, Visible = activityEntity.Visible
                    };

                    var xResult = await PostGarrilixActivity(activity);
                    // The error string is copied whatever the outcome, so the caller sees the
                    // server's message even when Success is false.
                    transferResult.ErrorString = xResult.ErrorString;
                    if (xResult.Success)
                    {
                        // Both checks are needed. For example, Success true with GarrilixId 0, or
                        // with a non-empty ErrorString, is logged as an error and the item stays
                        // queued.
                        if(xResult.GarrilixId > 0 && String.IsNullOrEmpty(xResult.ErrorString))
                        {
                            activityEntity.Id = activityId;
                            await ActivitySetGarrilixId(activityEntity, xResult.GarrilixId);
                            // The queue item is removed only after the id has been written.
                            // ActivitySetGarrilixId logs rather than throws, so deletion follows
                            // either way.
                            await _transferStackDataService.DeleteTransferStackItem(item);
                            transferResult.Success = true;
                            transferResult.GarrilixId = xResult.GarrilixId;
                            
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
            catch(Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }

            return transferResult;
        }

        /// <summary>
        /// Sets GarrilixId and writes the entire entity through UpdateDbEntry. Exceptions are
        /// logged and not rethrown, so callers cannot tell whether the save happened.
        /// </summary>
        public async Task ActivitySetGarrilixId(Activity activity, int garrilixId)
        {
            try
            {
                activity.GarrilixId = garrilixId;
                await _dbService.UpdateDbEntry(activity);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Posts the model to /api/Activity. If the HTTP call throws, the exception is logged and a
        /// newly constructed TransferResult is returned instead.
        /// </summary>
        public async Task<TransferResult> PostGarrilixActivity(ActivityModel activity)
        {
            TransferResult transferResult = new TransferResult();
            try
            {
                transferResult = await _httpRequestService.PostData(activity, "/api/Activity");
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
            return transferResult;
        }
    }
}
