/*
 * Maps the Addresses table in SQLite; one row holds names, location, role flags and a link to its
 * main address.
 */
using SQLite;

namespace NortaTro.Data.Entities
{
    /// <summary>
    /// Local copy of an address. MainAddressId holds the server id of the main address, not a
    /// local row id.
    /// </summary>
    [Table("Addresses")]
    public class Address : IEntityWithIdAndGarrilixId
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int GarrilixId { get; set; }
        public int ClientId { get; set; }
        /// <summary>
        /// sqlite-net turns MaxLength into a varchar(50) column type, but SQLite does not enforce
        /// the length, so longer text is stored as is.
        /// </summary>
        [MaxLength(50)]
        public string Name1 { get; set; }
        [MaxLength(50)]
        public string Name2 { get; set; }
        [MaxLength(50)]
        public string Name3 { get; set; }
        [MaxLength(50)]
        public string Street { get; set; }
        [MaxLength(50)]
        public string Location { get; set; }
        [MaxLength(10)]
        public string ZipCode { get; set; }
        public int? CountryId { get; set; }
        public int? AddressTypeId { get; set; }
        public int? ZoneId { get; set; }
        public string Title { get; set; }
        public string Salutation { get; set; }
        /// <summary>
        /// Not nullable, so an address with no gender given stores 0.
        /// </summary>
        public int Gender { get; set; }
        public string ForeignId { get; set; }
        public bool Valid { get; set; }
        public bool Visible { get; set; }
        public bool Deleted { get; set; }
        /// <summary>
        /// Each Is flag is its own column, so one address can hold several roles at once.
        /// </summary>
        public bool IsStaff { get; set; }
        public bool IsRepresentative { get; set; }
        public bool IsDeliveryAddress { get; set; }
        public bool IsDebitor { get; set; }
        public bool IsCreditor { get; set; }
        public bool IsMember { get; set; }
        public bool IsContact { get; set; }
        /// <summary>
        /// The main address's name is stored next to its id, so it can be shown without looking
        /// that address up.
        /// </summary>
        public string MainAddressName { get; set; }
        public int? MainAddressId { get; set; }
    }
}
