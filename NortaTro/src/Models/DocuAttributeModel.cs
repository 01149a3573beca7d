using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;
using System;
using System.Threading.Tasks;

namespace NortaTro.Models
{
    /// <summary>
    /// Sync-down attribute definition. The incoming Id is the server id and becomes GarrilixId on
    /// the entity.
    /// </summary>
    public class DocuAttributeModel : IModelForSyncDown
    {
        public int Id { get; set; }
        public int GarrilixId { get; set; }
        public int ClientId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Type { get; set; }
        public int GarrilixType { get; set; }
        public bool Visible { get; set; }
        public string ForeignId { get; set; }
        public bool Valid { get; set; }
        public bool Deleted { get; set; }

        /// <summary>
        /// Runs synchronously and does no database lookup. Type is copied to both Type and
        /// GarrilixType.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            return new Data.Entities.DocuAttribute
            {
                GarrilixId = this.Id,
                ClientId = this.ClientId,
                Name = this.Name,
                Description = this.Description,
                GarrilixType = this.Type,
                Valid = this.Valid,
                Visible = this.Visible,
                Deleted = this.Deleted,
                ForeignId = this.ForeignId,
                Type = this.Type
            };
        }
    }
}
