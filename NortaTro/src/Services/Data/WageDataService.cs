using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Services.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NortaTro.Services.Data
{
    /// <summary>
    /// Bookings (wages) of the local database. Inserts and updates are queued in the transfer
    /// stack (InsertWage / UpdateWage); a soft delete is an update with Valid = false.
    /// </summary>
    public class WageDataService : BaseDataService
    {
        #region Services

        private TransferStackDataService _transferStackDataService { get; }
        private RecentlyUsedItemsDataService _recentlyUsedItemsDataService { get; }

        #endregion

        public WageDataService(LogService logService,
            IDbService dbService,
            TransferStackDataService transferStackDataService,
            RecentlyUsedItemsDataService recentlyUsedItemsDataService) : base(logService, dbService)
        {
            _transferStackDataService = transferStackDataService;
            _recentlyUsedItemsDataService = recentlyUsedItemsDataService;
        }

        #region Get

        /// <summary>
        /// All valid bookings of all staff members; deleted (invalid) ones are left out. Never
        /// null: a failed query is logged and gives an empty list.
        /// </summary>
        public async Task<List<Wage>> GetAllWagesAsync()
        {
            try
            {
                return await _dbService.AttemptAndRetry(() =>
                    database.Table<Wage>().Where(i => i.Valid).ToListAsync(), 10);
            }
            catch (Exception exc)
            {
                await _logService.WriteLogAsync(exc);
            }
            return new List<Wage>();
        }

        /// <summary>
        /// The booking with this local Id, valid or not; null when missing or on error.
        /// </summary>
        public async Task<Wage> GetWageById(int localId)
        {
            try
            {
                return await _dbService.AttemptAndRetry(() =>
                    database.Table<Wage>().Where(i => i.Id == localId).FirstOrDefaultAsync(), 10);
            }
            catch (Exception exc)
            {
                await _logService.WriteLogAsync(exc);
                return null;
            }
        }

        /// <summary>
        /// Valid bookings on the calendar day of date for the given staff members (server ids).
        /// Never null.
        /// </summary>
        public async Task<List<Wage>> GetWagesByDateAsync(DateTime date, List<int> garrilixStaffIds)
        {
            try
            {
                if (garrilixStaffIds == null || garrilixStaffIds.Count == 0)
                    return new List<Wage>();

                // The day is taken as a range, so a stored date with a time part still counts for
                // its day.
                DateTime dayStart = date.Date;
                DateTime nextDay = dayStart.AddDays(1);

                return await _dbService.AttemptAndRetry(() =>
                    database.Table<Wage>().Where(i => i.Valid
                        && garrilixStaffIds.Contains(i.GarrilixStaffId)
                        && i.Date >= dayStart && i.Date < nextDay).ToListAsync(), 10);
            }
            catch (Exception exc)
            {
                await _logService.WriteLogAsync(exc);
            }
            return new List<Wage>();
        }

        #endregion

        #region Insert / Update

        /// <summary>
        /// Stores a new booking, queues it for upload and puts it on the recently used list.
        /// Returns the new local Id, or 0 when nothing was stored.
        /// </summary>
        public async Task<int> InsertWageAsync(Wage wage)
        {
            try
            {
                if (wage == null)
                    return 0;

                wage.CreatedLocal = wage.CreatedLocal ?? DateTime.Now;
                if (wage.CreateUserId == 0)
                    wage.CreateUserId = _garrilixStaffId;
                if (wage.ClientId == 0)
                    wage.ClientId = _clientId;

                // The queue entry and the recently used entry refer to wage.Id, which the insert
                // fills in.
                await _dbService.InsertDbEntry(wage);

                var transIn = new TransferStack
                {
                    Type = TransferStackType.InsertWage,
                    InDate = DateTime.Now,
                    ObjectId = wage.Id,
                    ObjectNumber = wage.OrderNumber,
                    GarrilixStaffId = App.garrilixStaffId,
                    StaffId = wage.StaffId ?? 0,
                    ClientId = wage.ClientId,
                };
                await _transferStackDataService.InsertTransferStackItemAsync(transIn);

                await _recentlyUsedItemsDataService.UpdateRecentlyUsedItems(RecentlyUsedItemType.Wage, wage.Id);

                return wage.Id;
            }
            catch (Exception exc)
            {
                await _logService.WriteLogAsync(exc);
                return 0;
            }
        }

        /// <summary>
        /// Saves the changed booking and queues it for upload; while an insert or update of the
        /// same booking is still queued, the transfer stack keeps that one entry, which sends the
        /// current row anyway.
        /// </summary>
        public async Task<bool> UpdateWageAsync(Wage wage)
        {
            try
            {
                if (wage == null)
                    return false;

                wage.ModTimeLocal = DateTime.Now;
                wage.ModUserId = _garrilixStaffId;
                await _dbService.UpdateDbEntry(wage);

                var transUp = new TransferStack
                {
                    Type = TransferStackType.UpdateWage,
                    InDate = DateTime.Now,
                    ObjectId = wage.Id,
                    ObjectNumber = wage.OrderNumber,
                    GarrilixStaffId = App.garrilixStaffId,
                    StaffId = wage.StaffId ?? 0,
                    ClientId = wage.ClientId,
                };
                await _transferStackDataService.InsertTransferStackItemAsync(transUp);

                // A deleted booking is not put on the recently used list again.
                if (wage.Valid)
                    await _recentlyUsedItemsDataService.UpdateRecentlyUsedItems(RecentlyUsedItemType.Wage, wage.Id);

                return true;
            }
            catch (Exception exc)
            {
                await _logService.WriteLogAsync(exc);
                return false;
            }
        }

        #endregion
    }
}
