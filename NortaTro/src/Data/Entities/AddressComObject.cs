using SQLite;

namespace NortaTro.Data.Entities
{
    /// <summary>
    /// One communication entry (phone, mail, web, ...) of an address. AddressId and ComTypeId hold
    /// the server ids of the address and the com type, not local row ids.
    /// </summary>
    [Table("AddressComObjects")]
    public class AddressComObject : IEntityWithIdAndGarrilixId
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int GarrilixId { get; set; }
        public int ClientId { get; set; }
        public int AddressId { get; set; }
        public int ComTypeId { get; set; }
        public string Value { get; set; }
        public string Info { get; set; }
        public int? Sort { get; set; }
        public string ForeignId { get; set; }
    }
}
