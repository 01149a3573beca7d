using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;

namespace NortaTro.Models
{
    /// <summary>
    /// One checklist field value of a proof of performance. Sent to the server with PostData and
    /// received from it during sync. HeaderId is the server id of the proof of performance,
    /// LocalHeaderId its local id.
    /// </summary>
    public class ProofOfPerformanceChecklistAssignModel : TransferModelBase, IModelForSyncDown
    {
        public int HeaderId { get; set; }
        public int LocalHeaderId { get; set; }
        public int ChecklistId { get; set; }
        public int FieldId { get; set; }
        public string Fieldname { get; set; }
        public string ValueCharacter { get; set; }
        public byte[] ValueBinary { get; set; }
        public string ValueBinaryType { get; set; }
        public int CreateUserId { get; set; }
        public int ModUserId { get; set; }

        /// <summary>
        /// HeaderId, ChecklistId and FieldId stay server ids, as SyncUpdateProofOfPerformanceChecklistAssign
        /// stores them; only the local header id is looked up. It stays 0 when the proof of
        /// performance is not stored locally yet.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            var entityItem = new ProofOfPerformanceChecklistAssign
            {
                GarrilixId = Id,
                ClientId = base.ClientId,
                HeaderId = HeaderId,
                ChecklistId = ChecklistId,
                FieldId = FieldId,
                Fieldname = Fieldname,
                ValueCharacter = ValueCharacter,
                ValueBinary = ValueBinary,
                ValueBinaryType = ValueBinaryType,
                CreateUserId = CreateUserId,
                ModUserId = ModUserId
            };

            ProofOfPerformance localPop = await dbService.GetItemByGarrilixIdAsync<ProofOfPerformance>(HeaderId);
            if (localPop != null)
            {
                entityItem.LocalHeaderId = localPop.Id;
            }

            return entityItem;
        }
    }
}
