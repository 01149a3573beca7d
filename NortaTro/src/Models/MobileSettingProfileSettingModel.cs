using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;

namespace NortaTro.Models
{
    public class MobileSettingProfileSettingModel : IModelForSyncDown
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public int? MobileSettingProfileId { get; set; }
        public int? SysSettingId { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// Server Id becomes GarrilixId; profile and setting ids are kept as server ids, as in
        /// the update path.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            return new MobileSettingProfileSetting
            {
                GarrilixId = Id,
                ClientId = ClientId,
                MobileSettingProfileId = MobileSettingProfileId,
                SysSettingId = SysSettingId,
                Value = Value
            };
        }
    }
}
