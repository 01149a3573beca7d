/*
 * Maps a text block group received from the server onto the local TextBlockGroup entity.
 */
using NortaTro.Models.Interfaces;
using NortaTro.Data.Entities;
using NortaTro.Services.Database;
using System.Threading.Tasks;

namespace NortaTro.Models
{
    public class TextBlockGroupModel : IModelForSyncDown
    {
        public int Id { get; set; }
        public int GarrilixId { get; set; }
        public int ClientId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Info is not copied during conversion, nor is the incoming GarrilixId; the server Id
        /// fills GarrilixId.
        /// </summary>
        public string Info { get; set; }
        public bool Visible { get; set; }
        public bool Valid { get; set; }
        /// <summary>
        /// Deleted is passed through, so a group marked deleted on the server arrives locally with
        /// the flag set.
        /// </summary>
        public bool Deleted { get; set; }

        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            return new TextBlockGroup
            {
                GarrilixId = Id,
                ClientId = ClientId,
                Name = Name,
                Visible = Visible,
                Valid = Valid,
                Deleted = Deleted
            };
        }
    }
}
