/*
 * Maps a StaffLocation row recording an event for a staff member at EventDate, with optional
 * coordinates, device details, a type pair, a related record reference and a sync state.
 */
using SQLite;
using System;

namespace NortaTro.Data.Entities
{
    [Table("StaffLocation")]
    public class StaffLocation : IEntityWithIdAndGarrilixId
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int GarrilixId { get; set; }
        public int ClientId { get; set; }
        public int GarrilixStaffId { get; set; }
        public int StaffId { get; set; }
        public DateTime EventDate { get; set; }
        /// <summary>
        /// Longitude and Latitude are nullable doubles, so an event can be stored with no position.
        /// </summary>
        public double? Longitude { get; set; }
        public double? Latitude { get; set; }
        public string DeviceType { get; set; }
        public string DeviceName { get; set; }
        public string DbGuid { get; set; }
        public int? Type { get; set; }
        public int? TypeSub { get; set; }
        /// <summary>
        /// LocalRecordId and GarrilixRecordId refer to a related record by local and office id;
        /// either may be null.
        /// </summary>
        public int? LocalRecordId { get; set; }
        public int? GarrilixRecordId { get; set; }
        /// <summary>
        /// SyncedStateId is a nullable int rather than an enum, so its values are not constrained
        /// by this class.
        /// </summary>
        public int? SyncedStateId { get; set; }
        public string Info { get; set; }
        public int CreateUserId { get; set; }
    }
}
