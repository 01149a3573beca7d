/*
 * Uploads a queued proof-of-performance header, position or checklist answer to the server, then
 * links local rows to the server id that comes back. Each public method loads the local row named
 * by the queue item's ObjectId and copies it into a request model. Local order references are
 * swapped for server ones, and the model is posted. On a positive id with no error text, the
 * method writes the id back and deletes the queue item. Headers have to reach the server first:
 * positions, and checklist answers that have no header server id yet, read the header's server id
 * and throw while it is 0, so they stay queued for a later run. Each public method catches and
 * logs exceptions from its body and returns a TransferResult.
 */
using NortaTro.Data.Entities;

using NortaTro.Enums;
using NortaTro.Models;
using NortaTro.Services.Database;
using NortaTro.Services.HttpRequest;

using System;
using System.Linq;
using System.Threading.Tasks;

namespace NortaTro.Services.Data.Transfer
{
    /// <summary>
    /// Uploads proof-of-performance headers, positions and checklist answers from the transfer
    /// queue, then writes the returned server ids back onto the local rows that refer to them.
    /// </summary>
    public class TransferProofOfPerformance : BaseDataService
    {
        /// <summary>
        /// Queue service; a queue item is deleted through it only after a successful post, or when
        /// the local header or position model is missing.
        /// </summary>
        TransferStackDataService _transferStackDataService { get; }

        IHttpRequestService _httpRequestService { get; }
        /// <summary>
        /// Used after a header upload to give activities attached to the header, found by its local
        /// id, the header's server id.
        /// </summary>
        ActivityDataService _activityDataService { get; }
        /// <summary>
        /// Gives recorded staff locations the server id of the header, position or checklist answer
        /// they were recorded for, keyed by local id and a type number.
        /// </summary>
        LocationTrackingService _locationTrackingService { get; }

        /// <summary>
        /// Only stores the injected services; the database and log services go to the base class,
        /// which this class uses as _dbService, _logService and database.
        /// </summary>
        public TransferProofOfPerformance(LogService logService,
                                          IDbService dbService,
                                          TransferStackDataService transferStackDataService,
                                          IHttpRequestService httpRequestService,
                                          ActivityDataService activityDataService,
                                          LocationTrackingService locationTrackingService)
            : base(logService, dbService)
        {
            _transferStackDataService = transferStackDataService;
            _httpRequestService = httpRequestService;
            _activityDataService = activityDataService;
            _locationTrackingService = locationTrackingService;
        }

        /// <summary>
        /// Queue item is removed only after the server returns a positive id with no error text;
        /// any other outcome leaves it queued, so Success stays false and the item is tried again
        /// later.
        /// </summary>
        public async Task<TransferResult> Transfer(TransferStackModel item)
        {
            var result = new TransferResult();

            try
            {
                // ObjectId on a header queue item is the local Id of the ProofOfPerformance row.
                var proofOfPerformanceEntity =
                    await _dbService.GetItemByLocalIdAsync<ProofOfPerformance>(item.ObjectId);
                // A missing entity gives a null model, which sends the queue item down the delete
                // branch below.
                var proofOfPerformance = proofOfPerformanceEntity != null
                    ? PrepareProofOfPerformanceModel(proofOfPerformanceEntity)
                    : null;

                if (proofOfPerformance != null)
                {
                    // Before posting, the local order reference is replaced by the order's server
                    // id and document number, looked up through GarrilixOrderId.
                    if (proofOfPerformance.OrderId > 0)
                    {
                        var order = await _dbService.GetItemByGarrilixIdAsync<Order>(proofOfPerformance.GarrilixOrderId);

                        // Only the outgoing model is changed here; the local entity keeps its
                        // local OrderId. If no order row has that server id, order is null, this
                        // line throws, the catch logs it and the item stays queued.
                        proofOfPerformance.OrderId = order.GarrilixId;
                        proofOfPerformance.OrderNumber = order.DocumentNumber;
                    }

                    // Id is kept before the post because every follow-up step matches related rows
                    // by this local header id, not by the new server id.
                    var saveId = proofOfPerformance.Id;

                    // The local id is sent as ProofOfPerformanceIdClient next to Id. Created and
                    // ModTime are set to the current time on the model only, and the stored entity
                    // keeps its own values.
                    proofOfPerformance.ProofOfPerformanceIdClient = proofOfPerformance.Id;
                    proofOfPerformance.Created = DateTime.Now;
                    proofOfPerformance.ModTime = DateTime.Now;


                    // PostData returns a TransferResult whose Success, GarrilixId and ErrorString
                    // are checked below.
                    var xResult = await _httpRequestService.PostData(proofOfPerformance,
                                "/api/ProofOfPerformance/PostProofOfPerformance");

                    // Server error text is passed through to the caller on every outcome of the
                    // post, including success.
                    result.ErrorString = xResult.ErrorString;
                    // All three checks must pass; a Success flag with id 0 or with error text
                    // counts as a failure and is only logged.
                    if (xResult.Success && xResult.GarrilixId > 0 && string.IsNullOrEmpty(xResult.ErrorString))
                    {
                        // These back-links run in sequence. A failure to store the header's server
                        // id is thrown on and keeps the queue item; each later step catches and logs
                        // its own errors, so it does not stop the steps after it or keep the item.
                        await ProofOfPerformanceSetGarrilixId(proofOfPerformanceEntity, xResult.GarrilixId);

                        // Positions are found by their local HeaderId, which is why saveId is
                        // passed rather than the new server id.
                        await ProofOfPerformancePositionSetGarrilixHeaderId(saveId, xResult.GarrilixId);

                        // Checklist answers are found by LocalHeaderId and get the server id
                        // written into HeaderId.
                        await ProofOfPerformanceChecklistAssignSetGarrilixHeaderId(saveId, xResult.GarrilixId);

                        await _activityDataService.ActivitySetBaseDocumentGarrilixId(BaseDocumentType.ProofOfPerformance,
                                                                                  saveId, xResult.GarrilixId);

                        // Mode 4 marks staff locations recorded for a header; positions use 5 and
                        // checklist answers use 6.
                        await _locationTrackingService.SetStaffLocationGarrilixRecordId(saveId, xResult.GarrilixId, (int)StaffLocationType.ProofOfPerformance);

                        // Documentation assignments are found by PopLocalId and get the server id
                        // in PopGarrilixId.
                        await ProofOfPerformanceDocuChecklistAssignSetPoPGarrilixId(saveId, xResult.GarrilixId);

                        // Deletion comes last, so if storing the header's server id throws, the
                        // catch below is reached before this line and the item stays queued.
                        await _transferStackDataService.DeleteTransferStackItem(item);

                        result.Success = true;
                        result.GarrilixId = xResult.GarrilixId;
                    }
                    else
                    {
                        // The failed post is only logged here; result.ErrorString already holds
                        // the server's error text for the caller.
                        await _logService.WriteLogAsync(xResult.ErrorString, "xResult.Success = " + xResult.Success.ToString(), LogLevel.Error);
                    }
                }
                else
                {
                    // Queue entry for a header that no longer exists locally is dropped, so it is
                    // not retried forever.
                    await _transferStackDataService.DeleteTransferStackItem(item);
                }
            }
            catch (Exception ex)
            {
                // Errors reaching this point leave the queue item in place; ErrorString keeps
                // whatever was set before the throw.
                await _logService.WriteLogAsync(ex);
            }

            return result;
        }

        /// <summary>
        /// Copies the stored header field by field into the request model. OrderNumber and
        /// ProofOfPerformanceIdClient are not set here and are filled in by Transfer. Unless
        /// OrderId is positive, OrderNumber stays unset.
        /// </summary>
        ProofOfPerformanceModel PrepareProofOfPerformanceModel(ProofOfPerformance pop)
        {
            var model = new ProofOfPerformanceModel()
            {
                Id = pop.Id,
                GarrilixId = pop.GarrilixId,

                ClientId = pop.ClientId,
                ForeignId = pop.ForeignId,
                DocumentNumber = pop.DocumentNumber,

                DebitorId = pop.DebitorId,

                OrderId = pop.OrderId,
                GarrilixOrderId = pop.GarrilixOrderId,

                Name1 = pop.Name1,
                Name2 = pop.Name2,
                Name3 = pop.Name3,

                Street = pop.Street,
                Location = pop.Location,
                ZipCode = pop.ZipCode,
                CountryId = pop.CountryId,
                AddressInfo = pop.AddressInfo,

                Subject = pop.Subject,
                HeaderText = pop.HeaderText,
                FooterText = pop.FooterText,
                Date = pop.Date,
                State = pop.State,

                DepartmentId = pop.DepartmentId,

                CostCenterId = pop.CostCenterId,

                AddressDeliveryId = pop.AddressDeliveryId,

                AddressDeliveryName1 = pop.AddressDeliveryName1,
                AddressDeliveryName2 = pop.AddressDeliveryName2,
                AddressDeliveryName3 = pop.AddressDeliveryName3,

                AddressDeliveryStreet = pop.AddressDeliveryStreet,
                AddressDeliveryLocation = pop.AddressDeliveryLocation,
                AddressDeliveryZipCode = pop.AddressDeliveryZipCode,
                AddressDeliveryCountryId = pop.AddressDeliveryCountryId,
                AddressDeliveryAddressInfo = pop.AddressDeliveryAddressInfo,

                Visible = pop.Visible,
                Valid = pop.Valid,
                Deleted = pop.Deleted,

                CreateUserId = pop.CreateUserId,
                CreateGarrilixUserId = pop.CreateGarrilixUserId,

                ModUserId = pop.ModUserId,
                Created = pop.Created,
                ModTime = pop.ModTime,

                ModGarrilixUserId = pop.ModGarrilixUserId
            };

            return model;
        }

        /// <summary>
        /// Writes the header's server id and the current time as SyncDate onto the loaded entity.
        /// The exception is logged and thrown again, so Transfer logs it a second time and skips
        /// the remaining back-links and the queue deletion.
        /// </summary>
        async Task ProofOfPerformanceSetGarrilixId(ProofOfPerformance proofOfPerformance, int garrilixId)
        {
            try
            {
                proofOfPerformance.GarrilixId = garrilixId;
                proofOfPerformance.SyncDate = DateTime.Now;
                await _dbService.UpdateDbEntry(proofOfPerformance);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                throw;
            }
        }

        /// <summary>
        /// Positions are tied to their header through the local HeaderId; here they get the
        /// header's server id so later position uploads can send it.
        /// </summary>
        async Task ProofOfPerformancePositionSetGarrilixHeaderId(int saveId, int garrilixId)
        {
            try
            {
                // Each direct table query in this class goes through AttemptAndRetry with the same
                // argument of 10.
                var poPos = await _dbService.AttemptAndRetry(() =>
                {
                    return database.Table<ProofOfPerformancePos>()
                         .Where(i => i.HeaderId == saveId).ToListAsync();
                }, 10);

                // Rows are updated one by one; if an update throws, the rows before it keep the
                // new header id and those after it do not, and the error is only logged.
                foreach (var item in poPos)
                {
                    item.GarrilixHeaderId = garrilixId;
                    await _dbService.UpdateDbEntry(item);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Checklist answers store the header's server id in HeaderId, while LocalHeaderId keeps
        /// the local link used to find them.
        /// </summary>
        async Task ProofOfPerformanceChecklistAssignSetGarrilixHeaderId(int saveId, int garrilixId)
        {
            try
            {
                var checklistAssigns = await _dbService.AttemptAndRetry(() =>
                {
                    return database.Table<ProofOfPerformanceChecklistAssign>()
                         .Where(i => i.LocalHeaderId == saveId).ToListAsync();
                }, 10);

                foreach (var item in checklistAssigns)
                {
                    // HeaderId is overwritten even if it already held a value.
                    item.HeaderId = garrilixId;
                    await _dbService.UpdateDbEntry(item);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Gives the documentation assignments linked to the header's local id the header's server
        /// id, one row at a time; errors are logged and not passed on.
        /// </summary>
        async Task ProofOfPerformanceDocuChecklistAssignSetPoPGarrilixId(int saveId, int garrilixId)
        {
            try
            {
                var docuChecklistAssigns = await GetProofOfPerformanceDocuAssignsToPoPAsync(saveId);
                foreach (var item in docuChecklistAssigns)
                {
                    item.PopGarrilixId = garrilixId;
                    await _dbService.UpdateDbEntry(item);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Returns null when the lookup fails; the calling loop then throws, and that error is
        /// caught and logged there.
        /// </summary>
        async Task<System.Collections.Generic.List<ProofOfPerformanceDocuAssign>> GetProofOfPerformanceDocuAssignsToPoPAsync(int popLocalId)
        {
            try
            {
                // For example, a header with local id 12 returns every
                // ProofOfPerformanceDocuAssign whose PopLocalId is 12, or an empty list when there
                // are none.
                return await _dbService.AttemptAndRetry(() =>
                {
                    return database.Table<ProofOfPerformanceDocuAssign>()
                        .Where(i => i.PopLocalId == popLocalId).ToListAsync();
                }, 10);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                return null;
            }
        }

        /// <summary>
        /// Position upload needs its header on the server first: if the header has no server id
        /// yet, an exception is thrown and caught below, and the queue item stays for a later run.
        /// </summary>
        public async Task<TransferResult> TransferPosition(TransferStackModel item)
        {
            // Handles one queued position: fills in missing wage or delivery-note server ids,
            // requires the header's server id, posts, then stores the returned id.
            var result = new TransferResult();

            try
            {
                // ObjectId on a position queue item is the position's local Id. If no row matches,
                // the first property read below throws and the item stays queued.
                var proofOfPerformancePosEntity = await _dbService.AttemptAndRetry(() =>
                {
                    return database.Table<ProofOfPerformancePos>()
                         .Where(i => i.Id == item.ObjectId).FirstOrDefaultAsync();
                }, 10);

                // Fills in a missing server id for a wage or delivery-note reference from its
                // local record; when both are set, only the wage branch runs.
                if (proofOfPerformancePosEntity.WageId > 0 && (proofOfPerformancePosEntity.GarrilixWageId == null || proofOfPerformancePosEntity.GarrilixWageId == 0))
                {
                    // For example, WageId 7 with GarrilixWageId null or 0 loads Wage 7 and copies
                    // its GarrilixId, which can still be 0 if that wage has no server id yet.
                    var wageEntity = await _dbService.AttemptAndRetry(() =>
                    {
                        return database.Table<Wage>()
                             .Where(i => i.Id == proofOfPerformancePosEntity.WageId).FirstOrDefaultAsync();
                    }, 10);

                    if (wageEntity != null)
                    {
                        proofOfPerformancePosEntity.GarrilixWageId = wageEntity.GarrilixId;
                        // Saved at once, so the filled-in reference persists even if the header
                        // check below throws.
                        await _dbService.UpdateDbEntry(proofOfPerformancePosEntity);
                    }
                }
                else if (proofOfPerformancePosEntity.DeliveryNotePositionId > 0 && (proofOfPerformancePosEntity.GarrilixDeliveryNotePositionId == null || proofOfPerformancePosEntity.GarrilixDeliveryNotePositionId == 0))
                {
                    var deliveryNotePositionEntity = await _dbService.AttemptAndRetry(() =>
                    {
                        return database.Table<DeliveryNotePos>()
                             .Where(i => i.Id == proofOfPerformancePosEntity.DeliveryNotePositionId).FirstOrDefaultAsync();
                    }, 10);

                    if (deliveryNotePositionEntity != null)
                    {
                        // The entity is saved as soon as a delivery-note position row is found,
                        // even if the GarrilixId it copies is still 0.
                        proofOfPerformancePosEntity.GarrilixDeliveryNotePositionId = deliveryNotePositionEntity.GarrilixId;
                        await _dbService.UpdateDbEntry(proofOfPerformancePosEntity);
                    }
                }
                ProofOfPerformance proofOfPerformance = null;


                // Server header id is always reread from the header row, overwriting any value
                // already stored on the position.
                proofOfPerformance = await _dbService.GetItemByLocalIdAsync<ProofOfPerformance>(proofOfPerformancePosEntity.HeaderId.Value);
                // A null HeaderId makes .Value throw, and a missing header row makes this access
                // throw; both are caught below and keep the queue item. This value is held in
                // memory only until ProofOfPerformancePosSetGarrilixId saves it after a successful
                // post.
                proofOfPerformancePosEntity.GarrilixHeaderId = proofOfPerformance.GarrilixId;

                // For example, a header with local id 12 and no server id gives ErrorString
                // "GarrilixHeaderId = 0 - HeaderId = 12". The catch below does not clear it, so
                // the caller still receives that text.
                if (proofOfPerformancePosEntity.GarrilixHeaderId == 0)
                {
                    result.ErrorString = string.Format("GarrilixHeaderId = 0 - HeaderId = {0}", proofOfPerformancePosEntity.HeaderId);
                    result.Success = false;

                    throw new Exception(result.ErrorString);
                }

                // The model is built after the reference lookups, so it carries the updated wage,
                // delivery-note and header server ids.
                var proofOfPerformancePosModel =
                    PrepareProofOfPerformancePositionModel(proofOfPerformancePosEntity);

                if (proofOfPerformancePosModel != null)
                {

                    var saveOrderId = 0;

                    // saveOrderId holds the local order id; the method receiving it does not use
                    // it.
                    if (proofOfPerformancePosModel.OrderId > 0 && proofOfPerformancePosModel.GarrilixOrderId != null)
                    {
                        saveOrderId = proofOfPerformancePosModel.OrderId.Value;
                        // The order is looked up by its server id, and the model's OrderId is
                        // replaced by that same server id. A missing order row throws here and the
                        // item stays queued.
                        var order = await _dbService.GetItemByGarrilixIdAsync<Order>(proofOfPerformancePosModel.GarrilixOrderId.Value);

                        proofOfPerformancePosModel.OrderId = order.GarrilixId;
                        proofOfPerformancePosModel.OrderNumber = order.DocumentNumber;
                    }

                    var saveId = proofOfPerformancePosModel.Id;

                    // As with the header, the local id goes out as ProofOfPerformancePosIdClient,
                    // and the timestamps are set on the model only.
                    proofOfPerformancePosModel.ProofOfPerformancePosIdClient = proofOfPerformancePosModel.Id;
                    proofOfPerformancePosModel.Created = DateTime.Now;
                    proofOfPerformancePosModel.ModTime = DateTime.Now;


                    var xResult = await _httpRequestService.PostData(proofOfPerformancePosModel,
                                "/api/ProofOfPerformance/PostProofOfPerformancePosition");

                    result.ErrorString = xResult.ErrorString;
                    // The same three checks as the header upload must all pass before anything is
                    // written back.
                    if (xResult.Success && string.IsNullOrEmpty(xResult.ErrorString) && xResult.GarrilixId > 0)
                    {
                        // Writes back the position's own server id together with the header server
                        // id that was sent.
                        await ProofOfPerformancePosSetGarrilixId(saveId, saveOrderId, xResult.GarrilixId, proofOfPerformance.GarrilixId);

                        await _locationTrackingService.SetStaffLocationGarrilixRecordId(saveId, xResult.GarrilixId, 5);

                        // The position's server id is written before this deletion; a failure
                        // there is only logged and does not stop the deletion.
                        await _transferStackDataService.DeleteTransferStackItem(item);

                        result.Success = true;
                        result.GarrilixId = xResult.GarrilixId;
                    }
                    else
                    {
                        await _logService.WriteLogAsync(xResult.ErrorString, "xResult.Success = " + xResult.Success.ToString(), LogLevel.Error);
                    }
                }
                else
                {
                    await _transferStackDataService.DeleteTransferStackItem(item);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }

            return result;
        }

        /// <summary>
        /// Reloads the position by its local id rather than reusing the in-memory entity. It sets
        /// the server id and header server id and saves them. A missing row is skipped silently,
        /// and errors are logged without being passed on.
        /// </summary>
        async Task ProofOfPerformancePosSetGarrilixId(int proofOfPerformancePosId, int saveOrderId, int garrilixId, int garrilixHeaderId)
        {
            try
            {
                var item = await _dbService.AttemptAndRetry(() =>
                {
                    return database.Table<ProofOfPerformancePos>()
                         .Where(i => i.Id == proofOfPerformancePosId).FirstOrDefaultAsync();
                }, 10);

                if (item != null)
                {
                    item.GarrilixId = garrilixId;
                    item.GarrilixHeaderId = garrilixHeaderId;

                    await _dbService.UpdateDbEntry(item);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Copies the stored position into the request model. OrderNumber and
        /// ProofOfPerformancePosIdClient are not set here and are added in TransferPosition.
        /// </summary>
        ProofOfPerformancePositionModel PrepareProofOfPerformancePositionModel(ProofOfPerformancePos popPos)
        {
            var model = new ProofOfPerformancePositionModel()
            {
                Id = popPos.Id,
                GarrilixId = popPos.GarrilixId,

                ClientId = popPos.ClientId,

                HeaderId = popPos.HeaderId,
                GarrilixHeaderId = popPos.GarrilixHeaderId,

                PositionNumber = popPos.PositionNumber,
                PositionTypeId = popPos.PositionTypeId,

                ForeignId = popPos.ForeignId,

                Description = popPos.Description,
                Info = popPos.Info,
                Sort = popPos.Sort,

                Amount = popPos.Amount,
                Unit = popPos.Unit,

                OrderId = popPos.OrderId,
                GarrilixOrderId = popPos.GarrilixOrderId,

                OrderPositionId = popPos.OrderPositionId,
                GarrilixOrderPositionId = popPos.GarrilixOrderPositionId,

                DeliveryNotePositionId = popPos.DeliveryNotePositionId,
                GarrilixDeliveryNotePositionId = popPos.GarrilixDeliveryNotePositionId,

                WageOrderBookingId = popPos.WageOrderBookingId,
                GarrilixWageOrderBookingId = popPos.GarrilixWageOrderBookingId,

                WageId = popPos.WageId,
                GarrilixWageId = popPos.GarrilixWageId,

                ArticleNumber = popPos.ArticleNumber,

                Created = popPos.Created,
                ModTime = popPos.ModTime,

                ModUserId = popPos.ModUserId,
                ModGarrilixUserId = popPos.ModGarrilixUserId,

                CreateUserId = popPos.CreateUserId,
                CreateGarrilixUserId = popPos.CreateGarrilixUserId,

                Valid = popPos.Valid,
                Visible = popPos.Visible
            };

            return model;
        }

        /// <summary>
        /// Answers without a local header link, or whose row is missing, are skipped without
        /// logging and stay queued.
        /// </summary>
        public async Task<TransferResult> TransferChecklistAssign(TransferStackModel item)
        {
            // Success is set false explicitly because the early return below hands this result
            // back unchanged.
            var result = new TransferResult();
            result.Success = false;

            try
            {
                // ObjectId on a checklist queue item is the answer's local Id.
                var proofOfPerformanceChecklistAssignEntity =
                    await _dbService.GetItemByLocalIdAsync<ProofOfPerformanceChecklistAssign>(item.ObjectId);

                if (proofOfPerformanceChecklistAssignEntity == null || proofOfPerformanceChecklistAssignEntity.LocalHeaderId == 0)
                {
                    return result;
                }

                var proofOfPerformanceChecklistAssignModel =
                    PrepareProofOfPerformanceChecklistAssignModel(proofOfPerformanceChecklistAssignEntity);


                // The header row is read only through LocalHeaderId. If it is missing while
                // HeaderId is 0, reading pop.GarrilixId throws and the item stays queued.
                var pop = await _dbService.GetItemByLocalIdAsync<ProofOfPerformance>(proofOfPerformanceChecklistAssignEntity.LocalHeaderId);

                // HeaderId 0 means the header back-link has not run yet, so the header's current
                // server id is filled in here; if that is still 0, the answer waits for the header
                // upload.
                if (proofOfPerformanceChecklistAssignModel.HeaderId == 0)
                {

                    proofOfPerformanceChecklistAssignModel.HeaderId = pop.GarrilixId;

                }

                // For example, LocalHeaderId 9 with a header that has no server id gives
                // ErrorString "HeaderId = 0 - LocalHeaderId = 9", which is thrown, logged below
                // and kept in the result.
                if (proofOfPerformanceChecklistAssignModel.HeaderId == 0)
                {
                    result.ErrorString = string.Format("HeaderId = 0 - LocalHeaderId = {0}", proofOfPerformanceChecklistAssignModel.LocalHeaderId);
                    result.Success = false;

                    throw new Exception(result.ErrorString);
                }


                if (proofOfPerformanceChecklistAssignModel != null)
                {
                    var saveId = proofOfPerformanceChecklistAssignModel.Id;


                    // Unlike headers and positions, the model is posted as built, with no client
                    // id field and no new timestamps.
                    var xResult = await _httpRequestService.PostData(proofOfPerformanceChecklistAssignModel,
                                "/api/ProofOfPerformance/PostProofOfPerformanceChecklistAssign");

                    result.ErrorString = xResult.ErrorString;
                    if (xResult.Success && xResult.GarrilixId > 0 && string.IsNullOrEmpty(xResult.ErrorString))
                    {
                        // This call logs and swallows its own errors, so the queue item is deleted
                        // even if the returned id could not be stored locally.
                        await ProofOfPerformanceChecklistAssignSetGarrilixId(proofOfPerformanceChecklistAssignEntity, xResult.GarrilixId);
                        await _locationTrackingService.SetStaffLocationGarrilixRecordId(saveId, xResult.GarrilixId, 6);

                        await _transferStackDataService.DeleteTransferStackItem(item);

                        result.Success = true;
                        result.GarrilixId = xResult.GarrilixId;
                    }
                    else
                    {
                        await _logService.WriteLogAsync(xResult.ErrorString, "xResult.Success = " + xResult.Success.ToString(), LogLevel.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }

            return result;
        }

        /// <summary>
        /// Copies the stored answer into the request model. HeaderId carries whatever the entity
        /// holds, which is 0 until the header back-link or TransferChecklistAssign fills it.
        /// </summary>
        ProofOfPerformanceChecklistAssignModel PrepareProofOfPerformanceChecklistAssignModel(ProofOfPerformanceChecklistAssign itemEntity)
        {
            var model = new ProofOfPerformanceChecklistAssignModel()
            {
                ChecklistId = itemEntity.ChecklistId,
                ClientId = itemEntity.ClientId,
                FieldId = itemEntity.FieldId,
                Fieldname = itemEntity.Fieldname,
                HeaderId = itemEntity.HeaderId,
                LocalHeaderId = itemEntity.LocalHeaderId,
                Id = itemEntity.Id,
                GarrilixId = itemEntity.GarrilixId,
                ValueBinary = itemEntity.ValueBinary,
                ValueBinaryType = itemEntity.ValueBinaryType,
                ValueCharacter = itemEntity.ValueCharacter,
                CreateUserId = itemEntity.CreateUserId,
                ModUserId = itemEntity.ModUserId
            };

            return model;
        }

        /// <summary>
        /// Stores the returned server id on the already-loaded answer entity; a failed update is
        /// logged and not passed on.
        /// </summary>
        async Task ProofOfPerformanceChecklistAssignSetGarrilixId(ProofOfPerformanceChecklistAssign assignEntity,
                                                               int garrilixId)
        {
            try
            {
                assignEntity.GarrilixId = garrilixId;
                await _dbService.UpdateDbEntry(assignEntity);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }
    }
}
