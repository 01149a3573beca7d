/*
 * Links a staff member to a team; conversion keeps both server ids in Garrilix fields and resolves
 * only the local staff id.
 */
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;
using System;
using System.Threading.Tasks;

namespace NortaTro.Models
{
    public class TeamAssignModel : IModelForSyncDown
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        /// <summary>
        /// TeamId is stored as GarrilixTeamId without a local lookup.
        /// </summary>
        public int TeamId { get; set; }
        public int StaffId { get; set; }

        public DateTime Created { get; set; }
        public int CreateUserId { get; set; }
        public DateTime? ModTime { get; set; }
        public int ModUserId { get; set; }

        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            var teamAssign = new TeamAssign
            {
                 GarrilixId = Id,
                 ClientId = ClientId,
                 GarrilixTeamId = TeamId,
                 GarrilixStaffId = StaffId
            };

            // save Id's
            var staff = await dbService.GetItemByGarrilixIdAsync<Staff>(StaffId);
            // When no local staff row matches, StaffId is left unset on the entity instead of
            // being forced to 0 as in other sync models.
            if (staff != null) teamAssign.StaffId = staff.Id;

            return teamAssign;
        }
    }
}
