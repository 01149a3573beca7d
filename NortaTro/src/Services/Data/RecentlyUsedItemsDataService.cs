/*
 * Keeps a short, bounded list of recently used items in the local database.
 * UpdateRecentlyUsedItems either refreshes the timestamp of an existing entry or looks up the
 * source record to find its client and order ids. A new entry is added only when both ids are
 * found. It then trims the table so that only the twenty newest entries remain.
 * GetAllRecentlyUsedItems is the shared read path for both the update and callers, with optional
 * filtering by item type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Models;
using NortaTro.Services.Database;

namespace NortaTro.Services.Data
{
    /// <summary>
    /// Data service for the recently used items table; it reaches the database through `_dbService`
    /// and `database`, and reports failures through `_logService`.
    /// </summary>
    public class RecentlyUsedItemsDataService : BaseDataService
    {
        public RecentlyUsedItemsDataService(LogService logService, IDbService dbService): base(logService, dbService ) {}

        /// <summary>
        /// Updates and set the most Recently used order
        /// </summary>
        public async Task UpdateRecentlyUsedItems(RecentlyUsedItemType type, int localId)
        {
            try
            {
                // Reads every recently used entry, of every type. If this returns null after a
                // failed read, the sort on the next line throws, and the catch below logs the
                // error.
                List<NortaTro.Data.Entities.RecentlyUsedItems> allRecentlyUsedItems = await GetAllRecentlyUsedItems();

                List<NortaTro.Data.Entities.RecentlyUsedItems> allRecentlyUsedItemsSorted = allRecentlyUsedItems.OrderByDescending(i => i.LastUsed)
                    .ToList();

                // An entry matches only when both the local id and the item type agree, because
                // the same local id can appear under different types.
                NortaTro.Data.Entities.RecentlyUsedItems item = allRecentlyUsedItems.Where(i => i.ItemLocalId == localId && i.ItemType == type).FirstOrDefault();

                // An existing entry only gets a new LastUsed value. Its client id is not looked up
                // again.
                if (item != null)
                {
                    item.LastUsed = DateTime.Now;
                    await _dbService.UpdateDbEntry(item);
                }
                else
                {
                    // Both ids stay 0 unless a valid source record is found. That makes the check
                    // after the switch fail, so no entry is inserted for missing, invalid or
                    // unhandled types.
                    int orderGarrilixId = 0;
                    int clientId = 0;

                    switch (type)
                    {
                        case RecentlyUsedItemType.Wage:
                            var wage = await _dbService.AttemptAndRetry(() =>
                            {
                                return database.Table<NortaTro.Data.Entities.Wage>().Where(i => i.Id== localId).FirstOrDefaultAsync();
                            });
                            if (wage != null && wage.Valid)
                            {
                                // A null GarrilixOrderId becomes 0, which blocks insertion below
                                // in the same way a missing record does.
                                orderGarrilixId = wage.GarrilixOrderId != null ? Convert.ToInt32(wage.GarrilixOrderId) : 0;
                                clientId = wage.ClientId;
                            }
                            break;
                        case RecentlyUsedItemType.DeliveryNote:
                            var deliveryNote = await _dbService.AttemptAndRetry(() =>
                            {
                                return database.Table<NortaTro.Data.Entities.DeliveryNote>().Where(i => i.Id == localId).FirstOrDefaultAsync();
                            });
                            if (deliveryNote != null && deliveryNote.Valid)
                            {
                                orderGarrilixId = deliveryNote.GarrilixOrderId;
                                clientId = deliveryNote.ClientId;
                            }
                            break;
                        case RecentlyUsedItemType.ProofOfPerformance:
                            var proofOfPerformance = await _dbService.AttemptAndRetry(() =>
                            {
                                return database.Table<NortaTro.Data.Entities.ProofOfPerformance>().Where(i => i.Id == localId).FirstOrDefaultAsync();
                            });
                            if (proofOfPerformance != null && proofOfPerformance.Valid)
                            {
                                orderGarrilixId = proofOfPerformance.GarrilixOrderId;
                                clientId = proofOfPerformance.ClientId;
                            }
                            break;
                        case RecentlyUsedItemType.Documentation:
                            var documentation = await _dbService.AttemptAndRetry(() =>
                            {
                                return database.Table<NortaTro.Data.Entities.Docu>().Where(i => i.Id == localId).FirstOrDefaultAsync();
                            });
                            // Documentation also has to be not deleted, which is a check the other
                            // types do not make.
                            if (documentation != null && documentation.Valid && documentation.Deleted == false)
                            {
                                orderGarrilixId = documentation.GarrilixOrderId;
                                clientId = documentation.ClientId;
                            }
                            break;
                        case RecentlyUsedItemType.Appointment:
                            var appoint = await _dbService.AttemptAndRetry(() =>
                            {
                                return database.Table<NortaTro.Data.Entities.Appointment>().Where(i => i.Id == localId).FirstOrDefaultAsync();
                            });
                            if (appoint != null && appoint.Valid)
                            {
                                orderGarrilixId = appoint.GarrilixOrderId != null ? Convert.ToInt32(appoint.GarrilixOrderId) : 0;
                                clientId = appoint.ClientId;
                            }
                            break;
                        case RecentlyUsedItemType.DocuFile:
                            var docuFile = await _dbService.AttemptAndRetry(() =>
                            {
                                return database.Table<NortaTro.Data.Entities.DocuFile>().Where(i => i.Id == localId).FirstOrDefaultAsync();
                            });
                            // For a file, only the file's Valid flag is checked. The client and
                            // order ids come from its parent Docu, found through DocuId, which
                            // only has to exist.
                            if (docuFile != null && docuFile.Valid)
                            {
                                var docu = await _dbService.AttemptAndRetry(() =>
                                {
                                    return database.Table<NortaTro.Data.Entities.Docu>().Where(i => i.Id == docuFile.DocuId).FirstOrDefaultAsync();
                                });
                                if (docu != null)
                                {
                                    orderGarrilixId = docu.GarrilixOrderId;
                                    clientId= docu.ClientId;
                                }
                            }
                            break;
                        case RecentlyUsedItemType.OrderPartialGroup:
                            var orderPartialGroup = await _dbService.GetItemByLocalIdAsync<NortaTro.Data.Entities.OrderPartialGroup>(localId);
                            if (orderPartialGroup != null && orderPartialGroup.Valid)
                            {
                                // The group counts only inside its validity window, and a null
                                // bound leaves that side open. For example, with ValidFrom null
                                // and ValidTo yesterday, the second test fails and nothing is
                                // inserted.
                                if (orderPartialGroup.ValidFrom == null || orderPartialGroup.ValidFrom <= DateTime.Today)
                                {
                                    if (orderPartialGroup.ValidTo == null || orderPartialGroup.ValidTo >= DateTime.Today)
                                    {
                                        orderGarrilixId = orderPartialGroup.OrderGarrilixId;
                                        clientId = orderPartialGroup.ClientId;
                                    }
                                }
                            }
                            break;
                    }

                    // The order id is only used as a requirement here and is not stored on the new
                    // entry.
                    if (clientId != 0 && orderGarrilixId != 0)
                    {
                        RecentlyUsedItems newItem = new RecentlyUsedItems()
                        {
                            LastUsed = DateTime.Now,
                            ClientId = clientId,
                            ItemType = type,
                            ItemLocalId = localId
                        };

                        await _dbService.InsertDbEntry(newItem);
                    }
                }

                // The table is read again after the insert or update, so that the trim below sees
                // the current timestamps.
                allRecentlyUsedItems = await GetAllRecentlyUsedItems();

                allRecentlyUsedItemsSorted = allRecentlyUsedItems.OrderByDescending(i => i.LastUsed)
                    .ToList();

                // Entries are sorted newest first, so indexes from 20 upward are everything beyond
                // the twenty most recent. For example, 23 entries lead to deleting indexes 20, 21
                // and 22, which are the three oldest.
                for (int i = 20; i < allRecentlyUsedItemsSorted.Count; i++)
                {
                    var orderItem = allRecentlyUsedItemsSorted.ElementAt(i);
                    // The row is looked up again by Id before deleting, and the delete is skipped
                    // if the row is no longer found.
                    var orderInDb = await database.Table<RecentlyUsedItems>().Where(r => r.Id == orderItem.Id).FirstOrDefaultAsync();
                    if (orderInDb != null)
                    {
                        await _dbService.DeleteDbEntry(orderInDb);
                    }
                }
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e);
            }
        }
        
        /// <summary>
        /// Returns all entries when typeFilterEnum is 0, otherwise only the entries whose ItemType,
        /// cast to int, equals the filter. Returns null if the read throws.
        /// </summary>
        public async Task<List<NortaTro.Data.Entities.RecentlyUsedItems>> GetAllRecentlyUsedItems(int typeFilterEnum = 0)
        {
            try
            {
                if (typeFilterEnum == 0)
                {
                    return await _dbService.AttemptAndRetry(() =>
                    {
                        return database.Table<NortaTro.Data.Entities.RecentlyUsedItems>().ToListAsync();
                    });
                }

                return await _dbService.AttemptAndRetry(() =>
                {
                    // The filter compares the enum's integer value, so callers pass a
                    // RecentlyUsedItemType cast to int, for example
                    // (int)RecentlyUsedItemType.Wage.
                    return database.Table<NortaTro.Data.Entities.RecentlyUsedItems>().Where(i => (int)i.ItemType == typeFilterEnum).ToListAsync();
                });
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e);
                // Callers must handle null as the failure result, which is different from an empty
                // list meaning no entries.
                return null;
            }
        }
    }
}
