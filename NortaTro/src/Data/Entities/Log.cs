/*
 * SQLite-net table of log entries holding time, level, message, exception text, class and method
 * names, and staff name and id.
 */
using System;
using SQLite;

namespace NortaTro.Data.Entities
{
    [Table("Log")]
    public class Log
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public DateTime Logged { get; set; }
        public string Level { get; set; }
        public string Message { get; set; }
        public string Exception { get; set; }
        public string ClassName { get; set; }
        public string MethodeName { get; set; }
        public string StaffName { get; set; }
        public int GarrilixStaffId { get; set; }
        /// <summary>
        /// Nullable, so an entry may carry no duration.
        /// </summary>
        public TimeSpan? Duration { get; set; }
    }
}
