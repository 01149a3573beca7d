/*
 * Client row, mapped with SQLite attributes, that holds its two ids, a name, a description, info
 * and a ForeignId. Unlike the other entities here, it carries no ClientId and no status flags.
 */
using SQLite;

namespace NortaTro.Data.Entities
{
    // Mandanten
    [Table("Clients")]
    public class Client : IEntityWithIdAndGarrilixId
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int GarrilixId { get; set; }

        [MaxLength( 200 )]
        public string Name { get; set; }

        [MaxLength( 200 )]
        public string Description { get; set; }

        public string Info { get; set; }

        public string ForeignId { get; set; }
    }
}
