using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;

namespace NortaTro.Models
{
    /// <summary>
    /// Article-to-group assignment. ArticleId and GroupId are the server ids sent by the server.
    /// </summary>
    public class ArticleGroupAssignModel : IModelForSyncDown
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public int ArticleId { get; set; }
        public int GroupId { get; set; }
        public string ForeignId { get; set; }

        /// <summary>
        /// The server ids go to the Garrilix columns; the local article and group ids are looked
        /// up from them and stay 0 when the rows are not stored yet.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            var entity = new ArticleGroupAssign
            {
                GarrilixId = Id,
                ClientId = ClientId,
                GarrilixArticleId = ArticleId,
                GarrilixGroupId = GroupId,
                ForeignId = ForeignId
            };

            var article = await dbService.GetItemByGarrilixIdAsync<Article>(entity.GarrilixArticleId);
            if (article != null)
            {
                entity.ArticleId = article.Id;
            }

            var group = await dbService.AttemptAndRetry(() => dbService.Database.Table<ArticleGroup>().Where(i => i.GarrilixId == entity.GarrilixGroupId).FirstOrDefaultAsync());
            if (group != null)
            {
                entity.GroupId = group.Id;
            }

            return entity;
        }
    }
}
