using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;

namespace NortaTro.Models
{
    public class ComTypeModel : IModelForSyncDown
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Server id of the SysComType (1/2 phone, 3 mail, 5 web).
        /// </summary>
        public int SysComTypeId { get; set; }
        public int? Sort { get; set; }
        public bool Visible { get; set; }

        /// <summary>
        /// Server Id becomes GarrilixId; SysComTypeId stays a server id, as in the update path.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            return new ComType
            {
                GarrilixId = Id,
                ClientId = ClientId,
                Name = Name,
                SysComTypeId = SysComTypeId,
                Sort = Sort,
                Visible = Visible
            };
        }
    }
}
