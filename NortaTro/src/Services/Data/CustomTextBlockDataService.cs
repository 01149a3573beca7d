using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Services.Database;

namespace NortaTro.Services.Data
{
    /// <summary>
    /// The staff member's own text blocks (CustomTextBlock) for booking texts, read and added on
    /// the booking screen (WagesViewModel); the text blocks are saved and restored with the staff
    /// local settings (StaffLocalSettingDataService).
    /// </summary>
    public class CustomTextBlockDataService : BaseDataService
    {
        public CustomTextBlockDataService(LogService logService, IDbService dbService) : base(logService, dbService)
        {
        }

        /// <summary>
        /// The valid text blocks by name; never null.
        /// </summary>
        public async Task<List<CustomTextBlock>> GetCustomTextBlocksAsync()
        {
            try
            {
                return await _dbService.AttemptAndRetry(() => database.Table<CustomTextBlock>().Where(i => i.Valid && !i.Deleted).OrderBy(i => i.Name).ToListAsync(), 10);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                return new List<CustomTextBlock>();
            }
        }

        /// <summary>
        /// Stores a new text block; returns its local id, or 0 when nothing was stored.
        /// </summary>
        public async Task<int> InsertCustomTextBlockAsync(CustomTextBlock textBlock)
        {
            try
            {
                return (await _dbService.InsertDbEntry(textBlock)).Id;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                return 0;
            }
        }
    }
}
