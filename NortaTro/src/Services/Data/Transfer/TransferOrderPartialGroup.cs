/*
 * Uploads order partial groups and their positions, keeping the server ids of groups in step on
 * both. Transfer posts a group and stores the returned server id on the group.
 * OrderPartialGroupSetGarrilixId then copies that id into GroupGarrilixId on the group's local
 * positions. TransferPosition posts a position only once its group's server id is known; it takes
 * the id from the position itself or from the local group. Both methods delete the stack entry
 * when the local row no longer exists or the post succeeds. Other failures are logged and the
 * entry is kept.
 */
using NortaTro.Data.Entities;
using NortaTro.Models;
using NortaTro.Services.Database;
using NortaTro.Services.HttpRequest;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace NortaTro.Services.Data.Transfer
{
    public class TransferOrderPartialGroup : BaseDataService
    {
        IHttpRequestService _httpRequestService { get; }

        TransferStackDataService _transferStackDataService { get; }

        public TransferOrderPartialGroup(LogService logService, IDbService dbService, IHttpRequestService httpRequestService, TransferStackDataService transferStackDataService) : base(logService, dbService)
        {
            _httpRequestService = httpRequestService;
            _transferStackDataService = transferStackDataService;
        }

        public async Task<TransferResult> Transfer(TransferStackModel item)
        {
            TransferResult transferResult = new TransferResult();

            try
            {
                OrderPartialGroup groupEntity = await _dbService.GetItemByLocalIdAsync<OrderPartialGroup>(item.ObjectId);
                if (groupEntity != null)
                {
                    // The two null arguments to ConvertFromEntity are passed as they stand.
                    OrderPartialGroupModel groupModel = await new OrderPartialGroupModel().ConvertFromEntity(groupEntity, null, null);
                    // When the group names an order by server id, OrderId is set from the local
                    // order found by that id, so the server gets its own order id. If no local
                    // order matches, the member access throws, the catch logs it and the stack
                    // entry stays.
                    if (groupModel.OrderGarrilixId > 0)
                    {
                        Order order = await _dbService.GetItemByGarrilixIdAsync<Order>(groupModel.OrderGarrilixId);
                        groupModel.OrderId = order.GarrilixId;
                    }
                    // saveId is used only in the failure log.
                    int saveId = groupModel.Id;
                    TransferResult xResult = await _httpRequestService.PostData<OrderPartialGroupModel>(groupModel, "/api/DocumentOrderPartialGroups");
                    transferResult.ErrorString = xResult.ErrorString;
                    // All three checks must hold. A success flag with GarrilixId 0 is treated as a
                    // failure and the entry is kept.
                    if (xResult.Success && xResult.GarrilixId > 0 && string.IsNullOrEmpty(xResult.ErrorString))
                    {
                        // The group and its positions get the server id before the stack entry is
                        // removed. The helper swallows its own errors, so the deletion still
                        // happens if those local saves fail.
                        await OrderPartialGroupSetGarrilixId(groupEntity, xResult.GarrilixId);

                        await _transferStackDataService.DeleteTransferStackItem(item);

                        transferResult.Success = true;
                        transferResult.GarrilixId = xResult.GarrilixId;
                    }
                    else
                    {
                        await _logService.WriteLogAsync(xResult.ErrorString, "xResult.Success = " + xResult.Success.ToString() + "saveId: " + saveId.ToString(), Enums.LogLevel.Error);
                    }
                }
                else
                {
                    // The group row is gone, so the entry is deleted without a request, and
                    // Success stays unset.
                    await _transferStackDataService.DeleteTransferStackItem(item);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }

            return transferResult;
        }

        /// <summary>
        /// Mirrors Transfer for a single position, with the extra rule that the group's server id
        /// must be known before anything is posted.
        /// </summary>
        public async Task<TransferResult> TransferPosition(TransferStackModel item)
        {
            TransferResult transferResult = new TransferResult();

            try
            {
                OrderPartialGroupPosition posEntity = await _dbService.GetItemByLocalIdAsync<OrderPartialGroupPosition>(item.ObjectId);
                if (posEntity != null)
                {
                    OrderPartialGroupPositionModel posModel = new OrderPartialGroupPositionModel();
                    await posModel.ConvertFromEntity(posEntity, null);

                    // The position may predate its group's upload. In that case the id is looked
                    // up on the local group referenced by GroupId.
                    if (posModel.GroupGarrilixId == 0)
                    {
                        OrderPartialGroup group = await _dbService.GetItemByLocalIdAsync<OrderPartialGroup>(posModel.GroupId);
                        if (group != null)
                        {
                            posModel.GroupGarrilixId = group.GarrilixId;
                        }
                    }

                    // A group not yet on the server stops the send. The method returns without
                    // deleting the stack entry, so the position stays queued until its group has a
                    // server id.
                    if (posModel.GroupGarrilixId == 0)
                    {
                        await _logService.WriteLogAsync("GroupGarrilixId = 0", $"posModel.Id = {posModel.Id}", Enums.LogLevel.Error);
                        return transferResult;
                    }

                    // Only the model's GroupId is replaced by the server group id, and the local
                    // entity keeps its local GroupId.
                    posModel.GroupId = posModel.GroupGarrilixId;

                    int saveId = posModel.Id;
                    TransferResult xResult = await _httpRequestService.PostData<OrderPartialGroupPositionModel>(posModel, "/api/DocumentOrderPartialGroupPositions");
                    transferResult.ErrorString = xResult.ErrorString;
                    if (xResult.Success && xResult.GarrilixId > 0 && string.IsNullOrEmpty(xResult.ErrorString))
                    {
                        await OrderPartialGroupPositionSetGarrilixId(posEntity, xResult.GarrilixId);

                        await _transferStackDataService.DeleteTransferStackItem(item);

                        transferResult.Success = true;
                        transferResult.GarrilixId = xResult.GarrilixId;
                    }
                    else
                    {
                        await _logService.WriteLogAsync(xResult.ErrorString, "xResult.Success = " + xResult.Success.ToString() + "saveId: " + saveId.ToString(), Enums.LogLevel.Error);
                    }
                }
                else
                {
                    // As with groups, a missing position row removes the stack entry without a
                    // request.
                    await _transferStackDataService.DeleteTransferStackItem(item);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }

            return transferResult;
        }

        /// <summary>
        /// Saves the group's new server id, then updates each local position of that group whose
        /// GroupGarrilixId differs. For example, with id 57, positions holding 0 become 57 and
        /// those already at 57 are skipped. The positions are loaded with AttemptAndRetry and an
        /// argument of 10.
        /// </summary>
        private async Task OrderPartialGroupSetGarrilixId(OrderPartialGroup orderPartialGroup, int garrilixId)
        {
            try
            {
                orderPartialGroup.GarrilixId = garrilixId;
                await _dbService.UpdateDbEntry(orderPartialGroup);

                var posList = await _dbService.AttemptAndRetry(() => {
                    return database.Table<OrderPartialGroupPosition>()
                    .Where(i => i.GroupId == orderPartialGroup.Id)
                    .ToListAsync();
                }, 10);

                if (posList != null)
                {
                    // If a save throws partway, the group and the earlier positions keep the new
                    // id. The rest are not updated, and the catch logs the error without
                    // rethrowing.
                    foreach (var pos in posList.Where(i => i.GroupGarrilixId != garrilixId))
                    {
                        pos.GroupGarrilixId = garrilixId;
                        await _dbService.UpdateDbEntry(pos);
                    }
                }

            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Stores the server id on the position and persists it. Errors are logged and not
        /// rethrown, so TransferPosition still deletes the stack entry.
        /// </summary>
        private async Task OrderPartialGroupPositionSetGarrilixId(OrderPartialGroupPosition position, int garrilixId)
        {
            try
            {
                position.GarrilixId = garrilixId;
                await _dbService.UpdateDbEntry(position);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }

        }

    }
}
