/*
 * Maps a TextBlock row holding a named Text that belongs to a TextBlockGroup and may be tied to a
 * staff member, with Visible, Valid and Deleted flags.
 */
using SQLite;

namespace NortaTro.Data.Entities
{
    [Table("TextBlock")]
    public class TextBlock : IEntityWithIdAndGarrilixId
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int GarrilixId { get; set; }
        public int ClientId { get; set; }
        public string Name { get; set; }
        public string Text { get; set; }
        public string Info { get; set; }
        /// <summary>
        /// Both staff ids are nullable, so a text block can exist with no staff member.
        /// </summary>
        public int? StaffId { get; set; }
        public int? GarrilixStaffId { get; set; }
        public int TextBlockGroupId { get; set; }
        public int GarrilixTextBlockGroupId { get; set; }
        public bool Visible { get; set; }
        public bool Valid { get; set; }
        public bool Deleted { get; set; }
    }
}
