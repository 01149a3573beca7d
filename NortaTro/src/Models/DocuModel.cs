using System;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;

namespace NortaTro.Models
{
    /// <summary>
    /// A documentation record as exchanged with the server. In both directions the plain id
    /// fields (DocuStateId, DocuTypeId, OrderId, StaffId, ParentId, CreateUserId) carry server ids;
    /// the Garrilix* fields are only filled by callers that compare with a local Docu.
    /// </summary>
    public class DocuModel : TransferModelBase, IModelForSyncDown
    {
        /// <summary>
        /// Empty header, text and footer are stored as this placeholder, as SyncUpdateDocu does.
        /// </summary>
        private const string EmptyHtml = "<p></p>";

        public string Number { get; set; }
        public int? DocuNumber { get; set; }
        public string Subject { get; set; }
        public string HeaderText { get; set; }
        public string Text { get; set; }
        public string FooterText { get; set; }
        public string Info { get; set; }
        public string Location { get; set; }
        public int? DocuStateId { get; set; }
        public int? GarrilixDocuStateId { get; set; }
        public int Prio { get; set; }
        public DateTime DocuDate { get; set; }
        public TimeSpan? DocuTime { get; set; }
        public int DocuTypeId { get; set; }
        public int OrderId { get; set; }
        public int GarrilixOrderId { get; set; }
        public int? StaffId { get; set; }
        public int? GarrilixStaffId { get; set; }
        public int? ParentId { get; set; }
        public int? GarrilixParentId { get; set; }
        public bool NewPage { get; set; }
        public bool Visible { get; set; }
        public bool Valid { get; set; }
        public bool Deleted { get; set; }
        /// <summary>
        /// Tells the server to delete the document instead of saving it.
        /// </summary>
        public bool IsDelete { get; set; }
        public DateTime? Created { get; set; }
        public int CreateUserId { get; set; }
        public DateTime? ModTime { get; set; }

        /// <summary>
        /// Builds the local Docu the same way SyncUpdateDocu updates one: server ids go into the
        /// Garrilix columns and the local ids are looked up from them. A referenced row that is not
        /// stored locally leaves its local id unset.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            var docu = new Docu
            {
                GarrilixId = Id,
                ClientId = base.ClientId,
                Number = Number,
                DocuNumber = DocuNumber,
                Subject = Subject,
                HeaderText = String.IsNullOrEmpty(HeaderText) ? EmptyHtml : HeaderText,
                Text = String.IsNullOrEmpty(Text) ? EmptyHtml : Text,
                FooterText = String.IsNullOrEmpty(FooterText) ? EmptyHtml : FooterText,
                Info = Info,
                Location = Location,
                GarrilixDocuStateId = DocuStateId,
                Prio = Prio,
                DocuDate = DocuDate,
                DocuTime = DocuTime,
                GarrilixDocuTypeId = DocuTypeId,
                GarrilixOrderId = OrderId,
                GarrilixStaffId = StaffId,
                GarrilixCreateUserId = CreateUserId,
                GarrilixParentId = ParentId,
                NewPage = NewPage,
                Valid = Valid,
                Visible = Visible,
                Deleted = Deleted,
                Created = Created,
                ModTime = ModTime
            };

            if (docu.GarrilixDocuStateId.HasValue)
            {
                var docuState = await dbService.GetItemByGarrilixIdAsync<DocuState>(docu.GarrilixDocuStateId.Value);
                if (docuState != null)
                {
                    docu.DocuStateId = docuState.Id;
                }
            }

            var docuType = await dbService.GetItemByGarrilixIdAsync<DocuType>(docu.GarrilixDocuTypeId);
            if (docuType != null)
            {
                docu.DocuTypeId = docuType.Id;
            }

            var order = await dbService.GetItemByGarrilixIdAsync<Order>(docu.GarrilixOrderId);
            if (order != null)
            {
                docu.OrderId = order.Id;
            }

            if (docu.GarrilixStaffId.HasValue)
            {
                var staff = await dbService.GetItemByGarrilixIdAsync<Staff>(docu.GarrilixStaffId.Value);
                if (staff != null)
                {
                    docu.StaffId = staff.Id;
                }
            }

            var createUserStaff = await dbService.GetItemByGarrilixIdAsync<Staff>(docu.GarrilixCreateUserId);
            if (createUserStaff != null)
            {
                docu.CreateUserId = createUserStaff.Id;
            }

            if (docu.GarrilixParentId.HasValue)
            {
                var parentDocu = await dbService.GetItemByGarrilixIdAsync<Docu>(docu.GarrilixParentId.Value);
                if (parentDocu != null)
                {
                    docu.ParentId = parentDocu.Id;
                }
            }

            return docu;
        }
    }
}
