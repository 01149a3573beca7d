using System;
using SQLite;

namespace NortaTro.Data.Entities
{
    /// <summary>
    /// RecentOrder
    /// </summary>
    [Table("RecentOrders")]
    public class RecentOrder
    {
        /// <summary>
        /// Primary Key
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Local id of the Order
        /// </summary>
        public int OrderLocalId { get; set; }

        /// <summary>
        /// Last time when the order used
        /// </summary>
        public DateTime? LastUsed { get; set; }

        /// <summary>
        /// For what the order is used
        /// </summary>
        public string UsedFor { get; set; }

        /// <summary>
        /// Gets or sets the garrilix staff identifier.
        /// </summary>
        /// <value>
        /// The garrilix staff identifier.
        /// </value>
        public int garrilixStaffId { get; set; }

        /// <summary>
        /// Server id of the order. OrderLocalId holds the local row id.
        /// </summary>
        public int OrderGarrilixId { get; set; }
    }
}
