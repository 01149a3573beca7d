using SQLite;

namespace NortaTro.Data.Entities
{
    /// <summary>
    /// Assigns a text block group to a document type. Unlike its sibling tables, this one declares
    /// no primary key column.
    /// </summary>
    [Table("DocuTypeTextBlockGroupAssign")]
    public class DocuTypeTextBlockGroupAssign
    {

        public int GarrilixId { get; set; }

        /// <summary>
        /// The plain name does not say whether this is a local or a server id.
        /// </summary>
        public int DocuTypeId { get; set; }

        public int TextBlockGroupId { get; set; }

        public int ClientId { get; set; }
        
    }
}
