/*
 * Maps a Teams row with names, a leader given by GarrilixTeamLeaderStaffId, an optional order
 * link, status flags and an optional TempTeamDate.
 */
using System;
using SQLite;

namespace NortaTro.Data.Entities
{
    [Table("Teams")]
    public class Team
    {
        #region Properties

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int GarrilixId { get; set; }
        public int ClientId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Info { get; set; }
        /// <summary>
        /// The leader is stored only by its Garrilix staff id; there is no local staff id column
        /// for it.
        /// </summary>
        public int GarrilixTeamLeaderStaffId { get; set; }
        public int? OrderGarrilixId { get; set; }
        public string ForeignId { get; set; }
        public bool Valid { get; set; }
        public bool Visible { get; set; }
        public bool Deleted { get; set; }
        public DateTime? TempTeamDate { get; set; }

        #endregion
    }
}
