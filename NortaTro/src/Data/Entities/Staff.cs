/*
 * Describes one Staffs row as sqlite-net maps it: login data, a validity period, wage and
 * time-model defaults, and modification fields, with Id assigned by SQLite on insert.
 */
using SQLite;
using System;

namespace NortaTro.Data.Entities
{
    /// <summary>
    /// Local copy of an employee record; Id is the local SQLite key, while GarrilixId and
    /// GarrilixClientId hold the office system's identifiers.
    /// </summary>
    [Table("Staffs")]
    public class Staff : IEntityWithIdAndGarrilixId
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int ClientId { get; set; }
        public int GarrilixId { get; set; }
        public int GarrilixClientId { get; set; }
        public string Name { get; set; }
        public string Number { get; set; }
        public string LoginName { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// ValidSince and ValidUntil are nullable, so either bound of the validity period can be
        /// absent.
        /// </summary>
        public DateTime? ValidSince { get; set; }
        public DateTime? ValidUntil { get; set; }
        public DateTime? BirthDay { get; set; }
        public decimal? FactorHour { get; set; }
        public int Gender { get; set; }
        public int AddressId { get; set; }
        public int WageTypeDefault { get; set; }
        /// <summary>
        /// The three wage group defaults and OrderIdDefault are nullable ints, so no default need
        /// be set; WageTypeDefault is not nullable and is 0 on a new object.
        /// </summary>
        public int? WageGroupId1Default { get; set; }
        public int? WageGroupId2Default { get; set; }
        public int? WageGroupId3Default { get; set; }
        public int? OrderIdDefault { get; set; }
        public int? CostCenterId { get; set; }
        public int? GarrilixMobileSettingProfileId { get; set; }
        public int? GarrilixRoleId { get; set; }
        public string RfId { get; set; }
        public string ForeignId { get; set; }
        public int TimeModelId { get; set; }
        /// <summary>
        /// TimeModelIdOddWeek is nullable while TimeModelId is not, so only the first time model id
        /// always holds a value.
        /// </summary>
        public int? TimeModelIdOddWeek { get; set; }
        public string TimeModelRuleExlude { get; set; }
        public bool Valid { get; set; }
        public bool Visible { get; set; }
        public bool Deleted { get; set; }
        public int ModUserId { get; set; }
        public DateTime? ModTimeLocal { get; set; }
        public int? StaffTypeId { get; set; }
    }
}
