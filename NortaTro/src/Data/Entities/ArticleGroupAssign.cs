/*
 * Link row assigning an article to an article group, with each side stored as a local id and a
 * Garrilix id. The row has a GarrilixId of its own, yet does not implement
 * IEntityWithIdAndGarrilixId.
 */
using SQLite;

namespace NortaTro.Data.Entities
{
    [Table( "ArticleGroupAssigns" )]
    public class ArticleGroupAssign
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int GarrilixId { get; set; }

        public int ClientId { get; set; }

        public int ArticleId { get; set; }

        public int GarrilixArticleId { get; set; }

        public int GroupId { get; set; }

        public int GarrilixGroupId { get; set; }

        public string ForeignId { get; set; }
    }
}
