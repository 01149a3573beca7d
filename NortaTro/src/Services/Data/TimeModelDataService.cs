/*
 * Looks up a TimeModel by its Garrilix id through the shared AttemptAndRetry query helper and logs
 * any exception.
 */
using System;
using System.Threading.Tasks;

using NortaTro.Data.Entities;
using NortaTro.Services.Database;

namespace NortaTro.Services.Data
{
    public class TimeModelDataService : BaseDataService
    {
        #region Constructor

        public TimeModelDataService(LogService logService, IDbService dbService) : base(logService, dbService) { }

        #endregion

        #region Method

        public async Task<TimeModel> GetTimeModelByGarrilixIdAsync(int garrilixId)
        {
            // If the query throws, the caller gets this empty TimeModel rather than null. If no
            // row matches, the null from FirstOrDefaultAsync replaces it.
            var timeModel = new TimeModel();

            try
            {
                timeModel = await _dbService.AttemptAndRetry(() =>
                    database.Table<TimeModel>()
                        .Where(i => i.GarrilixId == garrilixId)
                        .FirstOrDefaultAsync()
                , 10);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }

            return timeModel;
        }
        #endregion
    }
}
