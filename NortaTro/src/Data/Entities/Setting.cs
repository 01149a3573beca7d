/*
 * Maps the single kind of row in the Setting table through sqlite-net attributes. A row holds app
 * and database version data, the signed-in staff member, the active order, an access token with
 * its expiry, and sync, log and backup timestamps.
 */
using SQLite;
using System;

namespace NortaTro.Data.Entities
{
    [Table("Setting")]
    public class Setting
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int AppVersion { get; set; }
        public int AppSubVersion { get; set; }
        public string DatabaseGUID { get; set; }
        public string DatabaseVersion { get; set; }
        public int StaffId { get; set; }
        public string StaffName { get; set; }
        public string StaffNumber { get; set; }
        public int ActiveOrderId { get; set; }
        public string ActiveOrderNumber { get; set; }
        public string ActiveOrderSubject { get; set; }
        public DateTime LastSyncDate { get; set; }
        public DateTime LastSuccessSyncDate { get; set; }
        public string AccessToken { get; set; }
        public DateTime AccessToken_Expired { get; set; }
        /// <summary>
        /// SyncStart, SyncEnd and SyncSuccess are nullable and can be stored empty, while the
        /// non-nullable DateTime fields always hold a value, at least DateTime.MinValue on a new
        /// object.
        /// </summary>
        public DateTime? SyncStart { get; set; }
        public DateTime? SyncEnd { get; set; }
        public DateTime? SyncSuccess { get; set; }
        public string LogDataPath { get; set; }
        public DateTime LogDataTransferDate { get; set; }
        public string DatabaseBackupPath { get; set; }
        public DateTime DatabaseSaveDate { get; set; }
        public DateTime DatabaseTransferDate { get; set; }
    }
}
