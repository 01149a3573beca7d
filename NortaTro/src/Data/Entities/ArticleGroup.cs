using SQLite;

namespace NortaTro.Data.Entities
{
    [Table( "ArticleGroups" )]
    public class ArticleGroup
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int GarrilixId { get; set; }

        public int ClientId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Number is text, so leading zeros and letters are kept.
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// Groups form a tree through ParentId (local) and GarrilixParentId (business software). A
        /// null parent marks a top-level group.
        /// </summary>
        public int? ParentId { get; set; }

        public int? GarrilixParentId { get; set; }

        public string ForeignId { get; set; }

        public int? Sort { get; set; }

        public bool Visible { get; set; }
        public bool Valid { get; set; }
        public bool Deleted { get; set; }
    }
}
