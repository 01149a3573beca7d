/*
 * Keeps a local queue of transfer items in the database, along with a history of removed items
 * when debug logging is on. Inserts skip wage items whose object already has a queued wage entry.
 * Reads map each stored row to a model. Removal looks a row up by the model's Id, can copy it to
 * history, then deletes it. Every public method logs exceptions and does not rethrow them, so
 * callers get no signal of failure.
 */
using System;
using NortaTro.Data.Entities;
using System.Collections.Generic;
using NortaTro.Models;
using NortaTro.Enums;
using System.Threading.Tasks;
using System.Linq;

namespace NortaTro.Services.Data
{
    public class TransferStackDataService : BaseDataService
    {
        /// <summary>
        /// Read once in the constructor. It decides whether DeleteTransferStackItem writes a
        /// history row before deleting.
        /// </summary>
        public bool SettingEnableLoggingDebug { get; set; }

        public TransferStackDataService(LogService logService, Database.IDbService dbService) : base(logService, dbService)
        {
            bool outputBool = false;

            // If the property is not a string, "as" gives null and TryParse returns false. Text
            // that does not parse also leaves the flag false.
            bool.TryParse(App.Current.Properties["enable_LoggingDebug"] as string, out outputBool);

            SettingEnableLoggingDebug = outputBool;
        }

        public async Task InsertTransferStackItemAsync(TransferStack transferStack)
        {
            try
            {
                // Only wage types are checked for duplicates, so other types are always inserted.
                // InDate is stamped only when the row is actually written.
                if (await IsTransferItemAlreadyExisting(transferStack) == false)
                {
                    transferStack.InDate = DateTime.Now;

                    await _dbService.InsertDbEntry(transferStack);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Returns true only for an UpdateWage or InsertWage item when a stored row with the same
        /// ObjectId has either wage type. For example, a queued InsertWage for ObjectId 7 blocks a
        /// new UpdateWage for 7. An UpdateWage for ObjectId 8 still goes in.
        /// </summary>
        private async Task<bool> IsTransferItemAlreadyExisting(TransferStack transferStack)
        {
            bool result = false;

            if (transferStack.Type == TransferStackType.UpdateWage ||
                transferStack.Type == TransferStackType.InsertWage)
            {
                var getItem = await _dbService.AttemptAndRetry<TransferStack>(() => { return database.Table<TransferStack>().FirstOrDefaultAsync(i => i.ObjectId == transferStack.ObjectId && (i.Type == TransferStackType.UpdateWage || i.Type == TransferStackType.InsertWage)); }, 10);

                if (getItem != null)
                {
                    result = true;
                }
            }
            return result;
        }

        public async Task<List<TransferStackModel>> GetTransferStackData()
        {
            List<TransferStackModel> listTransferStackModel = new List<TransferStackModel>();

            try
            {
                // The query runs inside a lambda given to AttemptAndRetry with an argument of 10.
                // If it fails, the catch returns the list still empty.
                var listTransferStackItems = await _dbService.AttemptAndRetry<List<TransferStack>>(() => { return database.Table<TransferStack>().ToListAsync(); }, 10);

                foreach (var item in listTransferStackItems)
                {
                    TransferStackModel transferStackModel = PrepareTransferStackModel(item);
                    listTransferStackModel.Add(transferStackModel);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }

            return listTransferStackModel;
        }

        /// <summary>
        /// Copies the stored fields one to one, but Created is set to the current time rather than
        /// read from the row. If an exception is thrown, the partly filled model is still returned
        /// after logging.
        /// </summary>
        private TransferStackModel PrepareTransferStackModel(TransferStack item)
        {
            TransferStackModel transferStackModel = new TransferStackModel();

            try
            {
                transferStackModel.Id = item.Id;
                transferStackModel.GarrilixId = item.GarrilixId;
                transferStackModel.ObjectId = item.ObjectId;
                transferStackModel.InDate = item.InDate;
                transferStackModel.OutDate = item.OutDate;
                transferStackModel.ObjectNumber = item.ObjectNumber;
                transferStackModel.ObjectDescription = item.ObjectDescription;
                transferStackModel.TransferResult = item.TransferResult;
                transferStackModel.Type = item.Type;
                transferStackModel.StaffId = item.StaffId;
                transferStackModel.GarrilixStaffId = item.GarrilixStaffId;
                transferStackModel.ClientId = item.ClientId;
                transferStackModel.Created = DateTime.Now;
            }
            catch (Exception ex)
            {
                _logService.WriteLog(ex);
            }

            return transferStackModel;
        }

        public async Task ClearTransferStackTable()
        {
            try
            {
                // Removes every row of the table in one statement, with no history copies.
                _dbService.ExecuteNonQuery("delete from TransferStack");
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        public async Task DeleteTransferStackItem(TransferStackModel item)
        {
            try
            {
                // Matches only on Id, so the other fields of the passed model are ignored. If no
                // row matches, nothing is logged or deleted.
                var transferStackItem = await _dbService.AttemptAndRetry<TransferStack>(() => { return database.Table<TransferStack>().FirstOrDefaultAsync(i => i.Id == item.Id); }, 10);

                if (transferStackItem != null)
                {
                    // Staff local setting items are never copied to history, even when debug
                    // logging is on.
                    if (SettingEnableLoggingDebug && transferStackItem.Type != TransferStackType.InsertStaffLocalSetting && transferStackItem.Type != TransferStackType.UpdateStaffLocalSetting)
                    {
                        var transferStackHistoryItem = new TransferStackHistory
                        {
                            ClientId = transferStackItem.ClientId,
                            InDate = transferStackItem.InDate,
                            DeleteDate = DateTime.Now,
                            Id = transferStackItem.Id,
                            GarrilixId = transferStackItem.GarrilixId,
                            GarrilixStaffId = transferStackItem.GarrilixStaffId,
                            ObjectDescription = transferStackItem.ObjectDescription,
                            ObjectId = transferStackItem.ObjectId,
                            ObjectNumber = transferStackItem.ObjectNumber,
                            StaffId = transferStackItem.StaffId,
                            TransferResult = transferStackItem.TransferResult,
                            Type = transferStackItem.Type
                        };

                        // If this insert throws, control jumps to the catch and the row below is
                        // not deleted.
                        await _dbService.InsertDbEntry(transferStackHistoryItem);
                    }

                    await _dbService.DeleteDbEntry(transferStackItem);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }
    }
}
