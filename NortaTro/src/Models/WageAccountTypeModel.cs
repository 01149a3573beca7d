/*
 * Maps a wage account type received from the server onto the local WageAccountType entity. Besides
 * its name, account number and the two factors FactorToAccount and FactorToHours, a type can carry
 * forwarding settings naming another wage account or account type and a factor. All of these are
 * copied as received, with no lookups and no use of dbService.
 */
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;
using System.Threading.Tasks;

namespace NortaTro.Models
{
    public class WageAccountTypeModel : IModelForSyncDown
    {
        public int Id { get; set; }
        public int GarrilixId { get; set; }
        public int ClientId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int? AccountNumber { get; set; }
        /// <summary>
        /// Both factors are non-nullable decimals, so an unset value is 0 rather than null.
        /// </summary>
        public decimal FactorToAccount { get; set; }
        public decimal FactorToHours { get; set; }
        /// <summary>
        /// The forwarding ids are passed through unresolved, so they keep whatever ids the server
        /// sent.
        /// </summary>
        public int? ForwardingWageAccountId { get; set; }
        public int? ForwardingWageAccountTypeId { get; set; }
        public decimal? ForwardingWageAccountFactor { get; set; }
        /// <summary>
        /// ForwardingUseFieldAsFactor is an int, not a flag, and is copied unchanged.
        /// </summary>
        public int ForwardingUseFieldAsFactor { get; set; }
        public string Special { get; set; }
        public bool Visible { get; set; }
        public bool Valid { get; set; }

        /// <summary>
        /// Copies every field, using the server Id as GarrilixId.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            return new WageAccountType
            {
                GarrilixId = Id,
                ClientId = ClientId,
                Name = Name,
                Description = Description,
                AccountNumber = AccountNumber,
                FactorToAccount = FactorToAccount,
                FactorToHours = FactorToHours,
                ForwardingUseFieldAsFactor = ForwardingUseFieldAsFactor,
                ForwardingWageAccountFactor = ForwardingWageAccountFactor,
                ForwardingWageAccountId = ForwardingWageAccountId,
                ForwardingWageAccountTypeId = ForwardingWageAccountTypeId,
                Special = Special,
                Valid = Valid,
                Visible = Visible
            };
        }
    }
}
