/*
 * Maps a time model received from the server onto the local TimeModel entity. A time model points
 * to one day entry for each of seven weekdays plus one for legal holidays, and may forward to
 * another time model from a given date. Every value is copied as received; no lookups are made and
 * dbService is unused, so the day and forwarding ids keep the values sent by the server.
 */
using NortaTro.Models.Interfaces;
using NortaTro.Data.Entities;
using NortaTro.Services.Database;
using System;
using System.Threading.Tasks;

namespace NortaTro.Models
{
    public class TimeModelModel : IModelForSyncDown
    {
        public int Id { get; set; }
        public int GarrilixId { get; set; }
        public int ClientId { get; set; }

        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// The seven day ids are copied by position, TimeModelDay1Id to TimeModelDay1Id and so on,
        /// without mapping them to local rows.
        /// </summary>
        public int TimeModelDay1Id { get; set; }
        public int TimeModelDay2Id { get; set; }
        public int TimeModelDay3Id { get; set; }
        public int TimeModelDay4Id { get; set; }
        public int TimeModelDay5Id { get; set; }
        public int TimeModelDay6Id { get; set; }
        public int TimeModelDay7Id { get; set; }
        public int TimeModelDayLegalHolidayId { get; set; }
        /// <summary>
        /// ForwardingTimeModelId and its valid-from date are both optional and copied
        /// independently, so one can be set while the other is null.
        /// </summary>
        public int? ForwardingTimeModelId { get; set; }
        public DateTime? ForwardingTimeModelValidFrom { get; set; }
        public bool Valid { get; set; }
        public bool Deleted { get; set; }
        public string ForeignId { get; set; }
        public bool Visible { get; set; }

        /// <summary>
        /// wird zum Synchronisieren der Daten verwendet. Convertiert ein Sync-Model ins sqLite-Entity. Dabei werden auch Abhängigkeiten aufgelöst z.B KlusId
        /// </summary>
        /// <param name="dbService"></param>
        /// <returns></returns>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            return new TimeModel
            {
                GarrilixId = Id,
                ClientId = ClientId,
                Deleted = Deleted,
                Description = Description,
                ForeignId = ForeignId,
                ForwardingTimeModelId = ForwardingTimeModelId,
                ForwardingTimeModelValidFrom = ForwardingTimeModelValidFrom,
                Name = Name,
                TimeModelDay1Id = TimeModelDay1Id,
                TimeModelDay2Id = TimeModelDay2Id,
                TimeModelDay3Id = TimeModelDay3Id,
                TimeModelDay4Id = TimeModelDay4Id,
                TimeModelDay5Id = TimeModelDay5Id,
                TimeModelDay6Id = TimeModelDay6Id,
                TimeModelDay7Id = TimeModelDay7Id,
                TimeModelDayLegalHolidayId = TimeModelDayLegalHolidayId,
                Valid = Valid,
                Visible = Visible
            };
        }
    }
}
