namespace NortaTro.Models
{
    /// <summary>
    /// Reports a change of the assigned staff member of an appointment to the server. All ids are
    /// server ids; OldGarrilixStaffId is the staff member the appointment is taken from.
    /// </summary>
    public class AppointmentStaffAssignModel : TransferModelBase
    {
        public int GarrilixAppointmentId { get; set; }
        public int GarrilixStaffId { get; set; }
        public int OldGarrilixStaffId { get; set; }
    }
}
