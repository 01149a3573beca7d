using SQLite;

namespace NortaTro.Data.Entities
{
    /// <summary>
    /// This type does not implement IEntityWithIdAndGarrilixId, so code that handles that interface
    /// generically does not cover it.
    /// </summary>
    [Table( "AppointmentResources" )]
    public class AppointmentResource
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int GarrilixId { get; set; }

        public int ClientId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string ForeignId { get; set; }

        public bool Valid { get; set; }

        public string Color { get; set; }
        public string Icon { get; set; }

        /// <summary>
        /// Sort is nullable, so ordering must cope with rows that have no value.
        /// </summary>
        public int? Sort { get; set; }
    }
}
