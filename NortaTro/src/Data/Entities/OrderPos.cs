using System;
using SQLite;

namespace NortaTro.Data.Entities
{
    /// <summary>
    /// Order position row. It references its order header by both the local and the server id.
    /// </summary>
    [Table("OrdersPos")]
    public class OrderPos
    {
        /// <summary>
        /// Local key assigned on insert. Server matching uses GarrilixId.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Server key of the position. It stays 0 until a value is set.
        /// </summary>
        public int GarrilixId { get; set; }

        public int ClientId { get; set; }

        /// <summary>
        /// Local id of the order header row. Nullable for positions not yet tied to a header.
        /// </summary>
        public int? HeaderId { get; set; }

        /// <summary>
        /// Server id of the same header. This and HeaderId can be filled at different times.
        /// </summary>
        public int? HeaderGarrilixId { get; set; }

        /// <summary>
        /// Stored as text, so ordering by it is lexical. Sort below provides numeric ordering.
        /// </summary>
        public string PositionNumber { get; set; }

        /// <summary>
        /// Nullable. Null means no position type.
        /// </summary>
        public int? PositionTypeId { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the description2.
        /// </summary>
        /// <value>
        /// The description2.
        /// </value>
        public string Description2 { get; set; }

        /// <summary>
        /// Gets or sets the description3.
        /// </summary>
        /// <value>
        /// The description3.
        /// </value>
        public string Description3 { get; set; }

        /// <summary>
        /// Gets or sets the information.
        /// </summary>
        /// <value>
        /// The information.
        /// </value>
        public string Info { get; set; }

        /// <summary>
        /// Gets or sets the sort.
        /// </summary>
        /// <value>
        /// The sort.
        /// </value>
        public int Sort { get; set; }

        /// <summary>
        /// Gets or sets the amount.
        /// </summary>
        /// <value>
        /// The amount.
        /// </value>
        public decimal? Amount { get; set; }

        /// <summary>
        /// Gets or sets the unit.
        /// </summary>
        /// <value>
        /// The unit.
        /// </value>
        public string Unit { get; set; }

        /// <summary>
        /// Nullable. Null means no price, which is different from a price of 0.
        /// </summary>
        public decimal? Price { get; set; }

        /// <summary>
        /// Quantity the price refers to. For example, Price 12.50 with PricePer 100 means 12.50 per
        /// 100 units.
        /// </summary>
        public int? PricePer { get; set; }

        /// <summary>
        /// Nullable, separate from the sale Price.
        /// </summary>
        public decimal? PurchasePrice { get; set; }

        /// <summary>
        /// Gets or sets the article identifier.
        /// </summary>
        /// <value>
        /// The article identifier.
        /// </value>
        public int? ArticleId { get; set; }

        /// <summary>
        /// Gets or sets the article garrilix identifier.
        /// </summary>
        /// <value>
        /// The article garrilix identifier.
        /// </value>
        public int? ArticleGarrilixId { get; set; }

        /// <summary>
        /// Gets or sets the stock identifier.
        /// </summary>
        /// <value>
        /// The stock identifier.
        /// </value>
        public int? StockId { get; set; }

        /// <summary>
        /// Gets or sets the parent identifier.
        /// </summary>
        /// <value>
        /// The parent identifier.
        /// </value>
        public int? ParentId { get; set; }

        /// <summary>
        /// Gets or sets the equipment identifier.
        /// </summary>
        /// <value>
        /// The equipment identifier.
        /// </value>
        public int? EquipmentId { get; set; }

        /// <summary>
        /// Gets or sets the equipment maintenance identifier.
        /// </summary>
        /// <value>
        /// The equipment maintenance identifier.
        /// </value>
        public int? EquipmentMaintenanceId { get; set; }

        /// <summary>
        /// Gets or sets the equipment event identifier.
        /// </summary>
        /// <value>
        /// The equipment event identifier.
        /// </value>
        public int? EquipmentEventId { get; set; }

        /// <summary>
        /// Gets or sets the special.
        /// </summary>
        /// <value>
        /// The special.
        /// </value>
        public string Special { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="OrderPos"/> is visible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if visible; otherwise, <c>false</c>.
        /// </value>
        public bool Visible { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="OrderPos"/> is valid.
        /// </summary>
        /// <value>
        ///   <c>true</c> if valid; otherwise, <c>false</c>.
        /// </value>
        public bool Valid { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="OrderPos"/> is deleted.
        /// </summary>
        /// <value>
        ///   <c>true</c> if deleted; otherwise, <c>false</c>.
        /// </value>
        public bool Deleted { get; set; }

        /// <summary>
        /// Gets or sets the created.
        /// </summary>
        /// <value>
        /// The created.
        /// </value>
        public DateTime Created { get; set; }

        /// <summary>
        /// Gets or sets the create user identifier.
        /// </summary>
        /// <value>
        /// The create user identifier.
        /// </value>
        public int CreateUserId { get; set; }

        /// <summary>
        /// Gets or sets the mod time.
        /// </summary>
        /// <value>
        /// The mod time.
        /// </value>
        public DateTime? ModTime { get; set; }

        /// <summary>
        /// Gets or sets the mod user identifier.
        /// </summary>
        /// <value>
        /// The mod user identifier.
        /// </value>
        public int ModUserId { get; set; }
    }

}
