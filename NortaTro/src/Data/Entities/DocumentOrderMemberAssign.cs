using SQLite;

namespace NortaTro.Data.Entities
{
    /// <summary>
    /// Links an order to a member address for one client. Each reference is stored twice: as the
    /// local row id and as the server's GarrilixId.
    /// </summary>
    [Table("DocumentOrderMemberAssign")]
    public class DocumentOrderMemberAssign : IEntityWithIdAndGarrilixId
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the garrilix identifier.
        /// </summary>
        /// <value>
        /// The garrilix identifier.
        /// </value>
        public int GarrilixId { get; set; }

        /// <summary>
        /// Gets or sets the order identifier.
        /// </summary>
        /// <value>
        /// The order identifier.
        /// </value>
        public int OrderId { get; set; }

        /// <summary>
        /// Gets or sets the garrilix order identifier.
        /// </summary>
        /// <value>
        /// The garrilix order identifier.
        /// </value>
        public int GarrilixOrderId { get; set; }

        /// <summary>
        /// Gets or sets the address identifier.
        /// </summary>
        /// <value>
        /// The address identifier.
        /// </value>
        public int AddressId { get; set; }

        /// <summary>
        /// Gets or sets the garrilix address identifier.
        /// </summary>
        /// <value>
        /// The garrilix address identifier.
        /// </value>
        public int GarrilixAddressId { get; set; }
        
        /// <summary>
        /// Gets or sets the client identifier.
        /// </summary>
        /// <value>
        /// The client identifier.
        /// </value>
        public int ClientId { get; set; }

        /// <summary>
        /// Gets or sets the member type identifier.
        /// </summary>
        /// <value>
        /// The member type identifier.
        /// </value>
        public int? MemberTypeId { get; set; }

        /// <summary>
        /// Gets or sets the prefered email identifier.
        /// </summary>
        /// <value>
        /// The prefered email identifier.
        /// </value>
        public int? PreferedEmailComObjectId { get; set; }

        /// <summary>
        /// Gets or sets the preferred email garrilix identifier.
        /// </summary>
        /// <value>
        /// The preferred email garrilix identifier.
        /// </value>
        public int? GarrilixPreferedEmailComObjectId { get; set; }

        /// <summary>
        /// Gets or sets the prefered phone object identifier.
        /// </summary>
        /// <value>
        /// The prefered phone object identifier.
        /// </value>
        public int? PreferedPhoneComObjectId { get; set; }

        /// <summary>
        /// Gets or sets the preferred phone garrilix identifier.
        /// </summary>
        /// <value>
        /// The preferred phone garrilix identifier.
        /// </value>
        public int? GarrilixPreferedPhoneComObjectId { get; set; }

        /// <summary>
        /// Gets or sets the member function.
        /// </summary>
        /// <value>
        /// The member function.
        /// </value>
        public string MemberFunction { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [email list].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [email list]; otherwise, <c>false</c>.
        /// </value>
        public bool EmailList { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="DocumentOrderMemberAssign"/> is member.
        /// </summary>
        /// <value>
        ///   <c>true</c> if member; otherwise, <c>false</c>.
        /// </value>
        public bool Member { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="DocumentOrderMemberAssign"/> is invited.
        /// </summary>
        /// <value>
        ///   <c>true</c> if invited; otherwise, <c>false</c>.
        /// </value>
        public bool Invited { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the information.
        /// </summary>
        /// <value>
        /// The information.
        /// </value>
        public string Info { get; set; }
    }

}
