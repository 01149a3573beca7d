/*
 * Converts a synced checklist value for one document field into a local entity. The entity carries
 * the character value, the binary value with its type, and the server and local ids of the
 * checklist, document and field.
 */
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;
using System.Threading.Tasks;

namespace NortaTro.Models
{
    public class DocuChecklistAssignModel : TransferModelBase, IModelForSyncDown
    {
        public int DocuId { get; set; }
        public int DocuGarrilixId { get; set; }
        public int ChecklistId { get; set; }
        public int ChecklistGarrilixId { get; set; }
        public int FieldId { get; set; }
        public int FieldGarrilixId { get; set; }
        public string Fieldname { get; set; }
        public string ValueCharacter { get; set; }
        public byte[] ValueBinary { get; set; }
        public string ValueBinaryType { get; set; }
        public int GarrilixStaffId { get; set; }

        /// <summary>
        /// The incoming ChecklistId, DocuId and FieldId are server ids and are stored as the
        /// Garrilix ids on the entity. Each local id is resolved separately and stays 0 when that
        /// checklist, document or field is not stored locally yet.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            // The model's Id becomes GarrilixId. DocuGarrilixId, ChecklistGarrilixId,
            // FieldGarrilixId and GarrilixStaffId on the model are not read, since the plain id
            // properties carry the server ids.
            var newAssign = new DocuChecklistAssign()
            {
                GarrilixId = this.Id,
                ClientId = this.ClientId,
                ChecklistGarrilixId = this.ChecklistId,
                DocuGarrilixId = this.DocuId,
                FieldGarrilixId = this.FieldId,
                Fieldname = this.Fieldname,
                ValueBinary = this.ValueBinary,
                ValueBinaryType = this.ValueBinaryType,
                ValueCharacter = this.ValueCharacter
            };

            // The three lookups are awaited in turn and do not depend on each other. A missing
            // checklist still lets the document and field ids resolve, and the entity is returned
            // whatever the lookups find.
            Checklist localChecklist = (await dbService.GetItemByGarrilixIdAsync<Checklist>(newAssign.ChecklistGarrilixId));
            if (localChecklist != null)
            {
                newAssign.ChecklistId = localChecklist.Id;
            }

            Docu localDocu = (await dbService.GetItemByGarrilixIdAsync<Docu>(newAssign.DocuGarrilixId));
            if (localDocu != null)
            {
                newAssign.DocuId = localDocu.Id;
            }

            ChecklistField localField = (await dbService.GetItemByGarrilixIdAsync<ChecklistField>(newAssign.FieldGarrilixId));
            if (localField != null)
            {
                newAssign.FieldId = localField.Id;
            }

            return newAssign;
        }
    }
}
