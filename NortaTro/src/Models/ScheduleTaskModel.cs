/*
 * Holds the state of a scheduled task: name, alias, ChronString, interval, type and group, the UTC
 * times of its last start, end and success, its last error text, whether it is enabled, and a
 * success flag.
 */
using System;

namespace NortaTro.Models
{
    public class ScheduleTaskModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Alias { get; set; }
        public string ChronString { get; set; }
        public int Intervall { get; set; }

        public string Type { get; set; }
        public string Group { get; set; }
        public DateTime? LastStartUtc { get; set; }
        public DateTime? LastEndUtc { get; set; }
        public DateTime? LastSuccessUtc { get; set; }
        public string LastError { get; set; }
        public bool Enabled { get; set; }

        public bool Success { get; set; }
    }
}
