/*
 * Maps the Articles table: an article's number, descriptions, prices, unit and codes, with local
 * and server ids side by side.
 */
using SQLite;

namespace NortaTro.Data.Entities
{
    /// <summary>
    /// Local copy of an article. ArticleGroupId is the local group row, GarrilixArticleGroupId the
    /// server id of the group.
    /// </summary>
    [Table("Articles")]
    public class Article : IEntityWithIdAndGarrilixId
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int GarrilixId { get; set; }
        public int ClientId { get; set; }
        public string Number { get; set; }
        public string Description { get; set; }
        public string Description2 { get; set; }
        public string Description3 { get; set; }
        public string Info { get; set; }
        /// <summary>
        /// Prices are nullable, so a price that was never set stays null instead of reading as 0.
        /// </summary>
        public decimal? Price1 { get; set; }
        public decimal? PriceFactor { get; set; }
        public decimal? PurchasePrice { get; set; }
        public int? ArticleGroupId { get; set; }
        public int? GarrilixArticleGroupId { get; set; }
        public int? TypeId { get; set; }
        public string ForeignId { get; set; }
        public string Unit { get; set; }
        /// <summary>
        /// EAN and Barcode are two separate free-text columns with no length limit.
        /// </summary>
        public string EAN { get; set; }
        public string Barcode { get; set; }
        public bool WithCharge { get; set; }
        public bool SingleUsedMode { get; set; }
        /// <summary>
        /// Visible, Valid and Deleted are independent flags; a row marked Deleted still stays in
        /// the table.
        /// </summary>
        public bool Visible { get; set; }
        public bool Valid { get; set; }
        public bool Deleted { get; set; }
    }
}
