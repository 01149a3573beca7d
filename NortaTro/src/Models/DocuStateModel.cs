using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;

namespace NortaTro.Models
{
    /// <summary>
    /// Document state as received from the server.
    /// </summary>
    public class DocuStateModel : IModelForSyncDown
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public string Name { get; set; }
        public int Kind { get; set; }
        /// <summary>
        /// Server id of the icon; stored as GarrilixIconId.
        /// </summary>
        public int IconId { get; set; }
        public bool Valid { get; set; }
        public bool Visible { get; set; }
        public bool Deleted { get; set; }

        /// <summary>
        /// Server Id becomes GarrilixId and the server icon id GarrilixIconId, as in
        /// SyncUpdateDocuState.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            return new DocuState
            {
                GarrilixId = Id,
                ClientId = ClientId,
                Name = Name,
                Kind = Kind,
                GarrilixIconId = IconId,
                Valid = Valid,
                Visible = Visible,
                Deleted = Deleted
            };
        }
    }
}
