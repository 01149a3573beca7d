/*
 * Loads every wage group row through the database service's retry wrapper and returns them sorted
 * by their Sort value, turning any failure into a logged null result instead of a thrown
 * exception.
 */
using NortaTro.Data;
using NortaTro.Data.Entities;
using NortaTro.Services.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NortaTro.Services.Data
{
    public class WageGroupDataService : BaseDataService
    {
        public WageGroupDataService(LogService logService, IDbService dbService) : base(logService, dbService) { }

        /// <summary>
        /// Gets the wage groups.
        /// </summary>
        /// <returns>The wage groups.</returns>
        public async Task<List<WageGroup>> GetWageGroups()
        {
            try
            {
                var wageGroups = await _dbService.AttemptAndRetry(() => { return database.Table<WageGroup>().ToListAsync(); }, 10);
                // A null result from the retry wrapper is passed on as null, not as an empty list.
                if (wageGroups != null)
                    return wageGroups.OrderBy(s => s.Sort).ToList();
                else
                    return null;
            }
            catch (Exception ex)
            {
                // Callers must check for null, which covers both errors and a missing query
                // result.
                await _logService.WriteLogAsync(ex);
                return null;
            }
        }
    }
}
