/*
 * Maps a TimeModels row that names a time model and points to seven numbered day definitions plus
 * one for legal holidays, with an optional forwarding model and the date it applies from.
 */
using SQLite;
using System;

namespace NortaTro.Data.Entities
{
    [Table("TimeModels")]
    public class TimeModel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int GarrilixId { get; set; }
        public int ClientId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// TimeModelDay1Id to TimeModelDay7Id are seven separate required ids; this class does not
        /// fix which number stands for which weekday.
        /// </summary>
        public int TimeModelDay1Id { get; set; }
        public int TimeModelDay2Id { get; set; }
        public int TimeModelDay3Id { get; set; }
        public int TimeModelDay4Id { get; set; }
        public int TimeModelDay5Id { get; set; }
        public int TimeModelDay6Id { get; set; }
        public int TimeModelDay7Id { get; set; }
        public int TimeModelDayLegalHolidayId { get; set; }
        public int? ForwardingTimeModelId { get; set; }
        public DateTime? ForwardingTimeModelValidFrom { get; set; }
        public bool Valid { get; set; }
        public bool Deleted { get; set; }
        public string ForeignId { get; set; }
        public bool Visible { get; set; }
    }
}
