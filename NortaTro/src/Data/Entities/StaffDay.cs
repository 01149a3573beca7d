/*
 * Maps one row of the StaffDays table: a staff member's totals for a single Date, with target and
 * worked hours, twenty numbered account sums, proofing and booking-forward states, and audit
 * fields.
 */
using SQLite;
using System;

// ReSharper disable once CheckNamespace
namespace NortaTro.Data.Entities
{
    [Table("StaffDays")]
    public class StaffDay
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int GarrilixId { get; set; }
        public int ClientId { get; set; }
        /// <summary>
        /// StaffId points at the local Staffs.Id and GarrilixStaffId at the office id of the same
        /// person; both are stored so rows can be joined before and after sync.
        /// </summary>
        public int StaffId { get; set; }
        public int GarrilixStaffId { get; set; }
        public DateTime Date { get; set; }
        public DateTime? Done { get; set; }
        /// <summary>
        /// Proofed is an int here, while StaffMonth stores its Proofed as a bool, so the two cannot
        /// be copied across without conversion.
        /// </summary>
        public int Proofed { get; set; }
        public int? ProofedStaffId { get; set; }
        public int MonthId { get; set; }
        public int TimeModelDayId { get; set; }
        public decimal? TargetHours { get; set; }
        public decimal? Hours { get; set; }
        /// <summary>
        /// AccountSum1 to AccountSum20 are each a separate nullable decimal column, so a null sum
        /// stays distinct from 0.
        /// </summary>
        public decimal? AccountSum1 { get; set; }
        public decimal? AccountSum2 { get; set; }
        public decimal? AccountSum3 { get; set; }
        public decimal? AccountSum4 { get; set; }
        public decimal? AccountSum5 { get; set; }
        public decimal? AccountSum6 { get; set; }
        public decimal? AccountSum7 { get; set; }
        public decimal? AccountSum8 { get; set; }
        public decimal? AccountSum9 { get; set; }
        public decimal? AccountSum10 { get; set; }
        public decimal? AccountSum11 { get; set; }
        public decimal? AccountSum12 { get; set; }
        public decimal? AccountSum13 { get; set; }
        public decimal? AccountSum14 { get; set; }
        public decimal? AccountSum15 { get; set; }
        public decimal? AccountSum16 { get; set; }
        public decimal? AccountSum17 { get; set; }
        public decimal? AccountSum18 { get; set; }
        public decimal? AccountSum19 { get; set; }
        public decimal? AccountSum20 { get; set; }
        public int ForwardStaffBookingState { get; set; }
        public int ForwardOrderBookingState { get; set; }
        public DateTime Created { get; set; }
        public int CreateUserId { get; set; }
        public DateTime? ModTime { get; set; }
        public int ModUserId { get; set; }
        public decimal? WageAmountSum { get; set; }
        /// <summary>
        /// Week and DayOfWeek are stored columns next to Date; nothing in this class derives them
        /// from Date, so they can disagree with it if written separately.
        /// </summary>
        public int Week { get; set; }
        public string DayOfWeek { get; set; }
        /// <summary>
        /// Difference is a column of its own and is not computed from TargetHours and Hours in this
        /// class.
        /// </summary>
        public decimal? Difference { get; set; }
    }
}
