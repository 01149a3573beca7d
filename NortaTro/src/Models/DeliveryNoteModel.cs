/*
 * Moves a delivery note header between three shapes: the local DeliveryNote entity, this bindable
 * model, and the server record met during down-sync. ConvertFromEntity copies a stored row onto
 * the model, and its overload also adds the order number and a count of sent e-mails.
 * ConvertToEntityFromSync goes the other way: it puts server ids into the Garrilix columns and
 * resolves local order and staff ids through the database service. Signing, activity state, mail
 * state and the mail count raise change notifications, and a notified GarrilixId change also
 * refreshes the sync icon.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Data;
using NortaTro.Services.Database;

namespace NortaTro.Models
{
    /// <summary>
    /// Delivery note header with its positions (as entities). Edited and listed in the app, sent
    /// to the server with PostData and received from it during sync. In a model from the server
    /// OrderId, CreateUserId and ModUserId are server ids; in a model made from a local entity they
    /// are local ids and GarrilixOrderId holds the server order id.
    /// </summary>
    public class DeliveryNoteModel : TransferModelBase, INotifyPropertyChanged, IModelForSyncDown, IModelForActivity
    {
        /// <summary>
        /// Backing fields for the four properties whose setters raise PropertyChanged; all other
        /// properties here are auto-properties that notify nothing.
        /// </summary>
        private bool _isSigned;
        private LocalActivityState _activityState;
        private LocalActivityState _mailState;
        private int _mailCount;

        public DeliveryNoteModel()
        {
            // Starts as an empty list, so callers can add to it without a null check; neither
            // conversion method in this class fills it or reads it.
            Positions = new List<DeliveryNotePos>();
            // The sync icon follows the server id.
            PropertyChanged += (sender, e) =>
            {
                // Listens to this model's own notifications. A GarrilixId change, for example from
                // 0 to a new server id, is passed on as SyncStateIcon, so the bound check mark
                // appears without the view having to re-read the model.
                if (e.PropertyName == nameof(GarrilixId))
                {
                    OnPropertyChanged("SyncStateIcon");
                }
            };
        }

        public string ForeignId { get; set; }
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
        public DateTime? Date { get; set; }
        public int State { get; set; }
        public int OrderId { get; set; }
        public int GarrilixOrderId { get; set; }
        /// <summary>
        /// Document number of the order; sent to the server and shown in the list.
        /// </summary>
        public string OrderNumber { get; set; }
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
        public string AddressDeliveryCountryId { get; set; }
        public string AddressDeliveryAddressInfo { get; set; }
        public int? RepresentativeId { get; set; }
        public int? EquipmentId { get; set; }
        public int SubType { get; set; }
        public int? EquipmentEventId { get; set; }
        public bool Visible { get; set; }
        public bool Valid { get; set; }
        public bool Deleted { get; set; }
        public DateTime Created { get; set; }
        public int CreateUserId { get; set; }
        /// <summary>
        /// Filled only by ConvertFromEntity. ConvertToEntityFromSync ignores this property and
        /// takes the server id from CreateUserId instead.
        /// </summary>
        public int CreateGarrilixUserId { get; set; }
        public DateTime? ModTime { get; set; }
        public int ModUserId { get; set; }
        /// <summary>
        /// As with CreateGarrilixUserId, this is read only when loading from a local entity; the
        /// sync conversion uses ModUserId.
        /// </summary>
        public int ModGarrilixUserId { get; set; }
        /// <summary>
        /// Copied from the entity, but ConvertToEntityFromSync does not write it, so a synced
        /// entity leaves it unset.
        /// </summary>
        public DateTime? CreatedLocal { get; set; }
        /// <summary>
        /// Local id of the note, sent to the server so it can tell which device record it came from.
        /// </summary>
        public int DeliveryNoteIdClient { get; set; }

        /// <summary>
        /// Neither loaded by ConvertFromEntity nor passed on by ConvertToEntityFromSync; whoever
        /// needs the positions must fill this list.
        /// </summary>
        public List<DeliveryNotePos> Positions { get; set; }

        public bool IsSigned
        {
            get => _isSigned;
            set
            {
                // The equality guard stops repeated assignments, such as reloading the same
                // entity, from raising PropertyChanged; the three properties below use the same
                // pattern.
                if (_isSigned != value)
                {
                    _isSigned = value;
                    OnPropertyChanged("IsSigned");
                }
            }
        }

        /// <summary>
        /// Set from the stored entity in ConvertFromEntity. ConvertToEntityFromSync does not write
        /// it, so the entity it builds leaves the state unset.
        /// </summary>
        public LocalActivityState ActivityState
        {
            get => _activityState;
            set
            {
                if (_activityState != value)
                {
                    _activityState = value;
                    OnPropertyChanged("ActivityState");
                }
            }
        }

        /// <summary>
        /// Handled the same way as ActivityState: loaded from the entity, notified on change, and
        /// left out of the sync conversion.
        /// </summary>
        public LocalActivityState MailState
        {
            get => _mailState;
            set
            {
                if (_mailState != value)
                {
                    _mailState = value;
                    OnPropertyChanged("MailState");
                }
            }
        }

        /// <summary>
        /// Number of e-mails sent with this note; filled by ConvertFromEntity when an e-mail data
        /// service is given.
        /// </summary>
        public int MailCount
        {
            get => _mailCount;
            set
            {
                if (_mailCount != value)
                {
                    _mailCount = value;
                    OnPropertyChanged("MailCount");
                }
            }
        }

        /// <summary>
        /// FontAwesome check mark once the note has a server id, empty before.
        /// </summary>
        public string SyncStateIcon => GarrilixId > 0 ? "\uF00C" : string.Empty;

        /// <summary>
        /// Fills this model from a stored note and returns it. Positions are not loaded here.
        /// </summary>
        public async Task<DeliveryNoteModel> ConvertFromEntity(DeliveryNote entity)
        {
            // A plain field-by-field copy onto this instance; it awaits nothing, so the returned
            // task is already complete. OrderNumber, MailCount and Positions keep their current
            // values, which for a freshly constructed model are null, 0 and an empty list.
            Id = entity.Id;
            // GarrilixId 0 means the note has no server id yet; SyncStateIcon then stays empty and
            // the overload below skips the e-mail lookup.
            GarrilixId = entity.GarrilixId;
            ClientId = entity.ClientId;
            DocumentNumber = entity.DocumentNumber;
            ForeignId = entity.ForeignId;
            DebitorId = entity.DebitorId;
            Name1 = entity.Name1;
            Name2 = entity.Name2;
            Name3 = entity.Name3;
            Street = entity.Street;
            Location = entity.Location;
            ZipCode = entity.ZipCode;
            CountryId = entity.CountryId;
            AddressInfo = entity.AddressInfo;
            Subject = entity.Subject;
            HeaderText = entity.HeaderText;
            FooterText = entity.FooterText;
            InfoConstruction = entity.InfoConstruction;
            Info = entity.Info;
            Date = entity.Date;
            State = entity.State;
            OrderId = entity.OrderId;
            GarrilixOrderId = entity.GarrilixOrderId;
            DepartmentId = entity.DepartmentId;
            CostCenterId = entity.CostCenterId;
            DocumentHeaderGroup1Id = entity.DocumentHeaderGroup1Id;
            DocumentHeaderGroup2Id = entity.DocumentHeaderGroup2Id;
            DocumentHeaderGroup3Id = entity.DocumentHeaderGroup3Id;
            DocumentHeaderGroup4Id = entity.DocumentHeaderGroup4Id;
            ZoneId = entity.ZoneId;
            AddressDeliveryId = entity.AddressDeliveryId;
            AddressDeliveryName1 = entity.AddressDeliveryName1;
            AddressDeliveryName2 = entity.AddressDeliveryName2;
            AddressDeliveryName3 = entity.AddressDeliveryName3;
            AddressDeliveryStreet = entity.AddressDeliveryStreet;
            AddressDeliveryLocation = entity.AddressDeliveryLocation;
            AddressDeliveryZipCode = entity.AddressDeliveryZipCode;
            AddressDeliveryCountryId = entity.AddressDeliveryCountryId;
            AddressDeliveryAddressInfo = entity.AddressDeliveryAddressInfo;
            RepresentativeId = entity.RepresentativeId;
            EquipmentId = entity.EquipmentId;
            SubType = entity.SubType;
            EquipmentEventId = entity.EquipmentEventId;
            Visible = entity.Visible;
            Valid = entity.Valid;
            Deleted = entity.Deleted;
            Created = entity.Created;
            CreateUserId = entity.CreateUserId;
            CreateGarrilixUserId = entity.CreateGarrilixUserId;
            ModTime = entity.ModTime;
            ModUserId = entity.ModUserId;
            ModGarrilixUserId = entity.ModGarrilixUserId;
            CreatedLocal = entity.CreatedLocal;
            // These three go through notifying setters, so a bound row picks up a changed signing,
            // activity or mail state when an existing model is refilled.
            IsSigned = entity.IsSigned;
            ActivityState = entity.ActivityState;
            MailState = entity.MailState;

            // Returning the same instance lets callers write await new
            // DeliveryNoteModel().ConvertFromEntity(entity) and use the result directly.
            return this;
        }

        /// <summary>
        /// As ConvertFromEntity(entity), and additionally sets the order number shown with the note
        /// and counts the e-mails sent with it.
        /// </summary>
        public async Task<DeliveryNoteModel> ConvertFromEntity(DeliveryNote entity, string orderNumber, EmailDataService emailDataService)
        {
            // The base copy runs first so that GarrilixId is set before the e-mail count depends
            // on it.
            await ConvertFromEntity(entity);
            // The order number comes from the caller, because the entity conversion above leaves
            // it untouched.
            OrderNumber = orderNumber;

            // E-mails are looked up by server id, so a note still at GarrilixId 0, or a call with
            // a null service, keeps MailCount unchanged (0 on a new model).
            if (emailDataService != null && GarrilixId > 0)
            {
                var emails = await emailDataService.GetEmailsToDocument(GarrilixId, BaseDocumentType.DeliveryNote);
                // A null result counts as 0; a returned list of three e-mails gives MailCount 3
                // and raises a MailCount change.
                MailCount = emails != null ? emails.Count : 0;
            }

            return this;
        }

        /// <summary>
        /// Builds the local note the way SyncUpdateDeliveryNote updates one: the server order id
        /// goes into GarrilixOrderId, the server user ids into the Garrilix user columns, and the
        /// local ids are looked up from them (0 when not stored locally).
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            // The server's Id becomes the entity's GarrilixId, and the local Id is left unset.
            // IsSigned, ActivityState, MailState, CreatedLocal and OrderNumber are not written,
            // and SyncDate stamps the time of conversion in local time.
            var deliveryNote = new DeliveryNote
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
                Date = Date,
                State = State,
                GarrilixOrderId = OrderId,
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
                SubType = SubType,
                EquipmentEventId = EquipmentEventId,
                Valid = Valid,
                Visible = Visible,
                Deleted = Deleted,
                Created = Created,
                CreateGarrilixUserId = CreateUserId,
                ModTime = ModTime,
                ModGarrilixUserId = ModUserId,
                SyncDate = DateTime.Now
            };

            // Resolves the local order by server id. If server order 812 is stored locally as row
            // 5, OrderId becomes 5; if it is not stored yet, OrderId is 0, so the order must
            // already be synced for the link to hold.
            var order = await dbService.GetItemByGarrilixIdAsync<Order>(deliveryNote.GarrilixOrderId);
            deliveryNote.OrderId = order != null ? order.Id : 0;

            // The creator and the last editor are resolved the same way against Staff, each
            // falling back to 0 when the server user id has no local row.
            var createStaff = await dbService.GetItemByGarrilixIdAsync<Staff>(deliveryNote.CreateGarrilixUserId);
            deliveryNote.CreateUserId = createStaff != null ? createStaff.Id : 0;

            var modStaff = await dbService.GetItemByGarrilixIdAsync<Staff>(deliveryNote.ModGarrilixUserId);
            deliveryNote.ModUserId = modStaff != null ? modStaff.Id : 0;

            // The method's signature types the result as object; the value is a DeliveryNote.
            return deliveryNote;
        }
    }
}
