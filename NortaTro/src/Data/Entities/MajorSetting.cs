using System;
using SQLite;

namespace NortaTro.Data.Entities
{
    /// <summary>
    /// Setting row with a server id. Unlike GarrilixSetting, its number and date columns are
    /// non-nullable.
    /// </summary>
    [Table("MajorSetting")]
    public class MajorSetting
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Server key. Id is the separate local key.
        /// </summary>
        public int GarrilixId { get; set; }

        public int SettingId { get; set; }

        public int ClientId { get; set; }

        /// <summary>
        /// Non-nullable, unlike GarrilixSetting.UserId.
        /// </summary>
        public int UserId { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// A double, so an unset value reads 0, not null.
        /// </summary>
        public double nValue { get; set; }

        /// <summary>
        /// An unset value reads DateTime.MinValue, not null.
        /// </summary>
        public DateTime dValue { get; set; }

        public DateTime Created { get; set; }

        public int CreateUserId { get; set; }

        public DateTime ModTime { get; set; }

        public int ModUserId { get; set; }


    }
}
