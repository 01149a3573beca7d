using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;

namespace NortaTro.Models
{
    public class ArticleGroupModel : IModelForSyncDown
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Number { get; set; }
        /// <summary>
        /// Server id of the parent group.
        /// </summary>
        public int? ParentId { get; set; }
        public string ForeignId { get; set; }
        public int? Sort { get; set; }
        public bool Visible { get; set; }
        public bool Valid { get; set; }

        /// <summary>
        /// Server Id becomes GarrilixId and the parent is kept as server id in GarrilixParentId,
        /// as in the update path.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            return new ArticleGroup
            {
                GarrilixId = Id,
                ClientId = ClientId,
                Name = Name,
                Description = Description,
                Number = Number,
                GarrilixParentId = ParentId,
                ForeignId = ForeignId,
                Sort = Sort,
                Visible = Visible,
                Valid = Valid
            };
        }
    }
}
