using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;

namespace NortaTro.Models
{
    /// <summary>
    /// Checklist as received from the server; the HTML layouts are also used to render the
    /// checklists of a proof of performance.
    /// </summary>
    public class ChecklistModel : IModelForSyncDown
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string HtmlGenerated { get; set; }
        public string HtmlUserdefined { get; set; }
        public bool Valid { get; set; }
        public bool Deleted { get; set; }

        /// <summary>
        /// Server Id becomes GarrilixId; nothing has to be resolved locally.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            return new Checklist
            {
                GarrilixId = Id,
                ClientId = ClientId,
                Name = Name,
                Description = Description,
                HtmlGenerated = HtmlGenerated,
                HtmlUserdefined = HtmlUserdefined,
                Valid = Valid,
                Deleted = Deleted
            };
        }
    }
}
