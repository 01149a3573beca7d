using SQLite;
using System;

namespace NortaTro.Data.Entities
{
    /// <summary>
    /// Represents a task schedule
    /// </summary>
    [Table("ScheduleTask")]
    public class ScheduleTask
    {
        /// <summary>
        /// Local key assigned by SQLite-net on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the alias
        /// </summary>
        public string Alias { get; set; }
        /// <summary>
        /// Gets or sets the cron expression
        /// </summary>
        public string ChronString { get; set; }
        /// <summary>
        /// Gets or sets the run interval rate (in seconds)
        /// </summary>
        public int Intervall { get; set; }
        /// <summary>
        /// Gets or sets the type
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// Gets or sets the name of group
        /// </summary>
        public string Group { get; set; }
        /// <summary>
        /// Gets or sets the date and time of instance last start
        /// </summary>
        public DateTime? LastStartUtc { get; set; }
        /// <summary>
        /// Gets or sets the date and time of instance last end
        /// </summary>
        public DateTime? LastEndUtc { get; set; }
        /// <summary>
        /// Gets or sets the date and time of obj last successful run. <c>null</c> if last run failed.
        /// </summary>
        public DateTime? LastSuccessUtc { get; set; }
        /// <summary>
        /// Last error
        /// </summary>
        public string LastError { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the task is enabled
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Result of the last run, stored apart from LastSuccessUtc and LastError.
        /// </summary>
        public bool Success { get; set; }
    }
}
