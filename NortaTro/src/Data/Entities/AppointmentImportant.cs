/*
 * Lookup row for an appointment's importance level, mapped with SQLite attributes. Appointment
 * points to it through its ImportantId and GarrilixImportantId pair, and the row holds display
 * data such as name, color and icon, plus status flags.
 */
using SQLite;

namespace NortaTro.Data.Entities
{
    [Table( "WageAccountTypes" )]
    public class AppointmentImportant : IEntityWithIdAndGarrilixId
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int GarrilixId { get; set; }

        public int ClientId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string ForeignId { get; set; }

        public bool Valid { get; set; }
        public bool Visible { get; set; }
        public bool Deleted { get; set; }

        public string Color { get; set; }
        public string Icon { get; set; }
    }
}
