/*
 * Holds a mobile setting profile as delivered by the server sync. ConvertToEntityFromSync builds
 * the local MobileSettingProfile, storing the server Id as GarrilixId and copying name, texts and
 * flags as they are.
 */
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;

namespace NortaTro.Models
{
    public class MobileSettingProfileModel : IModelForSyncDown
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Info { get; set; }
        public bool Valid { get; set; }
        public bool Visible { get; set; }

        /// <summary>
        /// Server Id becomes GarrilixId.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            // No referenced row needs a local id, so the entity is built directly from the fields
            // with no database lookup.
            return new MobileSettingProfile
            {
                GarrilixId = Id,
                ClientId = ClientId,
                Name = Name,
                Description = Description,
                Info = Info,
                Valid = Valid,
                Visible = Visible
            };
        }
    }
}
