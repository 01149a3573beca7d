/*
 * Reads and writes order partial groups and their positions in the local database, and records
 * each local write for later transfer. Every read runs one table query through
 * _dbService.AttemptAndRetry; if an exception escapes, it is logged and the read returns null.
 * Writes go through the same database service and then add a TransferStack entry holding the local
 * Id, the current staff id and the client id. Group writes also mark the group as recently used.
 * SaveOrderPartialGroupAsync chooses insert or update by whether the model Id is 0, and
 * PrepareOrderPartialGroupModel builds that model from a stored group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Models;
using NortaTro.Services.Database;
using NortaTro.Services.HttpRequest;

namespace NortaTro.Services.Data
{
    public class OrderPartialGroupDataService : BaseDataService
    {
        /// <summary>
        /// Group inserts and updates use both of these helpers, while position writes use only the
        /// transfer stack.
        /// </summary>
        RecentlyUsedItemsDataService _recentlyUsedItemsDataService { get; }
        TransferStackDataService _transferStackDataService { get; }

        public OrderPartialGroupDataService(LogService logService, IDbService dbService, IHttpRequestService httpRequestService,
            RecentlyUsedItemsDataService recentlyUsedItemsDataService,
            OrderDataService orderDataService, TransferStackDataService transferStackDataService)
         : base(logService, dbService)
        {
            _recentlyUsedItemsDataService = recentlyUsedItemsDataService;
            _transferStackDataService = transferStackDataService;
        }

        #region Save methods

        /// <summary>
        /// Looks up a group by its local primary key. It returns null both when no row matches and
        /// when the query throws, so callers cannot tell the two cases apart.
        /// </summary>
        public async Task<OrderPartialGroup> GetOrderPartialGroupByLocalId(int localId)
        {
            try
            {
                return await _dbService.AttemptAndRetry(() =>
                {
                    return database.Table<OrderPartialGroup>().Where(i => i.Id == localId).FirstOrDefaultAsync();
                });
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e);
                return null;
            }
        }

        /// <summary>
        /// Same lookup as above but by GarrilixId. If several rows share that id,
        /// FirstOrDefaultAsync returns just one of them.
        /// </summary>
        public async Task<OrderPartialGroup> GetOrderPartialGroupByGarrilixId(int garrilixId)
        {
            try
            {
                return await _dbService.AttemptAndRetry(() =>
                {
                    return database.Table<OrderPartialGroup>().Where(i => i.GarrilixId == garrilixId).FirstOrDefaultAsync();
                });
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e);
                return null;
            }
        }

        public async Task<OrderPartialGroupPosition> GetOrderPartialGroupPositionByGarrilixId(int garrilixId)
        {
            try
            {
                return await _dbService.AttemptAndRetry(() =>
                {
                    return database.Table<OrderPartialGroupPosition>().Where(i => i.GarrilixId == garrilixId).FirstOrDefaultAsync();
                });
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e);
                return null;
            }
        }

        public async Task<List<OrderPartialGroup>> GetValidOrderPartialGroups(int orderGarrilixId = 0)
        {
            try
            {
                var data = await _dbService.AttemptAndRetry(() =>
                {
                    // A group counts as valid when its Valid flag is set and either both validity
                    // dates are null or today falls between them, inclusive. Groups inserted here
                    // get ValidFrom today and ValidTo DateTime.MaxValue, so they pass until Valid
                    // is cleared or their dates are changed.
                    return database.Table<OrderPartialGroup>().Where(i => i.Valid && ((i.ValidFrom == null && i.ValidTo == null) || (i.ValidFrom <= DateTime.Today && i.ValidTo >= DateTime.Today))).ToListAsync();
                });
                // The order filter runs in memory on the loaded list. An orderGarrilixId of 0
                // returns every valid group, while 42 keeps only the groups whose OrderGarrilixId
                // is 42.
                if (orderGarrilixId == 0)
                {
                    return data;
                }
                else
                {
                    return data.Where(i => i.OrderGarrilixId == orderGarrilixId).ToList();
                }
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e);
                return null;
            }
        }

        /// <summary>
        /// The argument is matched against GroupId, so it must be the group's local Id, not its
        /// GarrilixId. An empty list means the group has no positions; null means the query failed.
        /// </summary>
        public async Task<List<OrderPartialGroupPosition>> GetOrderPartialGroupPositionsByGroupId(int orderPartialGroupLocalId)
        {
            try
            {
                return await _dbService.AttemptAndRetry(() =>
                {
                    return database.Table<OrderPartialGroupPosition>().Where(i => i.GroupId == orderPartialGroupLocalId).ToListAsync();
                });
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e);
                return null;
            }
        }

        public async Task<int> SaveOrderPartialGroupAsync(OrderPartialGroupModel model)
        {
            // An Id of 0 marks a new group. If the insert fails, InsertOrderPartialGroup returns
            // 0, which is written back into model.Id, so the caller gets 0 and the model stays
            // marked as new. An update that finds no row or fails still returns the unchanged
            // model.Id.
            if (model.Id == 0)
            {
                model.Id = await InsertOrderPartialGroup(model);
            }
            else
            {
                await UpdateOrderPartialGroup(model);
            }
            return model.Id;
        }

        async Task<int> InsertOrderPartialGroup(OrderPartialGroupModel model)
        {
            try
            {
                // The creator and validity window are set here, overriding whatever
                // ConvertToEntity produced, so a new group starts valid from today with no end
                // date.
                var entity = model.ConvertToEntity();
                entity.CreateUserId = App.garrilixStaffId;
                entity.ValidFrom = DateTime.Today;
                entity.ValidTo = DateTime.MaxValue;
                await _dbService.InsertDbEntry(entity);
                // Built only after the insert, because ObjectId reads entity.Id from the saved
                // entity. The stack item therefore refers to the local Id.
                var transferStackItem = new TransferStack
                {
                    Type = TransferStackType.InsertOrderPartialGroup,
                    InDate = DateTime.Now,
                    ObjectId = entity.Id,
                    GarrilixStaffId = model.CreateUserId,
                    ClientId = entity.ClientId
                };
                await _transferStackDataService.InsertTransferStackItemAsync(transferStackItem);
                await _recentlyUsedItemsDataService.UpdateRecentlyUsedItems(RecentlyUsedItemType.OrderPartialGroup, entity.Id);
                return entity.Id;
            }
            catch (Exception e)
            {
                // Any failure logs and returns 0, including one after the row was written, so a
                // group can be stored even when 0 comes back.
                await _logService.WriteLogAsync(e);
                return 0;
            }
        }

        async Task UpdateOrderPartialGroup(OrderPartialGroupModel model)
        {
            try
            {
                // The stored row is reloaded by local Id and only selected fields are overwritten.
                // If no row has model.Id, nothing is written, queued or marked as used, and no
                // error is raised.
                var entry = await _dbService.AttemptAndRetry(() =>
                {
                    return database.Table<OrderPartialGroup>().Where(i => i.Id == model.Id).FirstOrDefaultAsync();
                });
                if (entry != null)
                {
                    // Only these fields are copied from the model. ClientId, OrderId, GarrilixId,
                    // ForeignId and the creator stay as stored.
                    entry.Date = model.Date;
                    entry.Description = model.Description;
                    entry.Info = model.Info;
                    entry.Info2 = model.Info2;
                    entry.Name = model.Name;
                    entry.ValidFrom = model.ValidFrom;
                    entry.ValidTo = model.ValidTo;
                    entry.StateId = model.StateId;
                    entry.Valid = model.Valid;
                    entry.Visible = model.Visible;
                    entry.Number = model.Number;
                    entry.Sort = model.Sort;
                    // The modifier comes from the current staff id, not from the model.
                    entry.ModUserId = App.garrilixStaffId;
                    await _dbService.UpdateDbEntry(entry);
                    var transferStackItem = new TransferStack
                    {
                        Type = TransferStackType.UpdateOrderPartialGroup,
                        InDate = DateTime.Now,
                        ObjectId = entry.Id,
                        GarrilixStaffId = App.garrilixStaffId,
                        ClientId = entry.ClientId
                    };
                    await _transferStackDataService.InsertTransferStackItemAsync(transferStackItem);
                    await _recentlyUsedItemsDataService.UpdateRecentlyUsedItems(RecentlyUsedItemType.OrderPartialGroup, model.Id);
                }
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e);
            }
        }

        /// <summary>
        /// Writes the given position as it is, with no field selection or ModUserId stamp, and
        /// queues an update record afterwards. The row count returned by UpdateAsync is not
        /// checked, so the record is queued even if no row matched.
        /// </summary>
        public async Task UpdateOrderPartialGroupPosition(OrderPartialGroupPosition position)
        {
            try
            {
                await _dbService.AttemptAndRetry(async () =>
                 {
                     return await database.UpdateAsync(position);
                 });
                var transferStackItem = new TransferStack
                {
                    Type = TransferStackType.UpdateOrderPartialGroupPosition,
                    InDate = DateTime.Now,
                    ObjectId = position.Id,
                    GarrilixStaffId = App.garrilixStaffId,
                    ClientId = position.ClientId
                };
                await _transferStackDataService.InsertTransferStackItemAsync(transferStackItem);
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e);
            }
        }

        /// <summary>
        /// Same pattern as the other lookups, by local position Id, returning null on no match or
        /// on failure.
        /// </summary>
        public async Task<OrderPartialGroupPosition> GetOrderPartialGroupPositionByLocalId(int localPositionId)
        {
            try
            {
                return await _dbService.AttemptAndRetry(async () =>
                {
                    return await database.Table<OrderPartialGroupPosition>().Where(i => i.Id == localPositionId).FirstOrDefaultAsync();
                });
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e);
                return null;
            }
        }

        /// <summary>
        /// Unlike group inserts, this neither returns the new Id nor updates the recently used
        /// items. A failure is only logged, so the caller cannot tell whether the position was
        /// stored.
        /// </summary>
        public async Task InsertOrderPartialGroupPosition(OrderPartialGroupPositionModel model)
        {
            try
            {
                var entity = model.ConvertToEntity();
                await _dbService.InsertDbEntry(entity);
                var transferStackItem = new TransferStack
                {
                    Type = TransferStackType.InsertOrderPartialGroupPosition,
                    InDate = DateTime.Now,
                    ObjectId = entity.Id,
                    GarrilixStaffId = App.garrilixStaffId,
                    ClientId = entity.ClientId
                };
                await _transferStackDataService.InsertTransferStackItemAsync(transferStackItem);
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e);
            }
        }
        #endregion


        /// <summary>
        /// Uses the same validity rules as GetValidOrderPartialGroups, so groups that are invalid
        /// or outside their date window are not counted.
        /// </summary>
        public async Task<int> CountOrderPartialGroupsToOrderAsync(int garrilixOrderId)
        {
            try
            {
                // GetValidOrderPartialGroups returns null on error and treats 0 as meaning all
                // orders. So a garrilixOrderId of 0 counts every valid group, and an error counts
                // as 0.
                var orderPartialGroups = await GetValidOrderPartialGroups(garrilixOrderId);
                if (orderPartialGroups != null)
                {
                    return orderPartialGroups.Count;
                }
                return 0;
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e);
                return 0;
            }
        }

        /// <summary>
        /// Copies every stored field into a model except the creator and modifier ids. There is no
        /// null check, so a null groupEntity throws. Passing the result to
        /// SaveOrderPartialGroupAsync takes the update path whenever the entity has a nonzero local
        /// Id.
        /// </summary>
        public OrderPartialGroupModel PrepareOrderPartialGroupModel(OrderPartialGroup groupEntity)
        {
            return new OrderPartialGroupModel
            {
                ClientId = groupEntity.ClientId,
                Date = groupEntity.Date,
                Description = groupEntity.Description,
                Id = groupEntity.Id,
                Info = groupEntity.Info,
                Info2 = groupEntity.Info2,
                GarrilixId = groupEntity.GarrilixId,
                Name = groupEntity.Name,
                Number = groupEntity.Number,
                OrderId = groupEntity.OrderId,
                ForeignId = groupEntity.ForeignId,
                Sort = groupEntity.Sort,
                StateId = groupEntity.StateId,
                Valid = groupEntity.Valid,
                ValidFrom = groupEntity.ValidFrom,
                ValidTo = groupEntity.ValidTo,
                Visible = groupEntity.Visible
            };
        }
    }
}
