/*
 * Maps one wage type row to the SQLite table WageTypes through sqlite-net attributes. Each public
 * property becomes a column with the same name, so renaming a property renames its column.
 */
using SQLite;

namespace NortaTro.Data.Entities
{
    /// <summary>
    /// Local copy of a wage type. Kind 0 marks a time booking type.
    /// </summary>
    [Table("WageTypes")]
    public class WageType
    {
        /// <summary>
        /// sqlite-net fills Id from the new row id on insert. It is the local key and is separate
        /// from GarrilixId.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        /// <summary>
        /// GarrilixId is a plain column with no index or unique attribute, so nothing in the table
        /// stops two rows from having the same value.
        /// </summary>
        public int GarrilixId { get; set; }
        public int ClientId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Info { get; set; }
        public int Kind { get; set; }
        public string Unit { get; set; }
        /// <summary>
        /// These nullable columns store null as SQL NULL, which stays distinct from 0.
        /// </summary>
        public int? WageTypeIdStaffbooking { get; set; }
        public int? WageTypeIdOrderbooking { get; set; }
        /// <summary>
        /// Inputype is spelled as it stands. Correcting the spelling would also change the column
        /// name that existing databases use.
        /// </summary>
        public int Inputype { get; set; }
        public int Sort { get; set; }
        public string ForeignId { get; set; }
        public int? ArticleId { get; set; }
        public decimal? MultiplicatorWageCosts { get; set; }
        public int? WageAccountId { get; set; }
        public int? WageAccountTypeId { get; set; }
        public bool AddToHours { get; set; }
        /// <summary>
        /// The factors are non-nullable doubles, so a newly created WageType starts with each of
        /// them at 0, not 1.
        /// </summary>
        public double FactorToAccountBooking { get; set; }
        public double FactorToStaffBooking { get; set; }
        public double FactorToOrderBooking { get; set; }
        public int? StaffBookingUseFieldAsFactor { get; set; }
        public int? OrderBookingUseFieldAsFactor { get; set; }
        public int? FixedOrderId { get; set; }
        public string Special { get; set; }
        public bool DefaultBilling { get; set; }
        public bool DefaultAfterEffort { get; set; }
        public int? DefaultGroup1Id { get; set; }
        public int? DefaultGroup2Id { get; set; }
        public int? DefaultGroup3Id { get; set; }
        public decimal? DefaultAmount { get; set; }
        public decimal? DefaultOrderAmount { get; set; }
        public string DefaultDescription { get; set; }
        public string DefaultDescriptionOrder { get; set; }
        public string DefaultInfo { get; set; }
        public string DefaultInfoOrder { get; set; }
        /// <summary>
        /// Each Obligatory flag has a Display flag with the same suffix. Display also has Billing,
        /// AfterEffort, Amount and OrderAmount, which have no Obligatory counterpart.
        /// </summary>
        public bool ObligatoryGroup1 { get; set; }
        public bool ObligatoryGroup2 { get; set; }
        public bool ObligatoryGroup3 { get; set; }
        public bool ObligatoryInfo { get; set; }
        public bool ObligatoryInfoOrder { get; set; }
        public bool ObligatoryDescription { get; set; }
        public bool ObligatoryDescriptionOrder { get; set; }
        public bool ObligatoryOrderPartialGroup { get; set; }
        public bool ObligatoryOrderPartialPosition { get; set; }
        public bool DisplayGroup1 { get; set; }
        public bool DisplayGroup2 { get; set; }
        public bool DisplayGroup3 { get; set; }
        public bool DisplayBilling { get; set; }
        public bool DisplayAfterEffort { get; set; }
        public bool DisplayAmount { get; set; }
        public bool DisplayOrderAmount { get; set; }
        public bool DisplayInfo { get; set; }
        public bool DisplayInfoOrder { get; set; }
        public bool DisplayDescription { get; set; }
        public bool DisplayDescriptionOrder { get; set; }
        public bool DisplayOrderPartialGroup { get; set; }
        public bool DisplayOrderPartialPosition { get; set; }
        /// <summary>
        /// Valid, Deleted and Visible are independent columns, and nothing in this class makes one
        /// imply another.
        /// </summary>
        public bool Valid { get; set; }
        public bool Deleted { get; set; }
        public bool Visible { get; set; }
    }
}
