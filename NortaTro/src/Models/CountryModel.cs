/*
 * Converts a country received during down-sync into the local Country entity, field by field. The
 * database service is not consulted, so no other synced rows are needed for the conversion, and
 * every value, including the server id, is passed through unchanged.
 */
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;

namespace NortaTro.Models
{
    public class CountryModel : IModelForSyncDown
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public string Code { get; set; }
        public string IsoCode { get; set; }
        /// <summary>
        /// Nullable on purpose: an unknown EU membership is passed on as null rather than being
        /// turned into false.
        /// </summary>
        public bool? Eu { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Server Id becomes GarrilixId.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            return new Country
            {
                GarrilixId = Id,
                ClientId = ClientId,
                Code = Code,
                IsoCode = IsoCode,
                Eu = Eu,
                Name = Name,
                Description = Description
            };
        }
    }
}
