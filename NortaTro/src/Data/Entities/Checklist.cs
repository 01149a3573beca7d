/*
 * Checklist header row, mapped with SQLite attributes, that holds two HTML strings, one generated
 * and one user-defined. ChecklistField rows refer back to it through their ChecklistId.
 */
using SQLite;

namespace NortaTro.Data.Entities
{
    [Table( "Checklists" )]
    public class Checklist : IEntityWithIdAndGarrilixId
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int GarrilixId { get; set; }

        public int ClientId { get; set; }

        public string Name { get; set; }
        public string Description { get; set; }

        public string HtmlGenerated { get; set; }
        public string HtmlUserdefined { get; set; }

        public bool Valid { get; set; }
        public bool Deleted { get; set; }
    }
}
