/*
 * Converts a staff license received from the server into a local StaffLicense entity. The server
 * id, client, license, info, validity range, Valid flag and timestamps are copied. The staff id is
 * then resolved to a local staff id through the database service. Unlike ReduceWageModel, it
 * neither skips records whose Valid flag is false nor returns null when the staff is missing.
 */
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;
using System;
using System.Threading.Tasks;

namespace NortaTro.Models
{
    public class StaffLicenseModel : IModelForSyncDown
    {
        public int Id  { get; set; }
        public int GarrilixId  { get; set; }
        public int ClientId { get; set; }
        public int StaffId  { get; set; }
        public int GarrilixStaffId  { get; set; }
        public int LicenseId  { get; set; }
        public string Info  { get; set; }
        public DateTime? ValidSince  { get; set; }
        public DateTime? ValidUntil  { get; set; }
        public bool Valid  { get; set; }
        public DateTime Created  { get; set; }
        public DateTime ModTime  { get; set; }
        /// <summary>
        /// The incoming StaffId is treated as the server staff id; GarrilixStaffId on this model is
        /// not used.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            // The server's Id becomes GarrilixId on the entity.
            var result = new StaffLicense()
            {
                GarrilixId = this.Id,
                ClientId = this.ClientId,



                GarrilixStaffId = this.StaffId,

                LicenseId = this.LicenseId,
                Info = this.Info,
                
                ValidSince = this.ValidSince,
                ValidUntil = this.ValidUntil,

                Valid = Valid,
                Created = Created,
                ModTime = ModTime
            };
            // Looks up the staff by server staff id, which was just copied from StaffId.
            var staff = await dbService.GetItemByGarrilixIdAsync<Staff>(result.GarrilixStaffId);

            // A missing staff gives a local StaffId of 0, and the entity is still returned.
            result.StaffId = staff !=  null ? staff.Id : 0;

            return result;
        }
    }
}
