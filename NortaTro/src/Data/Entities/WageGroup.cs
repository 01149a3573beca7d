/*
 * Maps a WageGroups row naming a wage group with a GroupNumber, an optional Sort, a ForeignId and
 * Valid, Deleted and Visible flags.
 */
using SQLite;

// ReSharper disable once CheckNamespace
namespace NortaTro.Data.Entities
{
    [Table("WageGroups")]
    public class WageGroup
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int GarrilixId { get; set; }
        public int ClientId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// GroupNumber is a required int kept apart from the auto-incremented Id.
        /// </summary>
        public int GroupNumber { get; set; }
        public int? Sort { get; set; }
        public string ForeignId { get; set; }
        public bool Valid { get; set; }
        public bool Deleted { get; set; }
        public bool Visible { get; set; }
    }
}
