/*
 * Reads and writes Team and TeamAssign rows in the local database through the shared _dbService,
 * logging any exception through _logService instead of throwing it. Queries go through
 * AttemptAndRetry with a count of 10, while inserts and deletes call InsertDbEntry and
 * DeleteDbEntry directly. Temporary teams are marked by TempTeamDate: GetTempTeamAsync finds the
 * one for today, and RemoveExpiredTempTeams deletes older ones with their assignments.
 * InsertTeamAssign stores team.Id, so a new team should be inserted with InsertTeamAsync first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using NortaTro.Data.Entities;
using NortaTro.Services.Database;

namespace NortaTro.Services.Data
{
    public class TeamDataService : BaseDataService
    {
        #region Constructor

        public TeamDataService(LogService logService, IDbService dbService) : base(logService, dbService) { }

        #endregion

        #region Method

        /// <summary>
        /// Returns only permanent teams for this leader, meaning TempTeamDate is null, Valid is set
        /// and Deleted is not. Returns an empty list when none match.
        /// </summary>
        public async Task<List<Team>> GetTeamsByLeaderId(int leaderId)
        {
            try
            {
                return await _dbService.AttemptAndRetry(() =>
                    database.Table<Team>()
                         .Where(i => i.GarrilixTeamLeaderStaffId == leaderId && i.TempTeamDate == null && i.Valid && !i.Deleted)
                         .ToListAsync()
                , 10);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                // A null result, not an empty list, marks a failure, so callers must check for
                // null before iterating.
                return null;
            }

        }

        public async Task<List<TeamAssign>> GetTeamAssignByGarrilixTeamId(int garrilixTeamId)
        {
            try
            {
                // Matched by the Garrilix team id, with no filter on validity or deletion. Returns
                // null on failure and an empty list when no rows match.
                return await _dbService.AttemptAndRetry(() => database.Table<TeamAssign>().Where(i => i.GarrilixTeamId == garrilixTeamId).ToListAsync() , 10);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                return null;
            }
        }

        public async Task<Team> GetTeamByGarrilixId(int garrilixTeamId)
        {
            try
            {
                // Returns the first row with this Garrilix id even if it is invalid or deleted,
                // and null when none exists.
                return await _dbService.AttemptAndRetry(() => database.Table<Team>().Where(i => i.GarrilixId == garrilixTeamId).FirstOrDefaultAsync() , 10);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                return null;
            }
        }

        public async Task<Team> GetTempTeamAsync()
        {
            try
            {
                // Matches only a temporary team dated exactly today, and returns the first if
                // several exist. DateTime.Today has no time part, so a stored date with a time of
                // day set would not be equal.
                return await _dbService.AttemptAndRetry(() => database.Table<Team>()
                         .Where(i => i.TempTeamDate == DateTime.Today)
                         .FirstOrDefaultAsync()
                , 10);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                return null;
            }

        }

        /// <summary>
        /// Returns the Id from the entry returned by InsertDbEntry. Returns 0 when an exception was
        /// caught and logged.
        /// </summary>
        public async Task<int> InsertTeamAsync(Team team)
        {
            try
            {
                var result = await _dbService.InsertDbEntry(team);

                return result.Id;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                return 0;
            }

        }

        /// <summary>
        /// Gives the caller no result, so a failed lookup or insert is visible only in the log.
        /// </summary>
        public async Task InsertTeamAssign(Team team, Staff staff)
        {
            try
            {
                // Skips the insert when this staff/team pair already exists (matched on Garrilix
                // ids), so repeated calls add no duplicate rows.
                var teamAssignExisting = await _dbService.AttemptAndRetry(() =>
                    database.Table<TeamAssign>()
                    .Where(i => i.GarrilixStaffId == staff.GarrilixId &&
                    i.GarrilixTeamId == team.GarrilixId)
                    .FirstOrDefaultAsync() , 10);

                if (teamAssignExisting != null)
                    return;

                // Stores both the local and the Garrilix ids, so team.Id should already be set,
                // for example by InsertTeamAsync.
                var teamAssign = new TeamAssign()
                {
                    ClientId = _clientId,
                    GarrilixStaffId = staff.GarrilixId,
                    StaffId = staff.Id,
                    TeamId = team.Id,
                    GarrilixTeamId = team.GarrilixId
                };

                await _dbService.InsertDbEntry(teamAssign);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Returns true when expired teams were found and deleted, and false when none had expired.
        /// It also returns true after a caught exception. For example, a team dated yesterday is
        /// removed, but one dated today stays and GetTempTeamAsync still finds it.
        /// </summary>
        public async Task<bool> RemoveExpiredTempTeams()
        {
            try
            {
                var expiredTeams = await _dbService.AttemptAndRetry(() =>
                    database.Table<Team>().Where(i => i.TempTeamDate != null && i.TempTeamDate < DateTime.Today)
                    .ToListAsync() , 10);

                if (expiredTeams.Count > 0)
                {
                    var expiredTeamIds = expiredTeams.Select(t => t.Id);

                    // Matched by the local TeamId, unlike the lookups above, which use
                    // GarrilixTeamId.
                    var expiredTeamAssigns = await _dbService.AttemptAndRetry(() => database.Table<TeamAssign>().Where(i => expiredTeamIds.Contains(i.TeamId)).ToListAsync() , 10);

                    // Assignments are deleted before their teams. Each row gets its own
                    // DeleteDbEntry call, so deletion stops at the first exception and the rows
                    // handled before it are not restored here.
                    foreach (var expiredTeamAssign in expiredTeamAssigns)
                    {
                        await _dbService.DeleteDbEntry(expiredTeamAssign);
                    }

                    foreach (var expiredTeam in expiredTeams)
                    {
                        await _dbService.DeleteDbEntry(expiredTeam);
                    }

                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                return true;
            }
        }

        /// <summary>
        /// Removes at most one row, the first matching pair. A pair that does not exist is not
        /// treated as an error.
        /// </summary>
        public async Task DeleteTeamAssign(int garrilixTeamId, int garrilixStaffId)
        {
            try
            {
                var teamAssign = await _dbService.AttemptAndRetry(() => database.Table<TeamAssign>().Where(i => i.GarrilixStaffId == garrilixStaffId && i.GarrilixTeamId == garrilixTeamId).FirstOrDefaultAsync() , 10);

                if (teamAssign != null)
                {
                    await _dbService.DeleteDbEntry(teamAssign);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }

        }



        #endregion

    }
}
