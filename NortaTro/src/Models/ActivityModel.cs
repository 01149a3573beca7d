using System;
using NortaTro.Enums;

namespace NortaTro.Models
{
    /// <summary>
    /// Activity sent to /api/Activity. BaseDocumentId is the server id of the document and
    /// CreateUserId the server id of the staff member.
    /// </summary>
    public class ActivityModel : TransferModelBase
    {
        public DateTime? ActivityDate { get; set; }
        public TimeSpan ActivityTime { get; set; }
        public int ActivityTypeId { get; set; }
        public int Type { get; set; }
        public string Subject { get; set; }
        public string Info { get; set; }
        public int? BaseDocumentId { get; set; }
        public BaseDocumentType? BaseDocumentType { get; set; }
        public bool MainActivityToDocument { get; set; }
        public int? FromActivityId { get; set; }
        public int OrderGarrilixId { get; set; }
        public int CreateUserId { get; set; }
        public bool Valid { get; set; }
        public bool Visible { get; set; }
    }
}
