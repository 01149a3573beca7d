/*
 * Reads the mobile setting profile assigned to a staff member from local tables.
 * GetMobileSettingProfile looks up a profile by server id. GetMobileSettingProfileSettingValue
 * resolves one system setting by its enum name and finds the staff row for _garrilixStaffId. It
 * then returns that staff member's profile value, turning "1" and "0" into "true" and "false" for
 * settings of Type 8.
 */
using SQLite;
using System;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Services.Database;
using NortaTro.Enums;

namespace NortaTro.Services.Data
{
    public class MobileProfileDataService : BaseDataService
    {
        private StaffDataService _staffDataService { get; }

        public MobileProfileDataService(LogService logService, IDbService dbService, StaffDataService staffDataService)
        : base(logService, dbService) {
            _staffDataService = staffDataService;
        }

        public async Task<MobileSettingProfile> GetMobileSettingProfile(int profileGarrilixId)
        {
            try
            {
                // Returns null when no profile matches or the query fails; failures are logged.
                return await _dbService.AttemptAndRetry(() => database.Table<MobileSettingProfile>().Where(i => i.GarrilixId == profileGarrilixId).FirstOrDefaultAsync());

            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns an empty string when the system setting, the staff row or the profile entry is
        /// missing. Aliases are matched case-insensitively against the enum member name. Unlike
        /// GetMobileSettingProfile, there is no try here, so database errors reach the caller.
        /// </summary>
        public async Task<string> GetMobileSettingProfileSettingValue(SysMobileSettingEnum sysMobileSetting)
        {
            string result = "";

            string alias = System.Enum.GetName(typeof(SysMobileSettingEnum), sysMobileSetting);
            var sysSetting = await _dbService.AttemptAndRetry(() => database.Table<SysMobileSetting>().Where(i => i.Alias.ToLower() == alias.ToLower()).FirstOrDefaultAsync());

            if(sysSetting != null)
            {
                var staff = await _staffDataService.GetStaffByGarrilixIdAsync(_garrilixStaffId);
                var isBool = sysSetting.Type == 8;

                if (staff != null)
                {
                    var setting = await _dbService.AttemptAndRetry(() => database.Table<MobileSettingProfileSetting>().Where(i => i.SysSettingId == sysSetting.GarrilixId && i.MobileSettingProfileId == staff.GarrilixMobileSettingProfileId).FirstOrDefaultAsync());
                    
                    if (setting != null)
                    {
                        result = setting.Value;
                    }

                    // Example: a Type 8 setting stored as "1" returns "true", while "2" or any
                    // non-boolean type is returned unchanged.
                    if(isBool && result == "1")
                    {
                        result = "true";
                    }
                    else if(isBool && result == "0")
                    {
                        result = "false";
                    }
                }
            }
            
            return result;
        }
    }
}
