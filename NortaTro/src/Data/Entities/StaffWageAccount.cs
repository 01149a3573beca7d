/*
 * Maps a StaffWageAccounts row: a per-staff wage account with names, sort order, kind, account
 * type, a nullable Value and an optional ClosingDate, plus Visible, Valid and Deleted flags.
 */
using SQLite;
using System;

// ReSharper disable once CheckNamespace
namespace NortaTro.Data.Entities
{
    [Table("StaffWageAccounts")]
    public class StaffWageAccount
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int GarrilixId { get; set; }
        public int ClientId { get; set; }
        /// <summary>
        /// No local StaffId is stored, so joins to Staffs go through GarrilixId.
        /// </summary>
        public int GarrilixStaffId { get; set; }
        public int AccountId { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string Description { get; set; }
        public string Info { get; set; }
        public int Sort { get; set; }
        public int? Kind { get; set; }
        public int WageAccountTypeId { get; set; }
        /// <summary>
        /// FactorToPay is an int here, while WageAccountType keeps its factors as decimals.
        /// </summary>
        public int FactorToPay { get; set; }
        public string Special { get; set; }
        public bool Visible { get; set; }
        public bool Valid { get; set; }
        /// <summary>
        /// Value is nullable, so an account with no amount stored is distinct from one at 0.
        /// </summary>
        public decimal? Value { get; set; }
        public DateTime? ClosingDate { get; set; }
        public bool Deleted { get; set; }
    }
}
