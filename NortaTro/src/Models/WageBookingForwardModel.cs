/*
 * Holds one wage booking record as a flat set of mutable auto-properties with no logic or
 * validation. It mixes stored booking fields with display values such as WageTypeName and
 * OrderSubject, which callers can set and read in any order.
 */
using System;

namespace NortaTro.Models
{
    public class WageBookingForwardModel
    {
        /// <summary>
        /// Non-nullable numbers such as TempId, Id and ClientId start at 0 when not set, so a 0
        /// cannot be told apart from an unassigned value.
        /// </summary>
        public int TempId { get; set; }
        public string BookingType { get; set; }
        public int TimeModelDayId { get; set; }
        public string TimeModelDayName { get; set; }
        public int Id { get; set; }
        public int ClientId { get; set; }
        public DateTime? Date { get; set; }
        public int? StaffId { get; set; }
        public int? WageTypeId { get; set; }
        /// <summary>
        /// Amounts, costs and prices are nullable, so null stays distinct from 0, and no link
        /// between a value and its Proofed or Order variant is enforced.
        /// </summary>
        public decimal? Amount { get; set; }
        public decimal? AmountProofed { get; set; }
        public decimal? AmountOrder { get; set; }
        public string Description { get; set; }
        public string DescriptionOrder { get; set; }
        public string Info { get; set; }
        public string InfoOrder { get; set; }
        public int? ArticleId { get; set; }
        public decimal? Costs { get; set; }
        public decimal? CostsProofed { get; set; }
        public decimal? Price { get; set; }
        public decimal? PriceProofed { get; set; }
        public string State { get; set; }
        public int? OrderId { get; set; }
        public int? ParentId { get; set; }
        public DateTime? ExportDate { get; set; }
        public int? ProofedId { get; set; }
        public int? Kind { get; set; }
        public int? AppointmentId { get; set; }
        public int? AvbId { get; set; }
        public int? OrderPositionId { get; set; }
        public int? DeliverynoteId { get; set; }
        public int? GroupId1 { get; set; }
        public int? GroupId2 { get; set; }
        public int? GroupId3 { get; set; }
        public string ReferenceId1 { get; set; }
        public string ReferenceId2 { get; set; }
        public string ReferenceId3 { get; set; }
        /// <summary>
        /// TimeFrom and TimeTo are independent, and nothing here checks that TimeTo comes after
        /// TimeFrom.
        /// </summary>
        public TimeSpan? TimeFrom { get; set; }
        public TimeSpan? TimeTo { get; set; }
        public string ForeignId { get; set; }
        public int? WageAccountId { get; set; }
        public int? WageAccountTypeId { get; set; }
        /// <summary>
        /// Valid and Visible are false on a new instance.
        /// </summary>
        public bool Valid { get; set; }
        public bool Visible { get; set; }
        public string BookingInfo { get; set; }
        public string UsedRules { get; set; }
        public DateTime? Created { get; set; }
        public int CreateUserId { get; set; }
        public DateTime? ModTime { get; set; }
        public int ModUserId { get; set; }
        public int Week { get; set; }
        /// <summary>
        /// Inside this class the name DayOfWeek means this string property, so the System.DayOfWeek
        /// enum must be written fully qualified here.
        /// </summary>
        public string DayOfWeek { get; set; }
        public string WageTypeName { get; set; }
        public string OrderDocumentOrderNumber { get; set; }
        public string OrderName1 { get; set; }
        public string OrderSubject { get; set; }
    }
}
