using System;
using SQLite;

namespace NortaTro.Data.Entities
{
    /// <summary>
    /// Proof Of Performance Positions
    /// </summary>
    /// <seealso cref="IEntityWithIdAndGarrilixId" />
    [Table("ProofOfPerformancePos")]
    public class ProofOfPerformancePos : IEntityWithIdAndGarrilixId
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the garrilix identifier.
        /// </summary>
        /// <value>
        /// The garrilix identifier.
        /// </value>
        public int GarrilixId { get; set; }

        /// <summary>
        /// Gets or sets the client identifier.
        /// </summary>
        /// <value>
        /// The client identifier.
        /// </value>
        public int ClientId { get; set; }

        /// <summary>
        /// Gets or sets the header identifier.
        /// </summary>
        /// <value>
        /// The header identifier.
        /// </value>
        public int? HeaderId { get; set; }

        /// <summary>
        /// Gets or sets the garrilix header identifier.
        /// </summary>
        /// <value>
        /// The garrilix header identifier.
        /// </value>
        public int? GarrilixHeaderId { get; set; }

        /// <summary>
        /// Gets or sets the position number.
        /// </summary>
        /// <value>
        /// The position number.
        /// </value>
        public string PositionNumber { get; set; }

        /// <summary>
        /// Gets or sets the position type identifier.
        /// </summary>
        /// <value>
        /// The position type identifier.
        /// </value>
        public int? PositionTypeId { get; set; }

        /// <summary>
        /// Gets or sets the foreign identifier.
        /// </summary>
        /// <value>
        /// The foreign identifier.
        /// </value>
        public string ForeignId { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }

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
        /// Gets or sets the order identifier.
        /// </summary>
        /// <value>
        /// The order identifier.
        /// </value>
        public int? OrderId { get; set; }

        /// <summary>
        /// Gets or sets the garrilix order identifier.
        /// </summary>
        /// <value>
        /// The garrilix order identifier.
        /// </value>
        public int? GarrilixOrderId { get; set; }

        /// <summary>
        /// Gets or sets the order position identifier.
        /// </summary>
        /// <value>
        /// The order position identifier.
        /// </value>
        public int? OrderPositionId { get; set; }

        /// <summary>
        /// Gets or sets the garrilix order position identifier.
        /// </summary>
        /// <value>
        /// The garrilix order position identifier.
        /// </value>
        public int? GarrilixOrderPositionId { get; set; }

        /// <summary>
        /// Gets or sets the delivery note position identifier.
        /// </summary>
        /// <value>
        /// The delivery note position identifier.
        /// </value>
        public int? DeliveryNotePositionId { get; set; }

        /// <summary>
        /// Gets or sets the garrilix delivery note position identifier.
        /// </summary>
        /// <value>
        /// The garrilix delivery note position identifier.
        /// </value>
        public int? GarrilixDeliveryNotePositionId { get; set; }

        /// <summary>
        /// Gets or sets the wage order booking identifier.
        /// </summary>
        /// <value>
        /// The wage order booking identifier.
        /// </value>
        public int? WageOrderBookingId { get; set; }

        /// <summary>
        /// Gets or sets the garrilix wage order booking identifier.
        /// </summary>
        /// <value>
        /// The garrilix wage order booking identifier.
        /// </value>
        public int? GarrilixWageOrderBookingId { get; set; }

        /// <summary>
        /// Gets or sets the wage identifier.
        /// </summary>
        /// <value>
        /// The wage identifier.
        /// </value>
        public int? WageId { get; set; }

        /// <summary>
        /// Gets or sets the garrilix wage identifier.
        /// </summary>
        /// <value>
        /// The garrilix wage identifier.
        /// </value>
        public int? GarrilixWageId { get; set; }

        /// <summary>
        /// Gets or sets the article number.
        /// </summary>
        /// <value>
        /// The article number.
        /// </value>
        public string ArticleNumber { get; set; }

        /// <summary>
        /// Gets or sets the created.
        /// </summary>
        /// <value>
        /// The created.
        /// </value>
        public DateTime Created { get; set; }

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

        /// <summary>
        /// Gets or sets the mod garrilix user identifier.
        /// </summary>
        /// <value>
        /// The mod garrilix user identifier.
        /// </value>
        public int ModGarrilixUserId { get; set; }

        /// <summary>
        /// Gets or sets the create user identifier.
        /// </summary>
        /// <value>
        /// The create user identifier.
        /// </value>
        public int CreateUserId { get; set; }

        /// <summary>
        /// Gets or sets the create garrilix user identifier.
        /// </summary>
        /// <value>
        /// The create garrilix user identifier.
        /// </value>
        public int CreateGarrilixUserId { get; set; }

        /// <summary>
        /// Local creation time, set on the device. Created above is non-nullable.
        /// </summary>
        public DateTime? CreatedLocal { get; set; }

        /// <summary>
        /// Local modification time, set on the device, separate from ModTime.
        /// </summary>
        public DateTime? ModTimeLocal { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ProofOfPerformancePos"/> is valid.
        /// </summary>
        /// <value>
        ///   <c>true</c> if valid; otherwise, <c>false</c>.
        /// </value>
        public bool Valid { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ProofOfPerformancePos"/> is visible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if visible; otherwise, <c>false</c>.
        /// </value>
        public bool Visible { get; set; }
    }

}
