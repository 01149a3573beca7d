/*
 * Link row attaching a DocuAttribute to a Docu record, with each side kept as a local id and a
 * Garrilix id. The row also has its own GarrilixId.
 */
using SQLite;

namespace NortaTro.Data.Entities
{
    [Table( "DocuAttributeAssign" )]
    public class DocuAttributeAssign : IEntityWithIdAndGarrilixId
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int GarrilixId { get; set; }

        public int DocuId { get; set; }
        public int GarrilixDocuId { get; set; }

        public int DocuAttributeId { get; set; }
        public int GarrilixDocuAttributeId { get; set; }

        public int ClientId { get; set; }
    }
}
