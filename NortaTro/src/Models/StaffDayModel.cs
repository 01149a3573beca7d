/*
 * Holds one staff member's day of time and account data as a bindable model, and converts it in
 * both directions. ConvertFromEntity builds a fresh model from a local StaffDay row and derives a
 * display icon from the proof level. ConvertToEntityFromSync turns a model filled from server data
 * into a new StaffDay, resolving the local staff link through the database service. Only
 * ProofedIcon raises PropertyChanged; every other property is a plain auto-property, so a bound
 * view does not see later changes to them.
 */
using System;
using System.ComponentModel;
using NortaTro.Data.Entities;
using NortaTro.Helpers;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;


namespace NortaTro.Models
{
    public class StaffDayModel : INotifyPropertyChanged, IModelForSyncDown
    {
        /// <summary>
        /// The meaning depends on direction: after ConvertFromEntity it is the local entity Id,
        /// while on a sync-down model it holds the server id.
        /// </summary>
        public int Id { get; set; } 
        public int ClientId { get; set; } 
        /// <summary>
        /// On a sync-down model this holds the server's staff id, not a local one.
        /// ConvertToEntityFromSync reads it both for GarrilixStaffId and for the local lookup.
        /// </summary>
        public int StaffId { get; set; } 
        /// <summary>
        /// ConvertFromEntity fills this, but ConvertToEntityFromSync never reads it. The entity's
        /// GarrilixStaffId comes from StaffId instead.
        /// </summary>
        public int GarrilixStaffId { get; set; } 
        public DateTime Date { get; set; } 
        public DateTime? Done { get; set; } 
        /// <summary>
        /// For display, ConvertFromEntity gives the icon only to levels 2 and 3. A value of 1 or
        /// below leaves ProofedIcon empty.
        /// </summary>
        public int Proofed { get; set; }  //Значение от 1 до 3, что показывает, насколько документ проверен, так называемый флаг, который можно поднять. Типичная схема такая:    1)	поставил флаг для себя - "принятие". Типичный запрос - "посмотри, что ты там наработал?"    2)	кто-то посмотрел, поправил - "исполнение". Типичный запрос - "проверь, что я тебе написал, похоже на правду?"    3)	поставил флаг для другого - "утверждение". Типичный запрос -  "довольно пиариться, твоя версия утверждена".
        public int? ProofedStaffId { get; set; } 
        public int MonthId { get; set; } 
        public int TimeModelDayId { get; set; } 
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
        public int ForwardStaffBookingState { get; set; }
        public int ForwardOrderBookingState { get; set; }
        public DateTime Created { get; set; }
        public int CreateUserId { get; set; }
        public DateTime? ModTime { get; set; }
        public int ModUserId { get; set; }
        public decimal? WageAmountSum { get; set; }
        /// <summary>
        /// ConvertFromEntity copies the stored Week and DayOfWeek as they are.
        /// ConvertToEntityFromSync ignores both on the model.
        /// </summary>
        public int Week { get; set; }
        public string DayOfWeek { get; set; }
        /// <summary>
        /// ConvertFromEntity copies the stored Difference and does not recompute it from Hours and
        /// TargetHours.
        /// </summary>
        public decimal? Difference { get; set; }

        /// <summary>
        /// Backing field for the only property here that notifies bindings.
        /// </summary>
        private string _proofedIcon;

        public string ProofedIcon
        {
            get => _proofedIcon;
            set
            {
                // String inequality compares by value. Assigning the same text again raises no
                // PropertyChanged, which avoids redundant view refreshes.
                if (_proofedIcon != value)
                {
                    _proofedIcon = value;
                    // Called with no argument, so CallerMemberName supplies "ProofedIcon" as the
                    // changed property's name.
                    OnPropertyChanged();
                }
            }
        }


        /// <summary>
        /// This is an instance method, but it reads nothing from this and always returns a new
        /// model built only from staffDay. A null staffDay throws NullReferenceException on the
        /// first property read.
        /// </summary>
        public StaffDayModel ConvertFromEntity(StaffDay staffDay)
        {
            // The ProofedIcon assignment in this initializer goes through its setter. The new
            // object has no subscribers yet, so that notification reaches no one. The icon is the
            // fixed escaped string when Proofed is 2 or more, and the empty string otherwise.
            return new StaffDayModel
            {
                AccountSum1 = staffDay.AccountSum1,
                AccountSum10 = staffDay.AccountSum10,
                AccountSum11 = staffDay.AccountSum11,
                AccountSum12 = staffDay.AccountSum12,
                AccountSum13 = staffDay.AccountSum13,
                AccountSum14 = staffDay.AccountSum14,
                AccountSum15 = staffDay.AccountSum15,
                AccountSum16 = staffDay.AccountSum16,
                AccountSum17 = staffDay.AccountSum17,
                AccountSum18 = staffDay.AccountSum18,
                AccountSum19 = staffDay.AccountSum19,
                AccountSum2 = staffDay.AccountSum2,
                AccountSum20 = staffDay.AccountSum20,
                AccountSum3 = staffDay.AccountSum3,
                AccountSum4 = staffDay.AccountSum4,
                AccountSum5 = staffDay.AccountSum5,
                AccountSum6 = staffDay.AccountSum6,
                AccountSum7 = staffDay.AccountSum7,
                AccountSum8 = staffDay.AccountSum8,
                AccountSum9 = staffDay.AccountSum9,
                ClientId = staffDay.ClientId,
                Created = staffDay.Created,
                CreateUserId = staffDay.CreateUserId,
                Date = staffDay.Date,
                DayOfWeek = staffDay.DayOfWeek,
                Difference = staffDay.Difference,
                Done = staffDay.Done,
                ForwardOrderBookingState = staffDay.ForwardOrderBookingState,
                ForwardStaffBookingState = staffDay.ForwardStaffBookingState,
                Hours = staffDay.Hours,
                Id = staffDay.Id,
                Proofed = staffDay.Proofed,
                ProofedIcon = staffDay.Proofed >= 2
                                    ? "\uF30D"
                                    : "",
                ModTime = staffDay.ModTime,
                ModUserId = staffDay.ModUserId,
                MonthId = staffDay.MonthId,
                ProofedStaffId = staffDay.ProofedStaffId,
                StaffId = staffDay.StaffId,
                GarrilixStaffId = staffDay.GarrilixStaffId,
                TargetHours = staffDay.TargetHours,
                TimeModelDayId = staffDay.TimeModelDayId,
                WageAmountSum = staffDay.WageAmountSum,
                Week = staffDay.Week,
            };
        }
        
        //PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The parameter defaults to the calling member's name, so a property setter can call this
        /// with no argument. Other code can pass any name, including one for a property that does
        /// not notify by itself.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string _PropertyName = "")
        {
            // When no handler is attached, the null-conditional invoke makes this a no-op instead
            // of a NullReferenceException.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(_PropertyName));
        }

        //////////////////////////////
        /// Sync down
        //////////////////////////////
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            // Server rows arrive carrying server ids. So Id goes to GarrilixId and the server
            // StaffId goes to GarrilixStaffId. The local StaffId is then looked up by that server
            // id, and it becomes 0 when no local Staff row matches. Week and DayOfWeek are
            // recomputed from Date instead of being taken from the payload. Difference is Hours
            // minus TargetHours: for example, 8.5 worked against 8 target gives 0.5. If either
            // value is missing, Difference stays null rather than counting the gap as zero.
            StaffDay staffDay = new StaffDay()
            {

                GarrilixId = this.Id,
                ClientId = this.ClientId,
                GarrilixStaffId = this.StaffId,
                Date = this.Date,
                Done = this.Done,
                Proofed = this.Proofed,
                ProofedStaffId = this.ProofedStaffId,
                MonthId = this.MonthId,
                TimeModelDayId = this.TimeModelDayId,
                TargetHours = this.TargetHours,
                Hours = this.Hours,
                AccountSum1 = this.AccountSum1,
                AccountSum2 = this.AccountSum2,
                AccountSum3 = this.AccountSum3,
                AccountSum4 = this.AccountSum4,
                AccountSum5 = this.AccountSum5,
                AccountSum6 = this.AccountSum6,
                AccountSum7 = this.AccountSum7,
                AccountSum8 = this.AccountSum8,
                AccountSum9 = this.AccountSum9,
                AccountSum10 = this.AccountSum10,
                AccountSum11 = this.AccountSum11,
                AccountSum12 = this.AccountSum12,
                AccountSum13 = this.AccountSum13,
                AccountSum14 = this.AccountSum14,
                AccountSum15 = this.AccountSum15,
                AccountSum16 = this.AccountSum16,
                AccountSum17 = this.AccountSum17,
                AccountSum18 = this.AccountSum18,
                AccountSum19 = this.AccountSum19,
                AccountSum20 = this.AccountSum20,
                ForwardStaffBookingState = this.ForwardStaffBookingState,
                ForwardOrderBookingState = this.ForwardOrderBookingState,
                WageAmountSum = this.WageAmountSum,
                Week = DateHelper.GetIso8601WeekOfYear(Date),
                DayOfWeek = DateHelper.GetDayOfWeekShort(Date),
                Difference = Hours.HasValue && TargetHours.HasValue ? Hours - TargetHours : (decimal?)null,

            StaffId = (await dbService.GetItemByGarrilixIdAsync<Staff>(StaffId))?.Id ?? 0

            };

            // The result is typed as object, so callers must cast it to StaffDay. The Staff lookup
            // is awaited inside the initializer above, which means every converted row costs one
            // database query before it is returned.
            return staffDay;
        }
    }
}
