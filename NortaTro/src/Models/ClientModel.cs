/*
 * Turns a client record from the server into the local Client entity during down-sync. The fields
 * are copied one to one, and the given database service is never used, so the conversion does not
 * depend on any other table being synced first.
 */
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;

namespace NortaTro.Models
{
    /// <summary>
    /// Client (Mandant) as received from the server.
    /// </summary>
    public class ClientModel : IModelForSyncDown
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Info { get; set; }
        public string ForeignId { get; set; }

        /// <summary>
        /// Server Id becomes GarrilixId.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            // Unlike the other synced models, no ClientId is written, because this model has no
            // such property.
            return new Client
            {
                GarrilixId = Id,
                Name = Name,
                Description = Description,
                Info = Info,
                ForeignId = ForeignId
            };
        }
    }
}
