using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;

namespace NortaTro.Models
{
    /// <summary>
    /// Synced link between a document type and a document header group; both ends are server ids
    /// and are stored as such.
    /// </summary>
    public class DocuTypeDocumentHeaderGroupAssignModel : IModelForSyncDown
    {
        public int ClientId { get; set; }
        public int DocuTypeId { get; set; }
        public int DocumentHeaderGroupId { get; set; }

        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            return new DocuTypeDocumentHeaderGroupAssign
            {
                ClientId = ClientId,
                DocuTypeGarrilixId = DocuTypeId,
                DocumentHeaderGroupGarrilixId = DocumentHeaderGroupId
            };
        }
    }
}
