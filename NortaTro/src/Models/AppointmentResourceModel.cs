/*
 * Turns one appointment resource sent by the server into the local AppointmentResource entity
 * during the downward sync. Deserialization fills the properties, and ConvertToEntityFromSync then
 * copies each one across unchanged.
 */
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;

namespace NortaTro.Models
{
    /// <summary>
    /// Appointment resource as received from the server.
    /// </summary>
    public class AppointmentResourceModel : IModelForSyncDown
    {
        /// <summary>
        /// Server id. It is stored in the entity's GarrilixId, and the entity's own Id is not set
        /// here.
        /// </summary>
        public int Id { get; set; }
        public int ClientId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ForeignId { get; set; }
        public bool Valid { get; set; }
        public string Color { get; set; }
        public string Icon { get; set; }
        /// <summary>
        /// Nullable, so a resource without a sort value reaches the entity as null rather than 0.
        /// </summary>
        public int? Sort { get; set; }

        /// <summary>
        /// Server Id becomes GarrilixId; nothing has to be resolved locally.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            return new AppointmentResource
            {
                GarrilixId = Id,
                ClientId = ClientId,
                Name = Name,
                Description = Description,
                ForeignId = ForeignId,
                Valid = Valid,
                Color = Color,
                Icon = Icon,
                Sort = Sort
            };
        }
    }
}
