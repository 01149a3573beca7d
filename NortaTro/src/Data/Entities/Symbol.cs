/*
 * Maps a Symbols row that holds only the local auto-incremented Id and the GarrilixId.
 */
using SQLite;

namespace NortaTro.Data.Entities
{
    [Table("Symbols")]
    public class Symbol
    {
        #region Properties

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int GarrilixId { get; set; }

        #endregion
    }
}
