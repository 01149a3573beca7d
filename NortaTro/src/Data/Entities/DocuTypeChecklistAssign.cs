/*
 * SQLite-net link row joining a document type to a checklist, referencing both by server
 * GarrilixIds rather than local Ids.
 */
using SQLite;

namespace NortaTro.Data.Entities
{
    [Table("DocuTypeChecklistAssign")]
    public class DocuTypeChecklistAssign
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int GarrilixId { get; set; }

        public int ClientId { get; set; }

        public int DocuTypeGarrilixId { get; set; }

        public int ChecklistGarrilixId { get; set; }
    }
}
