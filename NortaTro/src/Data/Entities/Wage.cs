/*
 * Maps one row of the Wages table: a single booking with its staff member, wage type, amounts in
 * plain, proofed and order variants, costs and prices, order and reference links, a time range,
 * sync data and local timestamps. Two string properties marked Ignore are left out of the table
 * and exist only on the object. IsEditable starts false on every new instance, and the other flags
 * start at their type defaults.
 */
using System;
using SQLite;

namespace NortaTro.Data.Entities
{
    [Table("Wages")]
    public class Wage : IEntityWithIdAndGarrilixId
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int GarrilixId { get; set; }
        public int ClientId { get; set; }
        public DateTime? Date { get; set; }
        /// <summary>
        /// StaffId is nullable while GarrilixStaffId is not, so a booking may carry only the office
        /// staff id.
        /// </summary>
        public int? StaffId { get; set; }
        public int GarrilixStaffId { get; set; }
        public int WageTypeId { get; set; }
        /// <summary>
        /// Amount, Costs and Price each have a Proofed twin, and Amount also an Order variant; all
        /// are nullable decimals, so a missing value is null rather than 0.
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
        public int? OrderId { get; set; }
        public string OrderName { get; set; }
        public string OrderNumber { get; set; }
        public string OrderSubject { get; set; }
        public int? GarrilixOrderId { get; set; }
        public int? ParentId { get; set; }
        public DateTime? ExportDate { get; set; }
        public int? ProofedId { get; set; }
        public int? Kind { get; set; }
        public int? AppointmentId { get; set; }
        public int? AvbId { get; set; }
        public int? OrderPositionId { get; set; }
        public int? DeliverynoteId { get; set; }
        public int? EquipmentId { get; set; }
        public int? GroupId1 { get; set; }
        public int? GroupId2 { get; set; }
        public int? GroupId3 { get; set; }
        public string ReferenceId1 { get; set; }
        public string ReferenceId2 { get; set; }
        public string ReferenceId3 { get; set; }
        /// <summary>
        /// TimeFrom and TimeTo hold times of day as TimeSpan, while TimeFromDate and TimeToDate
        /// hold full DateTime values; both pairs are nullable and nothing in this class keeps them
        /// in step.
        /// </summary>
        public TimeSpan? TimeFrom { get; set; }
        public TimeSpan? TimeTo { get; set; }
        public DateTime? TimeFromDate { get; set; }
        public DateTime? TimeToDate { get; set; }
        public string ForeignId { get; set; }
        public int? WageAccountId { get; set; }
        public int? WageAccountTypeId { get; set; }
        public bool Valid { get; set; }
        public bool Visible { get; set; }
        public string BookingInfo { get; set; }
        public string UsedRules { get; set; }
        public DateTime? Created { get; set; }
        public int CreateUserId { get; set; }
        public DateTime? ModTime { get; set; }
        public int ModUserId { get; set; }
        public string WageIdClient { get; set; }
        /// <summary>
        /// SyncDate and TransferStackId are non-nullable, so a row where they were never set
        /// carries DateTime.MinValue and 0.
        /// </summary>
        public DateTime SyncDate { get; set; }
        public int TransferStackId { get; set; }
        public bool Billable { get; set; }
        public bool AfterEffort { get; set; }
        public int? OrderPartGroupId { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Ignore keeps DateString and TimeFromString out of the Wages table, so their values are
        /// lost when a row is saved and read back.
        /// </summary>
        [Ignore]
        public string DateString { get; set; }

        [Ignore]
        public string TimeFromString { get; set; }

        public bool IsReadOnly { get; set; }

        public bool IsEditable { get; set; } = false;

        public int? WageIdEndBooking { get; set; }
        public int? OrderIdEndBooking { get; set; }

        //Local time
        public DateTime? CreatedLocal { get; set; }
        public DateTime? ModTimeLocal { get; set; }

    }
}
