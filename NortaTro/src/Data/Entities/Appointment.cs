using System;
using SQLite;

namespace NortaTro.Data.Entities
{
    /// <summary>
    /// Local copy of an appointment. Id is the device's own key and GarrilixId the business-software
    /// id, so records made offline can be matched after sync.
    /// </summary>
    [Table( "Appointments" )]
    public class Appointment : IEntityWithIdAndGarrilixId
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int GarrilixId { get; set; }

        public int ClientId { get; set; }

        public int? TypeId { get; set; }

        public string Subject { get; set; }

        public string Info { get; set; }

        public int? AddressId { get; set; }

        /// <summary>
        /// Each Xxx/GarrilixXxx pair holds the local and the business-software id of the same record.
        /// Update both together when either one changes.
        /// </summary>
        public int? GarrilixAddressId { get; set; }

        public int? OrderId { get; set; }

        public int? GarrilixOrderId { get; set; }

        public int? WageId { get; set; }

        public int? WageStateId { get; set; }

        public DateTime DateFrom { get; set; }

        public DateTime DateTo { get; set; }

        public bool DateFixed { get; set; }

        public string Location { get; set; }

        public bool? AllDayEvent { get; set; }

        public string ZipCode { get; set; }

        public int? ZoneId { get; set; }
        public int? GarrilixZoneId { get; set; }

        public int? DepartmentId { get; set; }
        public int? GarrilixDepartmentId { get; set; }

        public bool Valid { get; set; }

        public bool Visible { get; set; }

        public bool Deleted { get; set; }

        public int? OwnerStaffId { get; set; }
        public int? GarrilixOwnerStaffId { get; set; }

        public int? ImportantId { get; set; }
        public int? GarrilixImportantId { get; set; }

        // States:
        //   1 = New
        //   2 = Active
        //   3 = Completed
        public int StateId { get; set; }

        // Synchronisation state:
        // 0 = Unchanged
        // 1 = Changed
        // 2 = Changed but already synchronized to K+
        public int SyncedStateId { get; set; }

        /// <summary>
        /// SyncDate cannot be null, so a record that was never synced holds DateTime.MinValue.
        /// </summary>
        public DateTime SyncDate { get; set; }

        public DateTime Created { get; set; }

        /// <summary>
        /// [Ignore] keeps SQLite-net from storing DateString and InfoString. They are null after
        /// loading until they are filled in for display.
        /// </summary>
        [Ignore]
        public string DateString { get; set; }

        [Ignore]
        public string InfoString { get; set; }

        public int TransferStackId { get; set; }

        public int GarrilixStaffId { get; set; }

        public string ForeignId { get; set; }

        public int? EquipmentEventId { get; set; }

        public DateTime? ModTimeLocal { get; set; }
        public int ModUserId { get; set; }
    }
}
