/*
 * Maps a SysComTypes row pairing a Name with a Symbol string, keyed locally by Id with GarrilixId
 * alongside and no ClientId column.
 */
using SQLite;

namespace NortaTro.Data.Entities
{
    [Table("SysComTypes")]
    public class SysComType
    {

        #region Properties

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int GarrilixId { get; set; }
        public string Name { get; set; }
        public string Symbol { get; set; } 

        #endregion

    }
}
