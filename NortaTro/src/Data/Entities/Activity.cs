using System;
using NortaTro.Enums;
using SQLite;

namespace NortaTro.Data.Entities
{
    /// <summary>
    /// A locally recorded activity (e.g. a mail sent for a document). BaseDocumentId is the local
    /// id of the document, BaseDocumentGarrilixId its server id once known.
    /// </summary>
    [Table("Activities")]
    public class Activity : IEntityWithIdAndGarrilixId
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int GarrilixId { get; set; }
        public int ClientId { get; set; }
        public DateTime? ActivityDate { get; set; }
        public int ActivityTypeId { get; set; }
        public string ActivityTypeCode { get; set; }
        public int Type { get; set; }
        public string Subject { get; set; }
        public string Info { get; set; }
        public int? BaseDocumentId { get; set; }
        public int? BaseDocumentGarrilixId { get; set; }
        public BaseDocumentType? BaseDocumentType { get; set; }
        public bool MainActivityToDocument { get; set; }
        public int? FromActivityId { get; set; }
        public int GarrilixOrderId { get; set; }
        public int CreatedGarrilixStaffId { get; set; }
        public DateTime? CreatedLocal { get; set; }
        public bool Valid { get; set; }
        public bool Visible { get; set; }
    }
}
