using SQLite;

namespace NortaTro.Data.Entities
{
    /// <summary>
    /// Assigns a text block group to a document type.
    /// </summary>
    [Table("DocuTypeTextBlockGroupAssign")]
    public class DocuTypeTextBlockGroupAssign
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int GarrilixId { get; set; }

        /// <summary>
        /// The plain name does not say whether this is a local or a server id.
        /// </summary>
        public int DocuTypeId { get; set; }

        public int TextBlockGroupId { get; set; }

        public int ClientId { get; set; }
        
    }
}
