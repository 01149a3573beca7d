/*
 * Holds a shortened address record: number, three name lines, street, location, zip code, country
 * details, nullable role flags and the preferred mail and phone entries. SearchAddressModel
 * collects these in its AddressList. It has no behaviour of its own.
 */
namespace NortaTro.Models
{
    public class ReducedAddressModel
    {
        public int Id { get; set; }
        public string Number { get; set; }
        public string Name1 { get; set; }
        public string Name2 { get; set; }
        public string Name3 { get; set; }
        public string Street { get; set; }
        public string Location { get; set; }
        public string ZipCode { get; set; }
        public int? CountryId { get; set; }
        public string CountryName { get; set; }
        public string CountryCode { get; set; }
        public string CountryIsoCode { get; set; }
        public string AddressInfo { get; set; }
        /// <summary>
        /// The role flags are nullable, so an unset flag is distinct from false.
        /// </summary>
        public bool? IsDebitor { get; set; }
        public bool? IsStaff { get; set; }
        public bool? IsCreditor { get; set; }
        public bool? IsDeliveryAddress { get; set; }
        public bool? IsRepresentative { get; set; }
        public bool? IsMember { get; set; }
        public bool? IsContact { get; set; }
        public string MainAddressName { get; set; }
        public int? MainAddressId { get; set; }
        public string MailAddress { get; set; }
        public string Phone { get; set; }
        /// <summary>
        /// Each preferred mail or phone id is paired with its own com type id.
        /// </summary>
        public int? PreferedMailId { get; set; }
        public int? PreferedMailComTypeId { get; set; }
        public int? PreferedPhoneId { get; set; }
        public int? PreferedPhoneComTypeId { get; set; }
    }
}
