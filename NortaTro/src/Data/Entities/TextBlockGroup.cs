/*
 * Maps a TextBlockGroup row, the group that TextBlock rows point to through TextBlockGroupId and
 * GarrilixTextBlockGroupId.
 */
using SQLite;

namespace NortaTro.Data.Entities
{
    [Table("TextBlockGroup")]
    public class TextBlockGroup
    {

        #region Properties

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int GarrilixId { get; set; }
        public int ClientId { get; set; }
        public string Name { get; set; }
        public string Info { get; set; }
        /// <summary>
        /// Carries the same Visible, Valid and Deleted flags as TextBlock.
        /// </summary>
        public bool Visible { get; set; }
        public bool Valid { get; set; }
        public bool Deleted { get; set; } 

        #endregion
    }
}
