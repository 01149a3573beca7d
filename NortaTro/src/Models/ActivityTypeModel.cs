/*
 * Carries one activity type as received in a sync and converts it into the local ActivityType
 * entity through IModelForSyncDown.
 */
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;

namespace NortaTro.Models
{
    public class ActivityTypeModel : IModelForSyncDown
    {
        /// <summary>
        /// Id is the server id and goes into GarrilixId; the entity's own Id is left at its
        /// default.
        /// </summary>
        public int Id { get; set; }
        public int ClientId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Path { get; set; }
        public int Type { get; set; }
        public int? Sort { get; set; }
        public string ForeignId { get; set; }
        public bool Valid { get; set; }
        public bool Visible { get; set; }
        public bool Deleted { get; set; }

        /// <summary>
        /// Server Id becomes GarrilixId.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            // Nothing is awaited, so the returned task is already complete. The entity is returned
            // as object, as the interface requires.
            return new ActivityType
            {
                GarrilixId = Id,
                ClientId = ClientId,
                Name = Name,
                Description = Description,
                Path = Path,
                Type = Type,
                Sort = Sort,
                ForeignId = ForeignId,
                Valid = Valid,
                Visible = Visible,
                Deleted = Deleted
            };
        }
    }
}
