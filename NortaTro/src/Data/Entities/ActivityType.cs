/*
 * Maps the SQLite table of activity types, with a locally numbered Id alongside the GarrilixId it
 * carries.
 */
using SQLite;

namespace NortaTro.Data.Entities
{
    [Table("ActivityTypes")]
    public class ActivityType
    {
        /// <summary>
        /// AutoIncrement fills Id on insert, so a new object holds 0 until it is stored.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int GarrilixId { get; set; }
        public int ClientId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Path { get; set; }
        public int Type { get; set; }
        public int? Sort { get; set; }
        public string ForeignId { get; set; }
        public bool Valid { get; set; }
        public bool Visible { get; set; }
        public bool Deleted { get; set; }
    }
}
