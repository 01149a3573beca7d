/*
 * Maps a server record holding a name and a symbol onto the local SysComType entity.
 */
using System.Threading.Tasks;
using NortaTro.Models.Interfaces;
using NortaTro.Data.Entities;
using NortaTro.Services.Database;

namespace NortaTro.Models
{
    public class SysComTypeModel : IModelForSyncDown
    {
        public int Id { get; set; }
        public int GarrilixId { get; set; }

        public string Name { get; set; }
        public string Symbol { get; set; }

        /// <summary>
        /// Server Id becomes GarrilixId; the GarrilixId property itself is ignored.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            // Only three values are copied; there is no ClientId on this model and dbService is
            // not used.
            return new SysComType
            {
                GarrilixId = Id,
                Name = Name,
                Symbol = Symbol
            };
        }
    }
}
