using System;
using SQLite;

namespace NortaTro.Data.Entities
{
    /// <summary>
    /// Setting value row. A setting can carry text, a number and a date in separate columns, each
    /// nullable.
    /// </summary>
    [Table("GarrilixSetting")]
    public class GarrilixSetting
    {
        /// <summary>
        /// Local key assigned by SQLite-net. This table has no GarrilixId column.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int SettingId { get; set; }
        public int ClientId { get; set; }
        /// <summary>
        /// Nullable. Null marks a setting not bound to one user.
        /// </summary>
        public int? UserId { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// decimal here, while MajorSetting.nValue is a double. Values copied between them can lose
        /// precision.
        /// </summary>
        public decimal? nValue { get; set; }
        public DateTime? dValue { get; set; }
    }
}
