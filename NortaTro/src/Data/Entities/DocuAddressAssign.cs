/*
 * Link between a Docu record and an address, mapped with SQLite attributes, with each side stored
 * as a local id and a Garrilix id. It adds participation details such as a member function, a
 * member type and the EmailList, Member and Invited flags.
 */
using SQLite;

namespace NortaTro.Data.Entities
{
    [Table( "DocuAddressAssign" )]
    public class DocuAddressAssign : IEntityWithIdAndGarrilixId
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int GarrilixId { get; set; }

        public int ClientId { get; set; }

        public int DocuId { get; set; }
        public int GarrilixDocuId { get; set; }

        public int AddressId { get; set; }
        public int GarrilixAddressId { get; set; }

        public string MemberFunction { get; set; }

        public bool EmailList { get; set; }
        public bool Member { get; set; }
        public bool Invited { get; set; }

        public string Description { get; set; }
        public string Info { get; set; }

        public int? MemberTypeId { get; set; }

        /// <summary>
        /// The preferred email and phone contacts are optional references, each kept as a local id
        /// and a Garrilix id.
        /// </summary>
        public int? PreferedEmailComObjectId { get; set; }
        public int? PreferedPhoneComObjectId { get; set; }
        public int? GarrilixPreferedEmailComObjectId { get; set; }
        public int? GarrilixPreferedPhoneComObjectId { get; set; }
    }
}
