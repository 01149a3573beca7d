/*
 * Maps a StaffLocalSetting row that stores a string Data value under Key1, optionally tied to a
 * staff member, with visibility, validity, deletion and audit fields.
 */
using System;
using SQLite;

namespace NortaTro.Data.Entities
{
    [Table("StaffLocalSetting")]
    public class StaffLocalSetting : IEntityWithIdAndGarrilixId
    {

        #region Properties

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int GarrilixId { get; set; }
        public int ClientId { get; set; }
        /// <summary>
        /// StaffId and GarrilixStaffId are both nullable, so a row can exist without any staff
        /// member attached.
        /// </summary>
        public int? StaffId { get; set; }
        public int? GarrilixStaffId { get; set; }
        public string Key1 { get; set; }
        public string Data { get; set; }
        public bool Visible { get; set; }
        public bool Valid { get; set; }
        public bool Deleted { get; set; }
        public DateTime Created { get; set; }
        public int CreateUserId { get; set; }
        public DateTime? ModTime { get; set; }
        public int ModUserId { get; set; } 

        #endregion

    }
}
