using System;
using SQLite;

namespace NortaTro.Data.Entities
{
    /// <seealso cref="IEntityWithIdAndGarrilixId" />
    [Table("Orders")]
    public class Order : IEntityWithIdAndGarrilixId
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
        /// Gets or sets the client identifier.
        /// </summary>
        /// <value>
        /// The client identifier.
        /// </value>
        public int ClientId { get; set; }

        /// <summary>
        /// Gets or sets the document number.
        /// </summary>
        /// <value>
        /// The document number.
        /// </value>
        [MaxLength(20)]
        public string DocumentNumber { get; set; }

        /// <summary>
        /// Gets or sets the foreign identifier.
        /// </summary>
        /// <value>
        /// The foreign identifier.
        /// </value>
        public int ForeignId { get; set; }

        /// <summary>
        /// Gets or sets the debitor identifier.
        /// </summary>
        /// <value>
        /// The debitor identifier.
        /// </value>
        public int DebitorId { get; set; }

        /// <summary>
        /// Gets or sets the name1.
        /// </summary>
        /// <value>
        /// The name1.
        /// </value>
        [MaxLength(50)]
        public string Name1 { get; set; }

        /// <summary>
        /// Gets or sets the name2.
        /// </summary>
        /// <value>
        /// The name2.
        /// </value>
        [MaxLength(50)]
        public string Name2 { get; set; }

        /// <summary>
        /// Gets or sets the name3.
        /// </summary>
        /// <value>
        /// The name3.
        /// </value>
        [MaxLength(50)]
        public string Name3 { get; set; }

        /// <summary>
        /// Gets or sets the street.
        /// </summary>
        /// <value>
        /// The street.
        /// </value>
        [MaxLength(50)]
        public string Street { get; set; }

        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        /// <value>
        /// The location.
        /// </value>
        [MaxLength(50)]
        public string Location { get; set; }

        /// <summary>
        /// Gets or sets the zip code.
        /// </summary>
        /// <value>
        /// The zip code.
        /// </value>
        [MaxLength(10)]
        public string ZipCode { get; set; }

        /// <summary>
        /// Gets or sets the country identifier.
        /// </summary>
        /// <value>
        /// The country identifier.
        /// </value>
        public int? CountryId { get; set; }

        /// <summary>
        /// Gets or sets the address information.
        /// </summary>
        /// <value>
        /// The address information.
        /// </value>
        [MaxLength(250)]
        public string AddressInfo { get; set; }

        /// <summary>
        /// Gets or sets the subject.
        /// </summary>
        /// <value>
        /// The subject.
        /// </value>
        [MaxLength(500)]
        public string Subject { get; set; }

        /// <summary>
        /// Gets or sets the header text.
        /// </summary>
        /// <value>
        /// The header text.
        /// </value>
        [MaxLength(1500)]
        public string HeaderText { get; set; }

        /// <summary>
        /// Gets or sets the footer text.
        /// </summary>
        /// <value>
        /// The footer text.
        /// </value>
        [MaxLength(1500)]
        public string FooterText { get; set; }

        /// <summary>
        /// Gets or sets the information construction.
        /// </summary>
        /// <value>
        /// The information construction.
        /// </value>
        public string InfoConstruction { get; set; }

        /// <summary>
        /// Gets or sets the information.
        /// </summary>
        /// <value>
        /// The information.
        /// </value>
        public string Info { get; set; }

        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        /// <value>
        /// The date.
        /// </value>
        public DateTime? Date { get; set; }

        /// <summary>
        /// Gets or sets the date start.
        /// </summary>
        /// <value>
        /// The date start.
        /// </value>
        public DateTime? DateStart { get; set; }

        /// <summary>
        /// Gets or sets the date end.
        /// </summary>
        /// <value>
        /// The date end.
        /// </value>
        public DateTime? DateEnd { get; set; }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        public int State { get; set; }

        /// <summary>
        /// Gets or sets the date booking end.
        /// </summary>
        /// <value>
        /// The date booking end.
        /// </value>
        public DateTime? DateBookingEnd { get; set; }

        /// <summary>
        /// Gets or sets the department identifier.
        /// </summary>
        /// <value>
        /// The department identifier.
        /// </value>
        public int? DepartmentId { get; set; }

        /// <summary>
        /// Gets or sets the cost center identifier.
        /// </summary>
        /// <value>
        /// The cost center identifier.
        /// </value>
        public int? CostCenterId { get; set; }

        /// <summary>
        /// Gets or sets the document header group1 identifier.
        /// </summary>
        /// <value>
        /// The document header group1 identifier.
        /// </value>
        public int? DocumentHeaderGroup1Id { get; set; }

        /// <summary>
        /// Gets or sets the document header group2 identifier.
        /// </summary>
        /// <value>
        /// The document header group2 identifier.
        /// </value>
        public int? DocumentHeaderGroup2Id { get; set; }

        /// <summary>
        /// Gets or sets the document header group3 identifier.
        /// </summary>
        /// <value>
        /// The document header group3 identifier.
        /// </value>
        public int? DocumentHeaderGroup3Id { get; set; }

        /// <summary>
        /// Gets or sets the document header group4 identifier.
        /// </summary>
        /// <value>
        /// The document header group4 identifier.
        /// </value>
        public int? DocumentHeaderGroup4Id { get; set; }

        /// <summary>
        /// Gets or sets the zone identifier.
        /// </summary>
        /// <value>
        /// The zone identifier.
        /// </value>
        public int? ZoneId { get; set; }

        /// <summary>
        /// Gets or sets the address delivery identifier.
        /// </summary>
        /// <value>
        /// The address delivery identifier.
        /// </value>
        public int? AddressDeliveryId { get; set; }

        /// <summary>
        /// Gets or sets the name of the address delivery1.
        /// </summary>
        /// <value>
        /// The name of the address delivery1.
        /// </value>
        [MaxLength(50)]
        public string AddressDeliveryName1 { get; set; }

        /// <summary>
        /// Gets or sets the name of the address delivery2.
        /// </summary>
        /// <value>
        /// The name of the address delivery2.
        /// </value>
        [MaxLength(50)]
        public string AddressDeliveryName2 { get; set; }

        /// <summary>
        /// Gets or sets the name of the address delivery3.
        /// </summary>
        /// <value>
        /// The name of the address delivery3.
        /// </value>
        [MaxLength(50)]
        public string AddressDeliveryName3 { get; set; }

        /// <summary>
        /// Gets or sets the street of the address delivery.
        /// </summary>
        /// <value>
        /// The street of the address delivery.
        /// </value>
        [MaxLength(50)]
        public string AddressDeliveryStreet { get; set; }

        /// <summary>
        /// Gets or sets the address delivery location.
        /// </summary>
        /// <value>
        /// The address delivery location.
        /// </value>
        public string AddressDeliveryLocation { get; set; }

        /// <summary>
        /// Gets or sets the address delivery zip code.
        /// </summary>
        /// <value>
        /// The address delivery zip code.
        /// </value>
        public string AddressDeliveryZipCode { get; set; }

        /// <summary>
        /// Gets or sets the address delivery country identifier.
        /// </summary>
        /// <value>
        /// The address delivery country identifier.
        /// </value>
        public string AddressDeliveryCountryId { get; set; }

        /// <summary>
        /// Gets or sets the address delivery address information.
        /// </summary>
        /// <value>
        /// The address delivery address information.
        /// </value>
        public string AddressDeliveryAddressInfo { get; set; }

        /// <summary>
        /// Gets or sets the local team.
        /// </summary>
        /// <value>
        /// The local team.
        /// </value>
        public string LocalTeam { get; set; }

        /// <summary>
        /// Gets or sets the representative identifier.
        /// </summary>
        /// <value>
        /// The representative identifier.
        /// </value>
        public int? RepresentativeId { get; set; }

        /// <summary>
        /// Gets or sets the equipment identifier.
        /// </summary>
        /// <value>
        /// The equipment identifier.
        /// </value>
        public int? EquipmentId { get; set; }

        /// <summary>
        /// Gets or sets the type of the sub.
        /// </summary>
        /// <value>
        /// The type of the sub.
        /// </value>
        public int SubType { get; set; }

        /// <summary>
        /// Gets or sets the state of the internal.
        /// </summary>
        /// <value>
        /// The state of the internal.
        /// </value>
        public int InternalState { get; set; }

        /// <summary>
        /// Gets or sets the wage order booking.
        /// </summary>
        /// <value>
        /// The wage order booking.
        /// </value>
        public int WageOrderBooking { get; set; }

        /// <summary>
        /// Gets or sets the wage staff booking.
        /// </summary>
        /// <value>
        /// The wage staff booking.
        /// </value>
        public int WageStaffBooking { get; set; }

        /// <summary>
        /// Gets or sets the type of the wage.
        /// </summary>
        /// <value>
        /// The type of the wage.
        /// </value>
        public int? WageTypeDefault { get; set; }

        /// <summary>
        /// Gets or sets the wage group identifier1 identifier.
        /// </summary>
        /// <value>
        /// The wage group identifier1 identifier.
        /// </value>
        public int? WageGroupId1Default { get; set; }

        /// <summary>
        /// Gets or sets the wage group identifier2 default.
        /// </summary>
        /// <value>
        /// The wage group identifier2 default.
        /// </value>
        public int? WageGroupId2Default { get; set; }

        /// <summary>
        /// Gets or sets the wage group identifier3 default.
        /// </summary>
        /// <value>
        /// The wage group identifier3 default.
        /// </value>
        public int? WageGroupId3Default { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is favorite.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is favorite; otherwise, <c>false</c>.
        /// </value>
        public bool IsFavorite { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is valid.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </value>
        public bool Valid { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is visible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is visible; otherwise, <c>false</c>.
        /// </value>
        public bool Visible { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is deleted.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is deleted; otherwise, <c>false</c>.
        /// </value>
        public bool Deleted { get; set; }

        /// <summary>
        /// Gets or sets the barcode.
        /// </summary>
        /// <value>
        /// The barcode.
        /// </value>
        public string Barcode { get; set; }

        /// <summary>
        /// Gets or sets the equipment event identifier.
        /// </summary>
        /// <value>
        /// The equipment event identifier.
        /// </value>
        public int? EquipmentEventId { get; set; }

        /// <summary>
        /// Gets or sets the customer order number.
        /// </summary>
        /// <value>
        /// The customer order number.
        /// </value>
        public string CustomerOrderNumber { get; set; }

        /// <summary>
        /// Gets or sets the customer order date.
        /// </summary>
        /// <value>
        /// The customer order date.
        /// </value>
        public DateTime? CustomerOrderDate { get; set; }

        /// <summary>
        /// Gets or sets the customer sign.
        /// </summary>
        /// <value>
        /// The customer sign.
        /// </value>
        public string CustomerSign { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the order information.
        /// </summary>
        /// <value>
        /// The order information.
        /// </value>
        [Ignore]
        public string OrderInfo { get; set; }

        /// <summary>
        /// Gets or sets the order description.
        /// </summary>
        /// <value>
        /// The order description.
        /// </value>
        [Ignore]
        public string OrderDescription { get; set; }

        /// <summary>
        /// Gets or sets the wage.
        /// </summary>
        /// <value>
        /// The wage.
        /// </value>
        [Ignore]
        public Wage Wage { get; set; }

        /// <summary>
        /// Gets or sets the mod time.
        /// </summary>
        /// <value>
        /// The mod time.
        /// </value>
        public DateTime? ModTime { get; set; }

        /// <summary>
        /// Gets or sets the mod user identifier.
        /// </summary>
        /// <value>
        /// The mod user identifier.
        /// </value>
        public int ModUserId { get; set; }

        /// <summary>
        /// Local modification time, kept beside the server ModTime. The two can differ until the
        /// next sync.
        /// </summary>
        public DateTime? ModTimeLocal { get; set; }
    }

}
