/*
 * Looks up one StaffType row by its GarrilixId through the database service's AttemptAndRetry
 * wrapper, logging any exception and returning null instead of throwing.
 */
using NortaTro.Data.Entities;
using NortaTro.Services.Database;
using System;
using System.Threading.Tasks;

namespace NortaTro.Services.Data
{
    public class StaffTypeDataService : BaseDataService
    {
        public StaffTypeDataService(LogService logService, IDbService dbService) : base(logService, dbService)
        {

        }
        public async Task<StaffType> GetStaffTypeByGarrilixIdAsync(int garrilixId)
        {
            try
            {
                return await _dbService.AttemptAndRetry(() =>
                {
                    // Null is returned when no row matches, so callers cannot tell "not found"
                    // from a logged failure.
                    return database.Table<StaffType>().Where(i => i.GarrilixId == garrilixId).FirstOrDefaultAsync();
                });
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                return null;
            }
        }
    }
}
