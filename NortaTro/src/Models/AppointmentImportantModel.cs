using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;

namespace NortaTro.Models
{
    /// <summary>
    /// Importance level of appointments as received from the server; Color and Icon are copied
    /// as given.
    /// </summary>
    public class AppointmentImportantModel : IModelForSyncDown
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ForeignId { get; set; }
        public bool Valid { get; set; }
        public bool Visible { get; set; }
        public bool Deleted { get; set; }
        public string Color { get; set; }
        public string Icon { get; set; }

        /// <summary>
        /// Server Id becomes GarrilixId; nothing has to be resolved locally.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            return new AppointmentImportant
            {
                GarrilixId = Id,
                ClientId = ClientId,
                Name = Name,
                Description = Description,
                ForeignId = ForeignId,
                Valid = Valid,
                Visible = Visible,
                Deleted = Deleted,
                Color = Color,
                Icon = Icon
            };
        }
    }
}
