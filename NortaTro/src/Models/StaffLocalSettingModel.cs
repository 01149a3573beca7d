/*
 * Transfer shape for one staff member's stored setting: it is identified by Key1, holds its
 * payload as a JSON string in Data, and carries both staff ids plus visibility, validity, deletion
 * and audit fields.
 */
using System;

namespace NortaTro.Models
{
    public class StaffLocalSettingModel : TransferModelBase
    {
        public int? StaffId { get; set; }

        public int? GarrilixStaffId { get; set; }

        /// <summary>
        /// Schlüssel 1
        /// </summary>
        public string Key1 { get; set; }

        /// <summary>
        /// Daten gespeichert als JSON String
        /// </summary>
        public string Data { get; set; }

        public bool Visible { get; set; }
        public bool Valid { get; set; }
        // lokal benutzt
        public bool Deleted { get; set; }

        public DateTime Created { get; set; }
        public int CreateUserId { get; set; }
        public DateTime? ModTime { get; set; }
        public int ModUserId { get; set; }
    }
}
