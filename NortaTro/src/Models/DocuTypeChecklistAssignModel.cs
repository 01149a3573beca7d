using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;

namespace NortaTro.Models
{
    /// <summary>
    /// Synced link between a document type and a checklist; both ends are server ids and are
    /// stored as such.
    /// </summary>
    public class DocuTypeChecklistAssignModel : IModelForSyncDown
    {
        public int ClientId { get; set; }
        public int DocuTypeId { get; set; }
        public int ChecklistId { get; set; }

        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            return new DocuTypeChecklistAssign
            {
                ClientId = ClientId,
                DocuTypeGarrilixId = DocuTypeId,
                ChecklistGarrilixId = ChecklistId
            };
        }
    }
}
