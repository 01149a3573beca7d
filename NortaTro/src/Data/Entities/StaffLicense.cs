using System;
using SQLite;

namespace NortaTro.Data.Entities
{
    /// <summary>
    /// A license held by a staff member, keyed locally by Id with the office id in GarrilixId.
    /// </summary>
    [Table("StaffLicense")]
    public class StaffLicense
    {

        #region Properties

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int GarrilixId { get; set; }
        public int ClientId { get; set; }
        public int StaffId { get; set; }
        public int GarrilixStaffId { get; set; }
        public int LicenseId { get; set; }
        public string Info { get; set; }
        public DateTime? ValidSince { get; set; }
        public DateTime? ValidUntil { get; set; }
        public bool Valid { get; set; }
        public DateTime Created { get; set; }
        /// <summary>
        /// Unlike most entities here ModTime is not nullable, so an unset value reads as
        /// DateTime.MinValue.
        /// </summary>
        public DateTime ModTime { get; set; } 

        #endregion

    }
}
