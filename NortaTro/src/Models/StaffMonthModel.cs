/*
 * Transfers one staff member's month summary, with hours, target hours, twenty account totals and
 * the done and proofed state, and turns it into a StaffMonth entity. The conversion copies every
 * value as received and then makes one database lookup to find the local Staff row whose
 * GarrilixId matches the incoming StaffId. Staff rows therefore need to be synced before months,
 * otherwise the month is linked to staff id 0.
 */
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;
using System;
using System.Threading.Tasks;

namespace NortaTro.Models
{
    public class StaffMonthModel : IModelForSyncDown
    {
        public int Id { get; set; }
        public int ClientId { get; set; }

        public int StaffId { get; set; }

        public int Year { get; set; }
        /// <summary>
        /// Year and Month are passed through unchecked; no range validation happens here.
        /// </summary>
        public int Month { get; set; }
        /// <summary>
        /// Wurde der Monat "abgeschlossen?
        /// </summary>
        public DateTime? Done { get; set; }
        public bool Proofed { get; set; }

        /// <summary>
        /// Copied as received; unlike StaffId this id is not resolved through a lookup.
        /// </summary>
        public int? ProofedStaffId { get; set; }
        public decimal? TargetHours { get; set; }
        public decimal? Hours { get; set; }

        public decimal? AccountSum1 { get; set; }
        public decimal? AccountSum2 { get; set; }
        public decimal? AccountSum3 { get; set; }
        public decimal? AccountSum4 { get; set; }
        public decimal? AccountSum5 { get; set; }
        public decimal? AccountSum6 { get; set; }
        public decimal? AccountSum7 { get; set; }
        public decimal? AccountSum8 { get; set; }
        public decimal? AccountSum9 { get; set; }
        public decimal? AccountSum10 { get; set; }
        public decimal? AccountSum11 { get; set; }
        public decimal? AccountSum12 { get; set; }
        public decimal? AccountSum13 { get; set; }
        public decimal? AccountSum14 { get; set; }
        public decimal? AccountSum15 { get; set; }
        public decimal? AccountSum16 { get; set; }
        public decimal? AccountSum17 { get; set; }
        public decimal? AccountSum18 { get; set; }
        public decimal? AccountSum19 { get; set; }
        public decimal? AccountSum20 { get; set; }

        /// <summary>
        /// Created, CreateUserId, ModTime and ModUserId are not copied into the entity.
        /// </summary>
        public DateTime Created { get; set; }

        public int CreateUserId { get; set; }

        public DateTime? ModTime { get; set; }

        public int ModUserId { get; set; }

        /// <summary>
        /// Converts to StaffMonth, keeping the server staff id in GarrilixStaffId and resolving the
        /// local staff id by lookup.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            // GarrilixStaffId must be set in this initializer because the lookup below reads it
            // from the new entity rather than from the model.
            var staffMonth = new StaffMonth
            {
                GarrilixId = Id,
                ClientId = ClientId,
                GarrilixStaffId = StaffId,
                Year = Year,
                Month = Month,
                Done = Done,
                Proofed = Proofed,
                ProofedStaffId = ProofedStaffId,
                TargetHours = TargetHours,
                Hours = Hours,
                AccountSum1 = AccountSum1,
                AccountSum2 = AccountSum2,
                AccountSum3 = AccountSum3,
                AccountSum4 = AccountSum4,
                AccountSum5 = AccountSum5,
                AccountSum6 = AccountSum6,
                AccountSum7 = AccountSum7,
                AccountSum8 = AccountSum8,
                AccountSum9 = AccountSum9,
                AccountSum10 = AccountSum10,
                AccountSum11 = AccountSum11,
                AccountSum12 = AccountSum12,
                AccountSum13 = AccountSum13,
                AccountSum14 = AccountSum14,
                AccountSum15 = AccountSum15,
                AccountSum16 = AccountSum16,
                AccountSum17 = AccountSum17,
                AccountSum18 = AccountSum18,
                AccountSum19 = AccountSum19,
                AccountSum20 = AccountSum20
            };

            // Mitarbeiter
            var staff = await dbService.GetItemByGarrilixIdAsync<Staff>(staffMonth.GarrilixStaffId);
            // A missing staff row yields 0 instead of an exception: a month with StaffId 57 and no
            // local Staff having GarrilixId 57 is stored with StaffId 0 and GarrilixStaffId 57.
            staffMonth.StaffId = staff == null ? 0 : staff.Id; 

            return staffMonth;
        }
    }
}
