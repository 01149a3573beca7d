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
    /// Proof of performance (Regiebericht) header with its positions and checklist values. Listed
    /// in the app, sent to the server with PostData and received from it during sync. In a model
    /// from the server OrderId and CreateUserId are server ids; in a model made from a local entity
    /// they are local ids and GarrilixOrderId holds the server order id.
    /// </summary>
    public class ProofOfPerformanceModel : TransferModelBase, INotifyPropertyChanged, IModelForSyncDown, IModelForActivity
    {
        private bool _isSigned;
        private LocalActivityState _activityState;
        private LocalActivityState _mailState;
        private int _mailCount;

        public ProofOfPerformanceModel()
        {
            Positions = new List<ProofOfPerformancePositionModel>();
            ChecklistAssigns = new List<ProofOfPerformanceChecklistAssignModel>();
            // The sync icon follows the server id.
            PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(GarrilixId))
                {
                    OnPropertyChanged("SyncStateIcon");
                }
            };
        }

        public string ForeignId { get; set; }
        public int? DebitorId { get; set; }
        public int OrderId { get; set; }
        public int GarrilixOrderId { get; set; }
        /// <summary>
        /// Document number of the order; sent to the server and shown in the list.
        /// </summary>
        public string OrderNumber { get; set; }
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
        public DateTime? Date { get; set; }
        public int State { get; set; }
        public int? DepartmentId { get; set; }
        public int? CostCenterId { get; set; }
        public int? AddressDeliveryId { get; set; }
        public string AddressDeliveryName1 { get; set; }
        public string AddressDeliveryName2 { get; set; }
        public string AddressDeliveryName3 { get; set; }
        public string AddressDeliveryStreet { get; set; }
        public string AddressDeliveryLocation { get; set; }
        public string AddressDeliveryZipCode { get; set; }
        public int? AddressDeliveryCountryId { get; set; }
        public string AddressDeliveryAddressInfo { get; set; }
        public bool Visible { get; set; }
        public bool Valid { get; set; }
        public bool Deleted { get; set; }
        public int CreateUserId { get; set; }
        public int CreateGarrilixUserId { get; set; }
        public int ModUserId { get; set; }
        public DateTime Created { get; set; }
        public DateTime? ModTime { get; set; }
        public int ModGarrilixUserId { get; set; }
        public DateTime? CreatedLocal { get; set; }
        /// <summary>
        /// Local id of the report, sent to the server so it can tell which device record it came
        /// from.
        /// </summary>
        public int ProofOfPerformanceIdClient { get; set; }

        public List<ProofOfPerformancePositionModel> Positions { get; set; }
        /// <summary>
        /// Number of positions, set when the list is loaded.
        /// </summary>
        public int PositionsCount { get; set; }
        public List<ProofOfPerformanceChecklistAssignModel> ChecklistAssigns { get; set; }

        public bool IsSigned
        {
            get => _isSigned;
            set
            {
                if (_isSigned != value)
                {
                    _isSigned = value;
                    OnPropertyChanged("IsSigned");
                }
            }
        }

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
        /// Number of e-mails sent with this report; filled by ConvertFromEntity when an e-mail data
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
        /// FontAwesome check mark once the report has a server id, empty before.
        /// </summary>
        public string SyncStateIcon => GarrilixId > 0 ? "\uF00C" : string.Empty;

        /// <summary>
        /// Fills this model from a stored report and returns it. Positions and checklist values
        /// are not loaded here. A report counts as signed when the entity says so or its State
        /// is 1, as in the e-mail screen.
        /// </summary>
        public async Task<ProofOfPerformanceModel> ConvertFromEntity(ProofOfPerformance entity)
        {
            Id = entity.Id;
            GarrilixId = entity.GarrilixId;
            ClientId = entity.ClientId;
            ForeignId = entity.ForeignId;
            DocumentNumber = entity.DocumentNumber;
            DebitorId = entity.DebitorId;
            OrderId = entity.OrderId;
            GarrilixOrderId = entity.GarrilixOrderId;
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
            Date = entity.Date;
            State = entity.State;
            DepartmentId = entity.DepartmentId;
            CostCenterId = entity.CostCenterId;
            AddressDeliveryId = entity.AddressDeliveryId;
            AddressDeliveryName1 = entity.AddressDeliveryName1;
            AddressDeliveryName2 = entity.AddressDeliveryName2;
            AddressDeliveryName3 = entity.AddressDeliveryName3;
            AddressDeliveryStreet = entity.AddressDeliveryStreet;
            AddressDeliveryLocation = entity.AddressDeliveryLocation;
            AddressDeliveryZipCode = entity.AddressDeliveryZipCode;
            AddressDeliveryCountryId = entity.AddressDeliveryCountryId;
            AddressDeliveryAddressInfo = entity.AddressDeliveryAddressInfo;
            Visible = entity.Visible;
            Valid = entity.Valid;
            Deleted = entity.Deleted;
            CreateUserId = entity.CreateUserId;
            CreateGarrilixUserId = entity.CreateGarrilixUserId;
            ModUserId = entity.ModUserId;
            Created = entity.Created;
            ModTime = entity.ModTime;
            ModGarrilixUserId = entity.ModGarrilixUserId;
            CreatedLocal = entity.CreatedLocal;
            IsSigned = entity.IsSigned || entity.State == 1;
            ActivityState = entity.ActivityState;
            MailState = entity.MailState;

            return this;
        }

        /// <summary>
        /// As ConvertFromEntity(entity), and additionally sets the order number shown with the
        /// report and counts the e-mails sent with it.
        /// </summary>
        public async Task<ProofOfPerformanceModel> ConvertFromEntity(ProofOfPerformance entity, string orderNumber, EmailDataService emailDataService)
        {
            await ConvertFromEntity(entity);
            OrderNumber = orderNumber;

            if (emailDataService != null && GarrilixId > 0)
            {
                var emails = await emailDataService.GetEmailsToDocument(GarrilixId, BaseDocumentType.ProofOfPerformance);
                MailCount = emails != null ? emails.Count : 0;
            }

            return this;
        }

        /// <summary>
        /// Builds the local report the way SyncUpdateProofOfPerformance updates one: the server
        /// order id goes into GarrilixOrderId, the server user ids into the Garrilix user columns,
        /// and the local ids are looked up from them (0 when not stored locally).
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            var proofOfPerformance = new ProofOfPerformance
            {
                GarrilixId = Id,
                ClientId = base.ClientId,
                ForeignId = ForeignId,
                DocumentNumber = DocumentNumber,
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
                Date = Date,
                State = State,
                DepartmentId = DepartmentId,
                CostCenterId = CostCenterId,
                GarrilixOrderId = OrderId,
                CreateGarrilixUserId = CreateUserId,
                AddressDeliveryId = AddressDeliveryId,
                AddressDeliveryName1 = AddressDeliveryName1,
                AddressDeliveryName2 = AddressDeliveryName2,
                AddressDeliveryName3 = AddressDeliveryName3,
                AddressDeliveryAddressInfo = AddressDeliveryAddressInfo,
                AddressDeliveryStreet = AddressDeliveryStreet,
                AddressDeliveryCountryId = AddressDeliveryCountryId,
                AddressDeliveryLocation = AddressDeliveryLocation,
                AddressDeliveryZipCode = AddressDeliveryZipCode,
                Valid = Valid,
                Visible = Visible,
                Deleted = Deleted,
                SyncDate = DateTime.Now,
                Created = Created,
                CreatedLocal = DateTime.Now,
                ModTime = ModTime,
                ModGarrilixUserId = ModGarrilixUserId,
                IsSigned = IsSigned
            };

            var createStaff = await dbService.GetItemByGarrilixIdAsync<Staff>(proofOfPerformance.CreateGarrilixUserId);
            if (createStaff != null)
            {
                proofOfPerformance.CreateUserId = createStaff.Id;
            }

            var modStaff = await dbService.GetItemByGarrilixIdAsync<Staff>(proofOfPerformance.ModGarrilixUserId);
            if (modStaff != null)
            {
                proofOfPerformance.ModUserId = modStaff.Id;
            }

            var order = await dbService.GetItemByGarrilixIdAsync<Order>(proofOfPerformance.GarrilixOrderId);
            if (order != null)
            {
                proofOfPerformance.OrderId = order.Id;
            }

            return proofOfPerformance;
        }
    }
}
