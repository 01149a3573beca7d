/*
 * Definition of one field in a checklist, mapped with SQLite attributes. It gives the field's type
 * code, optional width, height, length and decimal settings, unit, default value and an optional
 * mandatory flag, and Sort orders the fields.
 */
using SQLite;

namespace NortaTro.Data.Entities
{
    [Table( "ChecklistFields" )]
    public class ChecklistField : IEntityWithIdAndGarrilixId
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int GarrilixId { get; set; }

        public int ClientId { get; set; }

        /// <summary>
        /// ChecklistId is a single int with no Garrilix counterpart, unlike the paired references
        /// on most other entities here.
        /// </summary>
        public int ChecklistId { get; set; }

        public int Type { get; set; }

        public int? Width { get; set; }

        public int? Height { get; set; }

        public int? Len { get; set; }

        public int? DecimalPoint { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Unit { get; set; }

        public bool? Mandatory { get; set; }

        public string DefaultValue { get; set; }

        public bool Valid { get; set; }

        public bool Deleted { get; set; }

        public int Sort { get; set; }
    }
}
