/*
 * SQLite-net link row joining a document type to a document header group; both sides are
 * referenced by server GarrilixIds, not local row Ids.
 */
using SQLite;

namespace NortaTro.Data.Entities
{
    [Table("DocuTypeDocumentHeaderGroupAssign")]
    public class DocuTypeDocumentHeaderGroupAssign
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int GarrilixId { get; set; }
        
        public int ClientId { get; set; }
        
        public int DocumentHeaderGroupGarrilixId { get; set; }

        public int DocuTypeGarrilixId { get; set; }
    }
}
