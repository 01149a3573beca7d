/*
 * Maps a staff type received from the server onto the local StaffType entity, copying name,
 * description, info, type, hour factor and flags.
 */
using NortaTro.Models.Interfaces;
using NortaTro.Data.Entities;
using NortaTro.Services.Database;
using System.Threading.Tasks;

namespace NortaTro.Models
{
    public class StaffTypeModel : IModelForSyncDown
    {
        public int Id { get; set; }
        public int GarrilixId { get; set; }
        public int ClientId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Info { get; set; }
        /// <summary>
        /// Type is an optional number copied unchanged; its values are not interpreted here.
        /// </summary>
        public int? Type { get; set; }
        public decimal? FactorHour { get; set; }
        public bool Valid { get; set; }
        public bool Visible { get; set; }

        /// <summary>
        /// Server Id becomes GarrilixId; the incoming GarrilixId property is not copied.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            // No lookup is made and dbService is unused, so the result depends only on this
            // model's fields.
            return new StaffType
            {
                ClientId = ClientId,
                Description = Description,
                Info = Info,
                FactorHour = FactorHour,
                GarrilixId = Id,
                Name = Name,
                Type = Type,
                Valid = Valid,
                Visible = Visible
            };
        }
    }
}
