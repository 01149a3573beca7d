/*
 * Maps a WageAccountTypes row describing an account type with factors to account and to hours, and
 * an optional forwarding to another wage account, account type and factor.
 */
using SQLite;

// ReSharper disable once CheckNamespace
namespace NortaTro.Data.Entities
{
    [Table("WageAccountTypes")]
    public class WageAccountType
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int GarrilixId { get; set; }
        public int ClientId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int? AccountNumber { get; set; }
        /// <summary>
        /// FactorToAccount and FactorToHours are required decimals, while the forwarding factor is
        /// nullable; ForwardingUseFieldAsFactor is an int, not a bool.
        /// </summary>
        public decimal FactorToAccount { get; set; }
        public decimal FactorToHours { get; set; }
        public int? ForwardingWageAccountId { get; set; }
        public int? ForwardingWageAccountTypeId { get; set; }
        public decimal? ForwardingWageAccountFactor { get; set; }
        public int ForwardingUseFieldAsFactor { get; set; }
        public string Special { get; set; }
        public bool Visible { get; set; }
        public bool Valid { get; set; }
    }
}
