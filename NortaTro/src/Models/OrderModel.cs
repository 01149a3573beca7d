/*
 * Represents an order both as received from the server and as shown in the order lists.
 * ConvertToEntityFromSync maps a received model to a new Order entity, storing the server Id as
 * GarrilixId. ConvertFromEntity maps a stored Order back to a fresh model, carrying both the local
 * and the server id. Both converters copy the same data fields. The display properties compute
 * their text, glyph or color from those fields on every read, and only IsFavorite and the
 * LocalExisting* flags notify bindings when they change.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;
using Xamarin.Forms;

namespace NortaTro.Models
{
    /// <summary>
    /// Order as received from the server and as shown in the order lists. The LocalExisting*
    /// flags and IsFavorite raise PropertyChanged; the display texts are computed from the fields.
    /// </summary>
    public class OrderModel : TransferModelBase, IModelForSyncDown
    {
        /// <summary>
        /// These fields back the only properties here that raise PropertyChanged; every other
        /// property is a plain auto-property or is computed on each read.
        /// </summary>
        private bool _isFavorite;
        private bool _localExistingDeliveryNotes;
        private bool _localExistingProofsOfPerformance;
        private bool _localExistingDocus;
        private bool _localExistingOrderPartialGroups;

        #region Properties
        /// <summary>
        /// Id, GarrilixId, ClientId and DocumentNumber are not declared in this class; the
        /// converters below use them as members inherited from TransferModelBase.
        /// </summary>
        public int ForeignId { get; set; }
        public int DebitorId { get; set; }
        public string Name1 { get; set; }
        public string Name2 { get; set; }
        public string Name3 { get; set; }
        public string Street { get; set; }
        public string Location { get; set; }
        public string ZipCode { get; set; }
        public int? CountryId { get; set; }
        public string AddressInfo { get; set; }
        public string Subject { get; set; }
        public string HeaderText { get; set; }
        public string FooterText { get; set; }
        public string InfoConstruction { get; set; }
        public string Info { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Only Date feeds a display text (DateString); DateStart and DateEnd are carried through
        /// both converters but are not shown by any property here.
        /// </summary>
        public DateTime? Date { get; set; }
        public DateTime? DateStart { get; set; }
        public DateTime? DateEnd { get; set; }
        /// <summary>
        /// State holds an OrderState value as an int; OrderStateString casts it back to the enum to
        /// name it.
        /// </summary>
        public int State { get; set; }
        public DateTime? DateBookingEnd { get; set; }
        public int? DepartmentId { get; set; }
        public int? CostCenterId { get; set; }
        public int? DocumentHeaderGroup1Id { get; set; }
        public int? DocumentHeaderGroup2Id { get; set; }
        public int? DocumentHeaderGroup3Id { get; set; }
        public int? DocumentHeaderGroup4Id { get; set; }
        public int? ZoneId { get; set; }
        public int? AddressDeliveryId { get; set; }
        public string AddressDeliveryName1 { get; set; }
        public string AddressDeliveryName2 { get; set; }
        public string AddressDeliveryName3 { get; set; }
        public string AddressDeliveryStreet { get; set; }
        public string AddressDeliveryLocation { get; set; }
        public string AddressDeliveryZipCode { get; set; }
        /// <summary>
        /// Unlike CountryId this is a string; both converters copy it as text, and none of the
        /// address texts use it.
        /// </summary>
        public string AddressDeliveryCountryId { get; set; }
        public string AddressDeliveryAddressInfo { get; set; }
        public int? RepresentativeId { get; set; }
        public int? EquipmentId { get; set; }
        public int? EquipmentEventId { get; set; }
        /// <summary>
        /// OrderTypeName, IsServiceOrder and SubTypeIcon all read the kind of order from this plain
        /// int.
        /// </summary>
        public int SubType { get; set; }
        public int InternalState { get; set; }
        public int WageOrderBooking { get; set; }
        public int WageStaffBooking { get; set; }
        public int? WageTypeDefault { get; set; }
        public int? WageGroupId1Default { get; set; }
        public int? WageGroupId2Default { get; set; }
        public int? WageGroupId3Default { get; set; }
        public string Barcode { get; set; }
        public string CustomerOrderNumber { get; set; }
        public DateTime? CustomerOrderDate { get; set; }
        public string CustomerSign { get; set; }
        public bool Valid { get; set; }
        public bool Visible { get; set; }

        public bool IsFavorite
        {
            get => _isFavorite;
            set
            {
                if (_isFavorite != value)
                {
                    _isFavorite = value;
                    OnPropertyChanged("IsFavorite");
                    // FavoriteIconColor has no setter and is derived from IsFavorite, so its
                    // change is raised here too. Without it, toggling the favorite would leave the
                    // icon color unchanged on screen.
                    OnPropertyChanged("FavoriteIconColor");
                }
            }
        }

        /// <summary>
        /// True when a delivery note for this order is stored locally.
        /// </summary>
        public bool LocalExistingDeliveryNotes
        {
            get => _localExistingDeliveryNotes;
            set
            {
                if (_localExistingDeliveryNotes != value)
                {
                    _localExistingDeliveryNotes = value;
                    OnPropertyChanged("LocalExistingDeliveryNotes");
                }
            }
        }

        public bool LocalExistingProofsOfPerformance
        {
            get => _localExistingProofsOfPerformance;
            set
            {
                if (_localExistingProofsOfPerformance != value)
                {
                    _localExistingProofsOfPerformance = value;
                    OnPropertyChanged("LocalExistingProofsOfPerformance");
                }
            }
        }

        public bool LocalExistingDocus
        {
            get => _localExistingDocus;
            set
            {
                if (_localExistingDocus != value)
                {
                    _localExistingDocus = value;
                    OnPropertyChanged("LocalExistingDocus");
                }
            }
        }

        public bool LocalExistingOrderPartialGroups
        {
            get => _localExistingOrderPartialGroups;
            set
            {
                if (_localExistingOrderPartialGroups != value)
                {
                    _localExistingOrderPartialGroups = value;
                    OnPropertyChanged("LocalExistingOrderPartialGroups");
                }
            }
        }
        #endregion

        #region Display
        /// <summary>
        /// German name of State (OrderState).
        /// </summary>
        public string OrderStateString
        {
            get
            {
                // Casting an int to an enum never throws, so any value outside the four listed
                // cases reaches default and yields an empty string.
                switch ((OrderState)State)
                {
                    case OrderState.ToDo:
                        return "offen";
                    case OrderState.Local_edit:
                        return "in Bearbeitung";
                    case OrderState.Completed:
                        return "erledigt";
                    case OrderState.Canceled:
                        return "storniert";
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// OrderDescription and OrderInfo expose Subject and Info under display names; like the
        /// other display properties they raise no change event of their own.
        /// </summary>
        public string OrderDescription => Subject;

        public string OrderInfo => Info;

        /// <summary>
        /// Order date, e.g. "03.06.2024"; empty without a date.
        /// </summary>
        public string DateString => Date?.ToString("dd.MM.yyyy") ?? string.Empty;

        /// <summary>
        /// German name of SubType: 1 order, 2 service, 3 production.
        /// </summary>
        public string OrderTypeName => SubType == 1 ? "Auftrag" : SubType == 2 ? "Service" : SubType == 3 ? "Produktion" : string.Empty;

        /// <summary>
        /// This is true exactly when OrderTypeName gives "Service".
        /// </summary>
        public bool IsServiceOrder => SubType == 2;

        /// <summary>
        /// Font Awesome glyph for SubType: 1 order (briefcase), 2 service (wrench), 3 production
        /// (industry); empty for any other value.
        /// </summary>
        public string SubTypeIcon
        {
            get
            {
                // This switches on the raw int, so any SubType other than 1, 2 and 3, including 0,
                // gives an empty string.
                switch (SubType)
                {
                    case 1:
                        return "\uf0b1";
                    case 2:
                        return "\uf0ad";
                    case 3:
                        return "\uf275";
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// The color is recomputed on every read, for example Gold when IsFavorite is true and
        /// LightGray when it is false; the IsFavorite setter raises its change.
        /// </summary>
        public Color FavoriteIconColor => IsFavorite ? Color.Gold : Color.LightGray;

        /// <summary>
        /// Billing address, one part a line; empty parts are left out.
        /// </summary>
        public string AddressTextBlock => JoinParts("\n", Name1, Name2, Name3, Street, JoinParts(" ", ZipCode, Location));

        /// <summary>
        /// Delivery address, one part a line; empty parts are left out.
        /// </summary>
        public string AddressDeliveryTextBlock => JoinParts("\n", AddressDeliveryName1, AddressDeliveryName2, AddressDeliveryName3, AddressDeliveryStreet, JoinParts(" ", AddressDeliveryZipCode, AddressDeliveryLocation));

        /// <summary>
        /// Street, zip code and town of the delivery address on one line, e.g. "Hauptstr. 1, 12345
        /// Musterstadt"; the billing address is used when the order has no delivery street or town.
        /// </summary>
        public string AddressDeliveryTextLine
        {
            get
            {
                // Whitespace-only values count as missing. A delivery address with a blank street
                // and town but zip "12345" is therefore ignored, and the billing street, zip and
                // town are shown instead.
                if (!string.IsNullOrWhiteSpace(AddressDeliveryStreet) || !string.IsNullOrWhiteSpace(AddressDeliveryLocation))
                {
                    // Zip and town are first joined with a space, then joined to the street with a
                    // comma and a space. For street "Hauptstr. 1", an empty zip and town
                    // "Musterstadt" the line is "Hauptstr. 1, Musterstadt".
                    return JoinParts(", ", AddressDeliveryStreet, JoinParts(" ", AddressDeliveryZipCode, AddressDeliveryLocation));
                }
                // The billing fallback uses the same layout and is itself the empty string when
                // the order has no street, zip or town.
                return JoinParts(", ", Street, JoinParts(" ", ZipCode, Location));
            }
        }

        /// <summary>
        /// The address texts all go through this helper so that missing parts leave no stray
        /// separators. When zip and town are both blank, the inner call returns an empty string,
        /// which the outer call then leaves out as well.
        /// </summary>
        private static string JoinParts(string separator, params string[] parts)
        {
            // Null, empty and whitespace-only parts are skipped and the rest are trimmed before
            // joining. For ("\n", " Hall 3 ", null, "Weg 2") the result is "Hall 3\nWeg 2"; with
            // no usable part it is the empty string, never null.
            return string.Join(separator, parts.Where(i => !string.IsNullOrWhiteSpace(i)).Select(i => i.Trim()));
        }
        #endregion

        #region Methods
        /// <summary>
        /// Builds a new model from the stored order; Id is the local id, GarrilixId the server id.
        /// The LocalExisting* flags stay false.
        /// </summary>
        public OrderModel ConvertFromEntity(Order order)
        {
            // A null entity gives a null model, so callers must check the result before binding
            // it.
            if (order == null)
            {
                return null;
            }

            // A new model is returned rather than this instance being filled; nothing is read from
            // the object the method is called on. IsFavorite goes through its setter in the
            // initializer, but the new object has no subscribers yet, so nobody is notified.
            return new OrderModel
            {
                Id = order.Id,
                GarrilixId = order.GarrilixId,
                ClientId = order.ClientId,
                DocumentNumber = order.DocumentNumber,
                ForeignId = order.ForeignId,
                DebitorId = order.DebitorId,
                Name1 = order.Name1,
                Name2 = order.Name2,
                Name3 = order.Name3,
                Street = order.Street,
                Location = order.Location,
                ZipCode = order.ZipCode,
                CountryId = order.CountryId,
                AddressInfo = order.AddressInfo,
                Subject = order.Subject,
                HeaderText = order.HeaderText,
                FooterText = order.FooterText,
                InfoConstruction = order.InfoConstruction,
                Info = order.Info,
                Description = order.Description,
                Date = order.Date,
                DateStart = order.DateStart,
                DateEnd = order.DateEnd,
                State = order.State,
                DateBookingEnd = order.DateBookingEnd,
                DepartmentId = order.DepartmentId,
                CostCenterId = order.CostCenterId,
                DocumentHeaderGroup1Id = order.DocumentHeaderGroup1Id,
                DocumentHeaderGroup2Id = order.DocumentHeaderGroup2Id,
                DocumentHeaderGroup3Id = order.DocumentHeaderGroup3Id,
                DocumentHeaderGroup4Id = order.DocumentHeaderGroup4Id,
                ZoneId = order.ZoneId,
                AddressDeliveryId = order.AddressDeliveryId,
                AddressDeliveryName1 = order.AddressDeliveryName1,
                AddressDeliveryName2 = order.AddressDeliveryName2,
                AddressDeliveryName3 = order.AddressDeliveryName3,
                AddressDeliveryStreet = order.AddressDeliveryStreet,
                AddressDeliveryLocation = order.AddressDeliveryLocation,
                AddressDeliveryZipCode = order.AddressDeliveryZipCode,
                AddressDeliveryCountryId = order.AddressDeliveryCountryId,
                AddressDeliveryAddressInfo = order.AddressDeliveryAddressInfo,
                RepresentativeId = order.RepresentativeId,
                EquipmentId = order.EquipmentId,
                EquipmentEventId = order.EquipmentEventId,
                SubType = order.SubType,
                InternalState = order.InternalState,
                WageOrderBooking = order.WageOrderBooking,
                WageStaffBooking = order.WageStaffBooking,
                WageTypeDefault = order.WageTypeDefault,
                WageGroupId1Default = order.WageGroupId1Default,
                WageGroupId2Default = order.WageGroupId2Default,
                WageGroupId3Default = order.WageGroupId3Default,
                Barcode = order.Barcode,
                CustomerOrderNumber = order.CustomerOrderNumber,
                CustomerOrderDate = order.CustomerOrderDate,
                CustomerSign = order.CustomerSign,
                IsFavorite = order.IsFavorite,
                Valid = order.Valid,
                Visible = order.Visible
            };
        }

        /// <summary>
        /// Server Id becomes GarrilixId; the other fields are copied as in the update path.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            // The model's Id is the server id, so it becomes GarrilixId, and the entity's own Id
            // is not set here. No related rows are looked up: ids such as DepartmentId or
            // AddressDeliveryId are copied exactly as received.
            return new Order
            {
                GarrilixId = Id,
                ClientId = base.ClientId,
                DocumentNumber = DocumentNumber,
                ForeignId = ForeignId,
                DebitorId = DebitorId,
                Name1 = Name1,
                Name2 = Name2,
                Name3 = Name3,
                Street = Street,
                Location = Location,
                ZipCode = ZipCode,
                CountryId = CountryId,
                AddressInfo = AddressInfo,
                Subject = Subject,
                HeaderText = HeaderText,
                FooterText = FooterText,
                InfoConstruction = InfoConstruction,
                Info = Info,
                Description = Description,
                Date = Date,
                DateStart = DateStart,
                DateEnd = DateEnd,
                State = State,
                DateBookingEnd = DateBookingEnd,
                DepartmentId = DepartmentId,
                CostCenterId = CostCenterId,
                DocumentHeaderGroup1Id = DocumentHeaderGroup1Id,
                DocumentHeaderGroup2Id = DocumentHeaderGroup2Id,
                DocumentHeaderGroup3Id = DocumentHeaderGroup3Id,
                DocumentHeaderGroup4Id = DocumentHeaderGroup4Id,
                ZoneId = ZoneId,
                AddressDeliveryId = AddressDeliveryId,
                AddressDeliveryName1 = AddressDeliveryName1,
                AddressDeliveryName2 = AddressDeliveryName2,
                AddressDeliveryName3 = AddressDeliveryName3,
                AddressDeliveryStreet = AddressDeliveryStreet,
                AddressDeliveryLocation = AddressDeliveryLocation,
                AddressDeliveryZipCode = AddressDeliveryZipCode,
                AddressDeliveryCountryId = AddressDeliveryCountryId,
                AddressDeliveryAddressInfo = AddressDeliveryAddressInfo,
                RepresentativeId = RepresentativeId,
                EquipmentId = EquipmentId,
                EquipmentEventId = EquipmentEventId,
                SubType = SubType,
                InternalState = InternalState,
                WageOrderBooking = WageOrderBooking,
                WageStaffBooking = WageStaffBooking,
                WageTypeDefault = WageTypeDefault,
                WageGroupId1Default = WageGroupId1Default,
                WageGroupId2Default = WageGroupId2Default,
                WageGroupId3Default = WageGroupId3Default,
                Barcode = Barcode,
                CustomerOrderNumber = CustomerOrderNumber,
                CustomerOrderDate = CustomerOrderDate,
                CustomerSign = CustomerSign,
                IsFavorite = IsFavorite,
                Valid = Valid,
                Visible = Visible
            };
        }
        #endregion
    }
}
