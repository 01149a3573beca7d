using NortaTro.Enums;
using NortaTro.Models;
using SQLite;
using System;

namespace NortaTro.Data.Entities
{
    /// <summary>
    /// Table for recently used items;
    /// </summary>
    [Table("RecentlyUsedItems")]
    public class RecentlyUsedItems
    {
        /// <summary>
        /// Primary Key
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Client Id
        /// </summary>
        public int ClientId { get; set; }

        /// <summary>
        /// Type of the item
        /// </summary>
        public RecentlyUsedItemType ItemType { get; set; }

        /// <summary>
        /// Last time used item
        /// </summary>
        public DateTime LastUsed { get; set; }

        /// <summary>
        /// Id of the item on the device.
        /// </summary>
        public int ItemLocalId { get; set; }
    }
}
