/*
 * Maps a TeamAssigns row linking one staff member to one team, storing both the local and the
 * Garrilix id of each side.
 */
using SQLite;

namespace NortaTro.Data.Entities
{
    [Table("TeamAssigns")]
    public class TeamAssign
    {

        #region Properties

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int ClientId { get; set; }
        public int GarrilixId { get; set; }
        public int TeamId { get; set; }
        public int GarrilixTeamId { get; set; }
        public int StaffId { get; set; }
        public int GarrilixStaffId { get; set; } 

        #endregion

    }
}
