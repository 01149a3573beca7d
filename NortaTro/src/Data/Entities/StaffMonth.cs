/*
 * Maps one row of the StaffMonths table, one staff member's totals for a Year and Month, with
 * target and worked hours, twenty account sums, proofing, a Deleted flag and audit fields.
 */
using SQLite;
using System;

// ReSharper disable once CheckNamespace
namespace NortaTro.Data.Entities
{
    [Table("StaffMonths")]
    public class StaffMonth
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int GarrilixId { get; set; }
        public int ClientId { get; set; }
        public int StaffId { get; set; }
        public int GarrilixStaffId { get; set; }
        /// <summary>
        /// Year and Month are two plain ints rather than a date, so no range check applies here; a
        /// Month of 13 would be stored as given.
        /// </summary>
        public int Year { get; set; }
        public int Month { get; set; }
        public DateTime? Done { get; set; }
        /// <summary>
        /// Proofed is a bool here, whereas StaffDay keeps its Proofed as an int.
        /// </summary>
        public bool Proofed { get; set; }
        public int? ProofedStaffId { get; set; }
        public decimal? TargetHours { get; set; }
        public decimal? Hours { get; set; }
        /// <summary>
        /// The account sums use the same numbering 1 to 20 as StaffDay; each is nullable, so null
        /// and 0 are distinct.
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
        public DateTime Created { get; set; }
        public int CreateUserId { get; set; }
        public DateTime? ModTime { get; set; }
        public int ModUserId { get; set; }
        public bool Deleted { get; set; }
    }
}
