/*
 * Documentation record, mapped with SQLite attributes, implementing IEntityForActivity and
 * IEntityWithIdAndGarrilixId. It refers to its state, type, order, staff and parent record, each
 * through a local id paired with a GarrilixId. Like DeliveryNote, it carries MailState and
 * ActivityState as LocalActivityState values.
 */
using System;
using NortaTro.Enums;
using SQLite;

namespace NortaTro.Data.Entities
{
    [Table( "Docu" )]
    public class Docu : IEntityForActivity, IEntityWithIdAndGarrilixId
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int GarrilixId { get; set; }

        public int ClientId { get; set; }

        public string Number { get; set; }

        public int? DocuNumber { get; set; }

        public string Subject { get; set; }
        public string HeaderText { get; set; }
        public string Text { get; set; }
        public string FooterText { get; set; }

        public string Info { get; set; }

        public string Location { get; set; }

        /// <summary>
        /// The DocuState and Staff pairs are nullable, while the DocuType and Order pairs are not,
        /// so a record without a type or order holds 0 there unless it is set.
        /// </summary>
        public int? DocuStateId { get; set; }
        public int? GarrilixDocuStateId { get; set; }

        public int Prio { get; set; }

        public DateTime DocuDate { get; set; }

        /// <summary>
        /// Date and time of day are split: DocuDate is required, while DocuTime is optional and may
        /// be null.
        /// </summary>
        public TimeSpan? DocuTime { get; set; }

        public int DocuTypeId { get; set; }
        public int GarrilixDocuTypeId { get; set; }

        public int OrderId { get; set; }
        public int GarrilixOrderId { get; set; }

        public int? StaffId { get; set; }
        public int? GarrilixStaffId { get; set; }

        public string ForeignId { get; set; }

        public int? ParentId { get; set; }
        public int? GarrilixParentId { get; set; }

        public bool NewPage { get; set; }

        public bool Visible { get; set; }
        public bool Valid { get; set; }
        public bool Deleted { get; set; }

        public DateTime? Created { get; set; }
        public int CreateUserId { get; set; }
        public int GarrilixCreateUserId { get; set; }

        public DateTime? ModTime { get; set; }

        public LocalActivityState MailState { get; set; }
        public LocalActivityState ActivityState { get; set; }
    }
}
