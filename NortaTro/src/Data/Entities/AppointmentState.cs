/*
 * Lookup row for appointment states, mapped with SQLite attributes. It holds the local Id and the
 * GarrilixId, plus a name, a description and a color.
 */
using SQLite;

namespace NortaTro.Data.Entities
{
    [Table( "AppointmentStates" )]
    public class AppointmentState : IEntityWithIdAndGarrilixId
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int GarrilixId { get; set; }

        public int ClientId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// 1 = New
        /// 2 = Active
        /// 3 = Completed
        /// </summary>
        public int StateType { get; set; }

        public string ForeignId { get; set; }

        /// <summary>
        /// Valid, Visible and Deleted are stored as three separate columns, and none of them is
        /// derived from another.
        /// </summary>
        public bool Valid { get; set; }
        public bool Visible { get; set; }
        public bool Deleted { get; set; }

        public string Color { get; set; }
    }
}
