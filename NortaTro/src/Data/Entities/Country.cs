/*
 * Maps rows of the Countries table through SQLite-net; the class is internal and implements no
 * shared entity interface.
 */
using SQLite;

namespace NortaTro.Data.Entities
{
    [Table( "Countries" )]
    internal class Country 
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int GarrilixId { get; set; }

        public int ClientId { get; set; }

        public string Code { get; set; }

        public string IsoCode { get; set; }

        /// <summary>
        /// Eu is nullable, so null means no value and differs from false.
        /// </summary>
        public bool? Eu { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }
    }
}
