/*
 * Carries a staff member's master data from the server and turns it into the local Staff entity.
 * Name and IsSelectedForTeamBooking raise change notifications through OnPropertyChanged so bound
 * views can react; the other properties are plain. ConvertToEntityFromSync copies most fields one
 * to one, moves the server Id into GarrilixId and renames RoleId and MobileSettingProfileId to
 * their Garrilix counterparts. It makes no database calls, so its result depends on no other
 * synced table.
 */
using System;

using System.ComponentModel;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Services.Database;
using NortaTro.Models.Interfaces;

namespace NortaTro.Models
{
    public class StaffModel : TransferModelBase, INotifyPropertyChanged, IModelForSyncDown
    {
        public string Number { get; set; }

        private string _name;
        public string Name 
        { 
            get
            {
                return _name;
            }
            set
            {
                // The notification fires only when the value actually changes, so assigning the
                // same name twice raises it once.
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public string LoginName { get; set; }
        public string Password { get; set; }
        public DateTime? ValidSince { get; set; }
        public DateTime? ValidUntil { get; set; }
        public DateTime? BirthDay { get; set; }
        public bool? Valid { get; set; }
        public decimal? FactorHour { get; set; }
        public int Gender { get; set; }
        public int AddressId { get; set; }
        /// <summary>
        /// MailAddress, Phone1, Phone2 and CellPhone are not copied to the Staff entity during sync
        /// conversion.
        /// </summary>
        public string MailAddress { get; set; }
        public string Phone1 { get; set; }
        public string Phone2 { get; set; }
        public string CellPhone { get; set; }

        public int TimeModelId { get; set; }
        public int? TimeModelIdOddWeek { get; set; }
        public int WageTypeDefault { get; set; }
        public int? WageGroupId1Default { get; set; }
        public int? WageGroupId2Default { get; set; }
        public int? WageGroupId3Default { get; set; }
        public int? OrderIdDefault { get; set; }
        public int? CostCenterId { get; set; }
        public int? MobileSettingProfileId { get; set; }
        public int? RoleId { get; set; }
        public string RfId { get; set; }
        public string ForeignId { get; set; }
        public string TimeModelRuleExlude { get; set; }

        /// <summary>
        /// The audit fields Created, CreateUserId, ModTime and ModUserId are likewise left out of
        /// the sync conversion.
        /// </summary>
        public DateTime Created { get; set; }
        public int CreateUserId { get; set; }
        public DateTime? ModTime { get; set; }
        public int ModUserId { get; set; }

        /// <summary>
        /// Separate from MobileSettingProfileId; ConvertToEntityFromSync fills the entity's
        /// GarrilixMobileSettingProfileId from MobileSettingProfileId, not from this property.
        /// </summary>
        public int? GarrilixMobileSettingProfileId { get; set; }

        public int? StaffTypeId { get; set; }

        public bool Visible { get; set; }

        public bool Deleted { get; set; }

        private bool isSelectedForTeamBooking;
        public bool IsSelectedForTeamBooking
        {
            get
            {
                return isSelectedForTeamBooking;
            }
            set
            {
                if (isSelectedForTeamBooking != value)
                {
                    isSelectedForTeamBooking = value;
                }
                // Raised on every assignment, even when the flag is unchanged, unlike Name whose
                // setter only notifies on a real change.
                OnPropertyChanged("IsSelectedForTeamBooking");
            }
        }

        /// <summary>
        /// wird zum Synchronisieren der Daten verwendet. Convertiert ein Sync-Model ins sqLite-Entity. Dabei werden auch Abhängigkeiten aufgelöst z.B KlusId
        /// </summary>
        /// <param name="dbService"></param>
        /// <returns></returns>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            // The model's Id is the server id and becomes the entity's GarrilixId; the entity's
            // own Id is not set here. Valid is nullable on the model but collapsed to plain true
            // or false: null and false both give false.
            Staff staff = new Staff
            {
                ClientId = base.ClientId,
                GarrilixId = Id,
                Name = Name,
                LoginName = LoginName,
                Password = Password,
                ValidSince = ValidSince,
                ValidUntil = ValidUntil,
                BirthDay = BirthDay,
                FactorHour = FactorHour,
                Gender = Gender,
                AddressId = AddressId,
                GarrilixMobileSettingProfileId = MobileSettingProfileId, // Id der Mobile Einstellungen...
                Number = Number,
                Visible = Visible,
                Valid = Valid == true ? true : false
            };

            staff.WageTypeDefault = WageTypeDefault;
            staff.WageGroupId1Default = WageGroupId1Default;
            staff.WageGroupId2Default = WageGroupId2Default;
            staff.WageGroupId3Default = WageGroupId3Default;
            staff.OrderIdDefault = OrderIdDefault;
            staff.CostCenterId = CostCenterId;
            // RoleId is stored as GarrilixRoleId without looking up a local role row.
            staff.GarrilixRoleId = RoleId;
            staff.RfId = RfId;
            staff.ForeignId = ForeignId;
            staff.Deleted = Deleted;
            staff.TimeModelId = TimeModelId;
            staff.TimeModelIdOddWeek = TimeModelIdOddWeek;
            staff.TimeModelRuleExlude = TimeModelRuleExlude;
            staff.StaffTypeId = StaffTypeId;

            // The dbService argument is never used, so the returned Staff holds only values taken
            // from this model.
            return staff;
        }
    }
}
