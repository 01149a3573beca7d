/*
 * Reads wage types from the local database and works out which wage type id to use by default.
 * GetWageTypeIdDefault tries, in order, the staff member's own default, then the WageTypeDefault
 * mobile setting, then GetFirstWageTypeGarrilixId. That method in turn tries the first entry of
 * the WageTypeVisible setting before the first valid and visible row in the table. Database reads
 * go through AttemptAndRetry with an argument of 10. Every method logs exceptions and returns null
 * or 0 instead of throwing.
 */
using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Services.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NortaTro.Services.Data
{
    public class WageTypeDataService : BaseDataService
    {
 
        MobileProfileDataService _mobileProfileDataService { get; }
        StaffDataService _staffDataService { get; }

        public WageTypeDataService(LogService logService, IDbService dbService
                                , MobileProfileDataService mobileProfileDataService
                                , StaffDataService staffDataService)
                                : base(logService, dbService)
        {
            _mobileProfileDataService = mobileProfileDataService;
            _staffDataService = staffDataService;
        }

        /// <summary>
        /// Returns all wage types sorted by Sort. It returns null both when the retry helper yields
        /// null and on an exception, so callers must handle null separately from an empty list.
        /// </summary>
        public async Task<List<WageType>> GetWageTypesAsync()
        {
            try
            {
                var list = await _dbService.AttemptAndRetry(() => database.Table<WageType>().ToListAsync(), 10);
                if (list != null)
                   return list.OrderBy(s => s.Sort).ToList();
                else
                    return null;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                return null;
            }
        }

        /// <summary>
        /// A result of 0 means no wage type was found from either the setting or the table.
        /// </summary>
        public async Task<int> GetFirstWageTypeGarrilixId()
        {
            try
            {
                int firstWageTypeGarrilixId = 0;

                var ItemSetting = await _mobileProfileDataService.GetMobileSettingProfileSettingValue(SysMobileSettingEnum.WageTypeVisible);
                if (!String.IsNullOrEmpty(ItemSetting))
                    Int32.TryParse(ItemSetting.Split(',')[0], out firstWageTypeGarrilixId);

                if (firstWageTypeGarrilixId == 0)
                {
                    // Takes the first valid and visible row the query returns; it is not ordered
                    // by Sort, unlike GetWageTypesAsync.
                    var firstWageType = await _dbService.AttemptAndRetry(() => database.Table<WageType>().Where(i => i.Valid && i.Visible).FirstOrDefaultAsync(), 10);
                    if (firstWageType != null)
                        firstWageTypeGarrilixId = firstWageType.GarrilixId;
                }

                return firstWageTypeGarrilixId;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                return 0;
            }
        }

        /// <summary>
        /// Returns null both when no row has this GarrilixId and when the read fails.
        /// </summary>
        public async Task<WageType> GetWageTypeByGarrilixIdAsync(int garrilixId)
        {
            try
            {
                var wageType = await _dbService.AttemptAndRetry(() => database.Table<WageType>().Where(i => i.GarrilixId == garrilixId).FirstOrDefaultAsync(), 10);
                return wageType;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                return null;
            }
        }

        public async Task<int> GetWageTypeIdDefault(int garrilixStaffId)
        {
            try
            {
                // If the staff record is missing, or has no default, the lookup falls through to
                // the mobile setting.
                var staff = await _staffDataService.GetStaffByGarrilixIdAsync(garrilixStaffId);
                int tmpId;
                if(staff != null)
                {
                    if (staff.WageTypeDefault != null)
                        return staff.WageTypeDefault;
                }

                var appSettingValue = await _mobileProfileDataService.GetMobileSettingProfileSettingValue(SysMobileSettingEnum.WageTypeDefault);
                // A setting of "5" returns 5. A null, empty, or non-numeric value fails TryParse
                // and moves on to the first visible wage type.
                if(Int32.TryParse(appSettingValue, out tmpId))
                   return tmpId;

                return await GetFirstWageTypeGarrilixId();
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                // Any exception in the chain gives 0, the same value that signals no wage type was
                // found.
                return 0;
            }
        }
    }
}
