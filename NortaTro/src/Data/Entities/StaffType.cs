/*
 * Maps a StaffTypes row naming a kind of staff, with an optional Type code, an optional hourly
 * factor and Valid and Visible flags.
 */
using System;
using SQLite;

namespace NortaTro.Data.Entities
{
    [Table("StaffTypes")]
    public class StaffType : IEntityWithIdAndGarrilixId
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int GarrilixId { get; set; }
        public int ClientId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Info { get; set; }
        public int? Type { get; set; }
        /// <summary>
        /// FactorHour is nullable here, as it is on Staff.
        /// </summary>
        public decimal? FactorHour { get; set; }
        public bool Valid { get; set; }
        public bool Visible { get; set; }
    }
}
