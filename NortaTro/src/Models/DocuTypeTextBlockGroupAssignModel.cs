/*
 * Carries one assignment between a document type and a text-block group for a client, and turns it
 * into a DocuTypeTextBlockGroupAssign entity during sync.
 */
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;

namespace NortaTro.Models
{
    public class DocuTypeTextBlockGroupAssignModel : IModelForSyncDown
    {
        public int DocuTypeId { get; set; }
        public int TextBlockGroupId { get; set; }
        public int ClientId { get; set; }

        /// <summary>
        /// Copies the three ids unchanged; nothing is awaited, so the task it returns is already
        /// complete.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            var returnEntity = new DocuTypeTextBlockGroupAssign()
            {
                ClientId = ClientId,
                DocuTypeId = DocuTypeId,
                TextBlockGroupId = TextBlockGroupId
            };
            return returnEntity;
        }
    }
}
