/*
 * Holds one checklist field value filled in for a Docu, linking the Docu, the checklist and the
 * field each by its local id and its business-software id.
 */
using SQLite;

namespace NortaTro.Data.Entities
{
    [Table( "DocuChecklistAssign" )]
    public class DocuChecklistAssign : IEntityWithIdAndGarrilixId
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int GarrilixId { get; set; }

        public int ClientId { get; set; }

        public int DocuId { get; set; }
        /// <summary>
        /// The Garrilix ids here put the entity name first, as in DocuGarrilixId, unlike
        /// GarrilixDocuId on the other link rows.
        /// </summary>
        public int DocuGarrilixId { get; set; }

        public int ChecklistId { get; set; }
        public int ChecklistGarrilixId { get; set; }

        public int FieldId { get; set; }
        public int FieldGarrilixId { get; set; }

        public string Fieldname { get; set; }

        /// <summary>
        /// Text values go in ValueCharacter. Binary values go in ValueBinary, and ValueBinaryType
        /// describes their content.
        /// </summary>
        public string ValueCharacter { get; set; }

        public byte[] ValueBinary { get; set; }
        public string ValueBinaryType { get; set; }
    }
}
