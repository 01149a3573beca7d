/*
 * Reads one staff member's day and month records from the local database. Each query is wrapped in
 * the database service's AttemptAndRetry with a count of 10. Day queries can filter by proofed
 * state, by an exact date or by a calendar month. Single days and monthly days are turned into
 * StaffDayModel objects through ConvertFromEntity. Every method catches exceptions and writes them
 * to the log service, then returns an empty list or null instead of throwing.
 */
using NortaTro.Data.Entities;
using NortaTro.Models;
using NortaTro.Services.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NortaTro.Services.Data
{
    public class StaffDayDataService : BaseDataService
    {
        public StaffDayDataService(LogService logService, IDbService dbService) : base(logService, dbService)
        {
        }

        /// <summary>
        /// Gets all staff days of a given staff. Filters by proofed state if requested.
        /// </summary>
        /// <param name="garrilixStaffId">The staff identifier.</param>
        /// <param name="proofedOnly">Return only proofed days.</param>
        /// <param name="unproofedOnly">Return only unproofed days.</param>
        /// <returns></returns>
        public async Task<List<StaffDay>> GetStaffDaysAsync(int garrilixStaffId, bool proofedOnly = false, bool unproofedOnly = false)
        {
            // The list starts empty so that if the query throws, the caller still gets an empty
            // list rather than null.
            List<StaffDay> staffDays = new List<StaffDay>();

            try
            {
                // A Proofed value of 2 or more counts as proofed. When both flags are true, or
                // both are false, neither of the first two branches applies and all of the staff
                // member's days are returned unfiltered.
                if (proofedOnly && !unproofedOnly)
                {
                    staffDays = await _dbService.AttemptAndRetry<List<StaffDay>>(() => 
                    {
                        return database.Table<StaffDay>().Where(i => 
                            i.GarrilixStaffId == garrilixStaffId 
                            && i.Proofed >= 2).ToListAsync(); 
                    }, 10);
                }
                else if (unproofedOnly && !proofedOnly)
                {
                    staffDays = await _dbService.AttemptAndRetry<List<StaffDay>>(() => 
                    {
                        return database.Table<StaffDay>().Where(i => 
                            i.GarrilixStaffId == garrilixStaffId 
                            && i.Proofed < 2).ToListAsync(); 
                    }, 10);
                }
                else
                {
                    staffDays = await _dbService.AttemptAndRetry<List<StaffDay>>(() => 
                    {
                        return database.Table<StaffDay>().Where(i => 
                            i.GarrilixStaffId == garrilixStaffId).ToListAsync(); 
                    }, 10);
                }

                // This guard keeps the method from ever returning null, even if AttemptAndRetry
                // yields null instead of a list.
                if (staffDays == null)
                {
                    staffDays = new List<StaffDay>();
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, "C:\\TFS_Projects\\GarrilixMobilApp\\NortaTro\\Services\\Data\\StaffDayDataService.cs", "GetStaffDaysAsync");
            }

            return staffDays;
        }

        /// <summary>
        /// Gets the staff day from db.
        /// </summary>
        /// <param name="garrilixStaffId">The staff identifier.</param>
        /// <param name="date">The date.</param>
        /// <returns></returns>
        public async Task<StaffDayModel> GetStaffDayByGarrilixStaffIdAndDateAsync(int garrilixStaffId, DateTime? date)
        {
            try
            {
                //make sure params are not null
                if (!date.HasValue)
                {
                    // A missing date returns null, which is the same result as finding no matching
                    // row, so callers cannot tell the two cases apart.
                    return null;
                }

                //look in db
                var day = await _dbService.AttemptAndRetry<StaffDay>(() => 
                {
                    // The stored date must equal the given value exactly, including any time part.
                    // If several rows match, FirstOrDefaultAsync returns only one of them.
                    return database.Table<StaffDay>().Where(i => 
                        i.Date == date 
                        && i.GarrilixStaffId == garrilixStaffId).FirstOrDefaultAsync(); 
                }, 10);

                if (day != null)
                {
                    var model = new StaffDayModel();
                    return model.ConvertFromEntity(day);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, "C:\\TFS_Projects\\GarrilixMobilApp\\NortaTro\\Services\\Data\\StaffDayDataService.cs", "GetStaffDayByGarrilixStaffIdAndDateAsync");
                return null;
            }
        }

        /// <summary>
		/// Gets all the staffdays in a given month from db of a given staff.
		/// </summary>
		/// <param name="year">The year.</param>
		/// <param name="month">The month.</param>
		/// <param name="garrilixStaffId">The staff identifier.</param>
		/// <returns></returns>
		public async Task<List<StaffDayModel>> GetStaffDaysByMonthAsync(int year, int month, int garrilixStaffId)
        {
            var result = new List<StaffDayModel>();

            try
            {
                // Only the staff filter runs in the database. Every day of that staff member is
                // loaded, and the year and month filter is applied in memory, followed by an
                // ascending sort by date. For example, a year with month 3 keeps only March rows
                // of that year.
                var daysInMonth = (await _dbService.AttemptAndRetry(() => 
                { 
                    return database.Table<StaffDay>().Where(i => 
                        i.GarrilixStaffId == garrilixStaffId).ToListAsync(); 
                }, 10)).Where(i => i.Date.Year == year && i.Date.Month == month).ToList()
                .OrderBy(i => i.Date);

                // If ConvertFromEntity throws partway through, the catch block logs the error and
                // the list filled so far is returned.
                foreach (var day in daysInMonth)
                {
                    result.Add((new StaffDayModel()).ConvertFromEntity(day));
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, "C:\\TFS_Projects\\GarrilixMobilApp\\NortaTro\\Services\\Data\\StaffDayDataService.cs", "GetStaffDaysByMonthAsync");
            }

            return result;
        }

        /// <summary>
		/// Gets the staff months of a given staff from db.
		/// </summary>
		/// <param name="garrilixStaffId">The staff identifier.</param>
		/// <returns></returns>
		public async Task<List<StaffMonth>> GetStaffMonthsByGarrilixStaffId(int garrilixStaffId)
        {
            try
            {
                //look in db
                var staffMonths = await _dbService.AttemptAndRetry<List<StaffMonth>>(() => 
                { 
                    // The raw StaffMonth entities are returned as they are, without being
                    // converted to models.
                    return database.Table<StaffMonth>().Where(i => 
                        i.GarrilixStaffId == garrilixStaffId).ToListAsync(); 
                }, 10);
                
                return staffMonths;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, "C:\\TFS_Projects\\GarrilixMobilApp\\NortaTro\\Services\\Data\\StaffDayDataService.cs", "GetStaffMonthsByGarrilixStaffId");
                // Unlike the list methods above, a failure here returns null rather than an empty
                // list, so callers must check for null.
                return null;
            }
        }
    }
}
