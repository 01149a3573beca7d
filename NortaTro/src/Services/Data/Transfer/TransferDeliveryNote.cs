/*
 * Uploads delivery note headers and their line items from the local database to the server, one
 * transfer-queue item at a time. Transfer and TransferPosition each read the local row named by
 * the queue item and build a model from it. They swap local order ids for server ids, post the
 * model and, on success, write the returned server id back to the local row and to linked
 * location, activity or proof-of-performance records before deleting the queue item. A line is
 * only sent once its header has a server id, so headers must be transferred first. Any failure
 * leaves the queue item in place and comes back as a TransferResult with Success not set.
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
    public class TransferDeliveryNote : BaseDataService
    {
        /// <summary>
        /// Collaborators are get-only and assigned once in the constructor; _dbService, _logService
        /// and database come from BaseDataService.
        /// </summary>
        private GetOrderDataService _getOrderDataService { get; }
        private TransferStackDataService _transferStackDataService { get; }
        private IHttpRequestService _httpRequestService { get; }
        private ActivityDataService _activityDataService { get; }
        private LocationTrackingService _locationTrackingService { get; }

        public TransferDeliveryNote(LogService logService, IDbService dbService, GetOrderDataService getOrderDataService, TransferStackDataService transferStackDataService, IHttpRequestService httpRequestService, ActivityDataService activityDataService, LocationTrackingService locationTrackingService) : base(logService, dbService)
        {
            _getOrderDataService = getOrderDataService;
            _transferStackDataService = transferStackDataService;
            _httpRequestService = httpRequestService;
            _activityDataService = activityDataService;
            _locationTrackingService = locationTrackingService;
        }

        /// <summary>
        /// Stores the server id and document number on the local entity and stamps the sync time.
        /// Any failure is logged and thrown on, so Transfer keeps the queue item if this local update did not save.
        /// </summary>
        async Task DeliveryNoteSetGarrilixIdAndDocumentNumber(DeliveryNote deliveryNote, int garrilixId, string documentNumber)
        {
            try
            {
                deliveryNote.GarrilixId = garrilixId;
                deliveryNote.DocumentNumber = documentNumber;
                deliveryNote.SyncDate = DateTime.Now;
                await _dbService.UpdateDbEntry(deliveryNote);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                throw;
            }
        }

        /// <summary>
        /// Success is only set to true when every step after a valid server reply completes, so
        /// callers can read Success false as "keep or retry this item".
        /// </summary>
        public async Task<TransferResult> Transfer(TransferStackModel item)
        {
            TransferResult transferResult = new TransferResult();

            try
            {
                // item.ObjectId is the local row id, not a server id.
                DeliveryNote deliveryNoteEntity = await _dbService.GetItemByLocalIdAsync<DeliveryNote>(item.ObjectId);
                // If the local header no longer exists there is nothing to send, so the queue item
                // is dropped instead of failing on every later pass.
                if (deliveryNoteEntity != null)
                {
                    int saveId = 0;
                    // The server-side values below are set on the model, which is what gets
                    // posted; the entity is only written through
                    // DeliveryNoteSetGarrilixIdAndDocumentNumber.
                    DeliveryNoteModel deliveryNote = await new DeliveryNoteModel().ConvertFromEntity(deliveryNoteEntity);

                    // The local order reference is replaced by the order's server id and document
                    // number. For example, local OrderId 7 whose order has GarrilixId 4100 is
                    // posted as OrderId 4100. If the lookup returns null, the member access throws
                    // and the outer catch keeps the queue item.
                    if (deliveryNote.OrderId > 0)
                    {
                        Order order = await _getOrderDataService.GetOrderByGarrilixIdAsync(deliveryNote.GarrilixOrderId);
                        deliveryNote.OrderId = order.GarrilixId;
                        deliveryNote.OrderNumber = order.DocumentNumber;
                    }

                    // saveId keeps the local id, which the location and activity records are
                    // matched on after the post.
                    saveId = deliveryNote.Id;

                    // The local id also travels to the server in DeliveryNoteIdClient.
                    deliveryNote.DeliveryNoteIdClient = deliveryNote.Id; 

                    // Created and ModTime are sent as the upload time, not the values stored
                    // locally.
                    deliveryNote.Created = DateTime.Now;
                    deliveryNote.ModTime = DateTime.Now;
                    TransferResult xResult = await _httpRequestService.PostData<DeliveryNoteModel>(deliveryNote, "/api/DeliveryNotes/PostDeliveryNote");
                    // The error string is copied before the success check, so callers see the
                    // server's message whether or not the post counted as a success.
                    transferResult.ErrorString = xResult.ErrorString;
                    // All three conditions must hold. A reply with Success true but GarrilixId 0,
                    // or with any error text, is treated as a failure and only logged.
                    if (xResult.Success && xResult.GarrilixId > 0 && string.IsNullOrEmpty(xResult.ErrorString))
                    {
                        // This helper rethrows. A failed local save jumps to the outer catch,
                        // skipping the linked updates and the queue deletion.
                        await DeliveryNoteSetGarrilixIdAndDocumentNumber(deliveryNoteEntity, xResult.GarrilixId, xResult.GarrilixDocumentNumber);
                        // The last argument tells SetStaffLocationGarrilixRecordId what kind of
                        // record it is: 2 for a delivery note header, 3 for a delivery note line.
                        await _locationTrackingService.SetStaffLocationGarrilixRecordId(saveId, xResult.GarrilixId, (int)StaffLocationType.DeliveryNote);
                        await _activityDataService.ActivitySetBaseDocumentGarrilixId(BaseDocumentType.DeliveryNote, saveId, xResult.GarrilixId);
                        // The queue item is removed only after all local write-backs, so an
                        // exception in any of them leaves it for another pass.
                        await _transferStackDataService.DeleteTransferStackItem(item);
                        transferResult.Success = true;
                        transferResult.GarrilixId = xResult.GarrilixId;
                    }
                    else
                        await _logService.WriteLogAsync(xResult.ErrorString, "xResult.Success = " + xResult.Success.ToString(), LogLevel.Error);
                }
                else
                    await _transferStackDataService.DeleteTransferStackItem(item);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed; the caller gets the partly filled
                // transferResult rather than an exception.
                await _logService.WriteLogAsync(ex);
            }

            return transferResult;
        }



        /// <summary>
        /// Same flow as Transfer, for one line item. It additionally requires the parent header to
        /// carry a server id before posting.
        /// </summary>
        public async Task<TransferResult> TransferPosition(TransferStackModel item)
        {
            TransferResult transferResult = new TransferResult();

            try
            {
                // Neither the line nor its HeaderId is null-checked. A missing row or HeaderId
                // throws here or on the next line, and the catch keeps the queue item.
                DeliveryNotePos deliveryNotePosEntity = await _dbService.GetItemByLocalIdAsync<DeliveryNotePos>(item.ObjectId);
                // The header is read again here because its GarrilixId is only filled in once the
                // header itself has been uploaded; a line item has to wait for that.
                DeliveryNote deliveryNote = await _dbService.GetItemByLocalIdAsync<DeliveryNote>(deliveryNotePosEntity.HeaderId.Value);
                // The header's server id is set on the in-memory entity so the prepared model
                // carries it. It is saved to the row only later, through
                // DeliveryNotePosSetGarrilixId.
                deliveryNotePosEntity.GarrilixHeaderId = deliveryNote.GarrilixId;
                // A header that has not reached the server yet leaves GarrilixHeaderId at null or
                // 0. Throwing keeps the queue item, so the line is tried again on a later pass,
                // after the header has gone up.
                if ((deliveryNotePosEntity.GarrilixHeaderId ?? 0) == 0)
                {
                    transferResult.ErrorString = string.Format("GarrilixHeaderId = 0 - HeaderId = {0}", deliveryNotePosEntity.HeaderId);
                    transferResult.Success = false;
                    throw new Exception(transferResult.ErrorString);
                }

                DeliveryNotePositionModel deliveryNotePosModel = PrepareDeliveryNotePositionModel(deliveryNotePosEntity);


                if (deliveryNotePosModel != null)
                {
                    int saveId = 0;
                    int saveOrderId = 0;
                    // saveOrderId keeps the local order id before the model's OrderId is
                    // overwritten with the server's.
                    if (deliveryNotePosModel.OrderId != null && deliveryNotePosModel.OrderId > 0)
                    {
                        saveOrderId = deliveryNotePosModel.OrderId ?? 0;
                        // Unlike the header path, the order is looked up directly by its server
                        // id. GarrilixOrderId.Value throws if it is null, which ends in the catch
                        // with the item kept.
                        Order Order = await _dbService.GetItemByGarrilixIdAsync<Order>(deliveryNotePosModel.GarrilixOrderId.Value);
                        deliveryNotePosModel.OrderId = Order.GarrilixId;
                        deliveryNotePosModel.OrderNumber = Order.DocumentNumber;
                    }

                    saveId = deliveryNotePosModel.Id;

                    deliveryNotePosModel.DeliveryNotePosIdClient = deliveryNotePosModel.Id;

                    deliveryNotePosModel.Created = DateTime.Now;
                    deliveryNotePosModel.ModTime = DateTime.Now;
                    TransferResult xResult = await _httpRequestService.PostData<DeliveryNotePositionModel>(deliveryNotePosModel, "/api/DeliveryNotes/PostDeliveryNotePosition");
                    transferResult.ErrorString = xResult.ErrorString;
                    if (xResult.Success && xResult.GarrilixId > 0 && string.IsNullOrEmpty(xResult.ErrorString))
                    {
                        // The header's server id read above is written to the line together with
                        // the line's own new server id.
                        await DeliveryNotePosSetGarrilixId(saveId, saveOrderId, xResult.GarrilixId, deliveryNote.GarrilixId);
                        // The server id is also written to the linked proof-of-performance line.
                        await PopPosSetDelNotePosGarrilixId(saveId, xResult.GarrilixId);
                        await _locationTrackingService.SetStaffLocationGarrilixRecordId(saveId, xResult.GarrilixId, 3);

                        // DeliveryNotePosSetGarrilixId and PopPosSetDelNotePosGarrilixId log and
                        // swallow their own errors, so the queue item is deleted even if those
                        // local writes failed.
                        await _transferStackDataService.DeleteTransferStackItem(item);
                        transferResult.Success = true;
                        transferResult.GarrilixId = xResult.GarrilixId;
                    }
                    else
                        await _logService.WriteLogAsync(xResult.ErrorString, "xResult.Success = " + xResult.Success.ToString(), LogLevel.Error);

                }
                else
                    await _transferStackDataService.DeleteTransferStackItem(item);
            }
            catch (Exception ex)
            {
                // This also catches the exception thrown for a header without a server id. The
                // ErrorString set before the throw is still returned to the caller.
                await _logService.WriteLogAsync(ex);
            }

            return transferResult;
        }

        /// <summary>
        /// Copies each listed field one to one with no lookups or database access. Ids stay as
        /// stored locally until TransferPosition replaces the order ids afterwards.
        /// </summary>
        public DeliveryNotePositionModel PrepareDeliveryNotePositionModel(DeliveryNotePos delNotePos)
        {
            DeliveryNotePositionModel deliveryNotePosModel = new DeliveryNotePositionModel()
            {
                Id = delNotePos.Id,
                GarrilixId = delNotePos.GarrilixId,
                ClientId = delNotePos.ClientId,
                HeaderId = delNotePos.HeaderId,
                GarrilixHeaderId = delNotePos.GarrilixHeaderId,
                PositionNumber = delNotePos.PositionNumber,
                PositionTypeId = delNotePos.PositionTypeId,
                ForeignId = delNotePos.ForeignId,
                Description = delNotePos.Description,
                Info = delNotePos.Info,
                Sort = delNotePos.Sort,
                ArticleId = delNotePos.ArticleId,
                GarrilixArticleId = delNotePos.GarrilixArticleId,
                StockId = delNotePos.StockId,
                ChargeId = delNotePos.ChargeId,
                Amount = delNotePos.Amount,
                Unit = delNotePos.Unit,
                PricePer = delNotePos.PricePer,
                Price = delNotePos.Price,
                PurchasePrice = delNotePos.PurchasePrice,
                ParentId = delNotePos.ParentId,
                OrderId = delNotePos.OrderId,
                GarrilixOrderId = delNotePos.GarrilixOrderId,
                OrderPositionId = delNotePos.OrderPositionId,
                GarrilixOrderPositionId = delNotePos.GarrilixOrderPositionId,
                OrderPartialGroupPositionId = delNotePos.OrderPartialGroupPositionId,
                Created = delNotePos.Created,
                CreateUserId = delNotePos.CreateUserId,
                CreateGarrilixUserId = delNotePos.CreateGarrilixUserId,
                ModTime = delNotePos.ModTime,
                ModUserId = delNotePos.ModUserId,
                ModGarrilixUserId = delNotePos.ModGarrilixUserId,
                Valid = delNotePos.Valid,
                Visible = delNotePos.Visible,

            };

            return deliveryNotePosModel;
        }

        /// <summary>
        /// Re-reads the line by its local id through _dbService.AttemptAndRetry and stores both
        /// server ids on it. A missing row leaves nothing changed. Errors are logged and not
        /// rethrown.
        /// </summary>
        private async Task DeliveryNotePosSetGarrilixId(int deliveryNotePosId, int saveOrderId, int garrilixId, int garrilixHeaderId)
        {
            try
            {
                DeliveryNotePos deliveryNotePosEntity = await _dbService.AttemptAndRetry<DeliveryNotePos>(() =>
                {
                    return database.Table<DeliveryNotePos>().Where(i => i.Id == deliveryNotePosId).FirstOrDefaultAsync();
                });

                if (deliveryNotePosEntity != null)
                {
                    deliveryNotePosEntity.GarrilixId = garrilixId;
                    deliveryNotePosEntity.GarrilixHeaderId = garrilixHeaderId;
                    await _dbService.UpdateDbEntry(deliveryNotePosEntity);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

      
        /// <summary>
        /// Finds the proof-of-performance line that points at the local delivery note line id and
        /// records the line's server id on it. Only the first match is changed, and errors are
        /// logged without being rethrown.
        /// </summary>
        public async Task PopPosSetDelNotePosGarrilixId(int saveId, int garrilixId)
        {
            try
            {
                ProofOfPerformancePos popPos = await _dbService.AttemptAndRetry<ProofOfPerformancePos>(() =>
                {
                    // FirstOrDefaultAsync returns null when no proof-of-performance line
                    // references this delivery note line.
                    return database.Table<ProofOfPerformancePos>().Where(i => i.DeliveryNotePositionId == saveId).FirstOrDefaultAsync();
                });

                if (popPos != null)
                {
                    popPos.GarrilixDeliveryNotePositionId = garrilixId;
                }

                await _dbService.UpdateDbEntry(popPos);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

    }



}
