using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;
using System;

namespace NortaTro.Models
{
    /// <summary>
    /// One location event per record. Both staff ids are carried because the server and the device
    /// number staff differently.
    /// </summary>
    public class StaffLocationModel : TransferModelBase
    {
        /// <summary>
        /// Id aus Fileservice Garrilix (Admin+)
        /// </summary>
        public int GarrilixStaffId { get; set; }
        /// <summary>
        /// Id aus Mobil App
        /// </summary>
        public int StaffId { get; set; }

        /// <summary>
        /// now.DateTime 
        /// </summary>
        public DateTime EventDate { get; set; }
        /// <summary>
        /// Longitude and Latitude are nullable, so an event can be stored without a position fix;
        /// check both before using them.
        /// </summary>
        public double? Longitude { get; set; }
        public double? Latitude { get; set; }

        /// <summary>
        /// Xamarin.Device.*
        /// </summary>
        public string DeviceType { get; set; }
        /// <summary>
        /// DeviceName and DbGuid identify which device and local database sent the event.
        /// </summary>
        public string DeviceName { get; set; }
        public string DbGuid { get; set; }
        public int? Type { get; set; }
        public int? TypeSub { get; set; }
        /// <summary>
        /// LocalRecordId refers to a device row and GarrilixRecordId to the server row of the same
        /// record; either may be null.
        /// </summary>
        public int? LocalRecordId { get; set; }
        public int? GarrilixRecordId { get; set; }
        public string Info { get; set; }
        public int CreateUserId { get; set; }
    }
}
