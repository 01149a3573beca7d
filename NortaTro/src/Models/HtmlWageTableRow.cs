/*
 * Holds one wage row for an HTML table. It is a struct, so assigning or reading it from a
 * collection copies every field. Changing such a copy does not change the stored row.
 */
using System;

namespace NortaTro.Models
{
    public struct HtmlWageTableRow
    {
        public string Amount { get; set; }
        public DateTime? Date { get; set; }
        public string StaffTypeName { get; set; }
        public string StaffName { get; set; }
        public string StaffNumber { get; set; }
        public TimeSpan? TimeFrom { get; set; }
        public TimeSpan? TimeTo { get; set; }
        public string Description { get; set; }
        public string DescriptionOrder { get; set; }
        public string Info { get; set; }
        public string InfoOrder { get; set; }
        public bool? AfterEffort { get; set; }
        public bool? WageTypeAddToHours { get; set; }
        public int? WageTypeGarrilixId { get; set; }
        public string WageTypeName { get; set; }
        public string WageTypeDescription { get; set; }
        public decimal? AmountOrder { get; set; }
        public int? WageTypeKind { get; set; }

    }
}
