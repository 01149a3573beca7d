/*
 * Converts a synced link between a document and a document attribute into a local entity. The
 * incoming ids are server ids, stored as Garrilix ids. Local ids are then looked up, and each
 * stays 0 when that record is not stored locally.
 */
using System.Threading.Tasks;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;

namespace NortaTro.Models
{
    public class DocuAttributeAssignModel : TransferModelBase , IModelForSyncDown
    {
        public int DocuId { get; set; }
        public int GarrilixDocuId { get; set; }
        public int DocuAttributeId { get; set; }
        public int GarrilixDocuAttributeId { get; set; }
        public bool IsDeleteRecord { get; set; }
        public int GarrilixStaffId { get; set; }

        /// <summary>
        /// Both lookups are awaited before either result is used. IsDeleteRecord, GarrilixStaffId
        /// and the model's Id are not copied to the entity.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            var newAssign = new Data.Entities.DocuAttributeAssign()
            {
                GarrilixDocuId = this.DocuId,
                GarrilixDocuAttributeId = this.DocuAttributeId,
                ClientId = this.ClientId
            };

            var localDocu = await dbService.GetItemByGarrilixIdAsync<Data.Entities.Docu>(newAssign.GarrilixDocuId);
            var localAttribute = await dbService.GetItemByGarrilixIdAsync<Data.Entities.DocuAttribute>(newAssign.GarrilixDocuAttributeId);

            if (localAttribute != null)
            {
                newAssign.DocuAttributeId = localAttribute.Id;
            }
            
            if(localDocu != null)
            {
                newAssign.DocuId = localDocu.Id;
            }

            return newAssign;
        }
    }
}
