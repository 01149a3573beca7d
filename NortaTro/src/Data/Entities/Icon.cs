using SQLite;

namespace NortaTro.Data.Entities
{
    /// <summary>
    /// Table icons
    /// </summary>
    [Table("Icons")]
    public class Icon
    {

        /// <summary>
        /// Primary Key
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Foreign Tables Key of the Garrilix Server
        /// </summary>
        public int GarrilixId { get; set; }

        /// <summary>
        /// Stored as text. Whatever renders the icon has to turn this string into a glyph.
        /// </summary>
        public string UnicodeCodepoint { get; set; }

        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Description
        /// </summary>
        public string Description { get; set; }
    }
}
