/*
 * Reads a staff member's StaffWageAccount rows by Garrilix staff id, with or without a validity
 * filter. Each method logs exceptions and returns null on failure, or an empty list when nothing
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using NortaTro.Data.Entities;
using NortaTro.Services.Database;

namespace NortaTro.Services.Data
{
    public class WageAccountDataService : BaseDataService
    {
        #region Constructor

        public WageAccountDataService(LogService logService, IDbService dbService) : base(logService, dbService) { }

        #endregion

        #region Method

        /// <summary>
        /// Returns only rows marked Valid.
        /// </summary>
        public async Task<List<StaffWageAccount>> GetStaffWageAccount(int garrilixStaffId)
        {
            try
            {
                return await _dbService.AttemptAndRetry(() =>
                    database.Table<StaffWageAccount>()
                        .Where(i => i.Valid && i.GarrilixStaffId == garrilixStaffId)
                        .ToListAsync()
                , 10);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns every row for this staff member, including rows with Valid false, unlike
        /// GetStaffWageAccount.
        /// </summary>
        public async Task<List<StaffWageAccount>> GetLocalDBStaffWageAccountsAsync(int garrilixStaffId)
        {
            try
            {
                return await _dbService.AttemptAndRetry(() =>
                    database.Table<StaffWageAccount>()
                        .Where(i => i.GarrilixStaffId == garrilixStaffId)
                        .ToListAsync()
                , 10);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                return null;
            }
        }

        #endregion

    }
}
