/*
 * Carries one setting value for a client, and optionally a user, and maps it to a GarrilixSetting
 * entity during sync.
 */
using System;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;

namespace NortaTro.Models
{
    public class GarrilixSettingModel : IModelForSyncDown
    {
        public int Id { get; set; }
        public int SettingId { get; set; }
        public int ClientId { get; set; }
        public int? UserId { get; set; }
        public string Value { get; set; }
        public decimal? nValue { get; set; }
        public DateTime? dValue { get; set; }


        /// <summary>
        /// Copies SettingId, ClientId, UserId and the three value fields unchanged, with nulls
        /// staying null. The model's Id is not copied into the entity, and nothing is awaited.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            var returnEntity = new GarrilixSetting()
            {
                SettingId = SettingId,
                ClientId = ClientId,
                UserId = UserId,
                Value = Value,
                nValue = nValue,
                dValue = dValue
            };

            return returnEntity;
        }
    }
}
