/*
 * Lookup row for appointment types, mapped with SQLite attributes, which Appointment refers to
 * through its nullable TypeId. Besides its two ids it holds name, description, color, icon and
 * three status flags.
 */
using SQLite;

namespace NortaTro.Data.Entities
{
    [Table( "AppointmentTypes" )]
    public class AppointmentType : IEntityWithIdAndGarrilixId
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
