using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;

namespace NortaTro.Models
{
    /// <summary>
    /// Synced link between a proof of performance and a document. Both ids are server ids.
    /// </summary>
    public class ProofOfPerformanceDocuAssignModel : IModelForSyncDown
    {
        public int ClientId { get; set; }
        public int ProofOfPerformanceId { get; set; }
        public int DocuId { get; set; }

        /// <summary>
        /// The local ids are resolved only when the document and the proof of performance are
        /// already stored; otherwise they stay 0 and SyncUpdateProofOfPerformanceDocuAssign fills
        /// them later.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            var entityItem = new ProofOfPerformanceDocuAssign
            {
                ClientId = ClientId,
                PopGarrilixId = ProofOfPerformanceId,
                DocuGarrilixId = DocuId
            };

            Docu localDocu = await dbService.GetItemByGarrilixIdAsync<Docu>(DocuId);
            if (localDocu != null)
            {
                entityItem.DocuLocalId = localDocu.Id;
            }

            ProofOfPerformance localPop = await dbService.GetItemByGarrilixIdAsync<ProofOfPerformance>(ProofOfPerformanceId);
            if (localPop != null)
            {
                entityItem.PopLocalId = localPop.Id;
            }

            return entityItem;
        }
    }
}
