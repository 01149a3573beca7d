using SQLite;

namespace NortaTro.Data.Entities
{
    /// <summary>
    /// Link row between an appointment and a staff member. Each side is stored with both its local
    /// id and its GarrilixId, and the row has no GarrilixId of its own.
    /// </summary>
    [Table( "AppointmentStaffAssign" )]
    public class AppointmentStaffAssign
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int AppointmentId { get; set; }

        public int GarrilixAppointmentId { get; set; }

        public int StaffId { get; set; }

        public int GarrilixStaffId { get; set; }
    }
}
