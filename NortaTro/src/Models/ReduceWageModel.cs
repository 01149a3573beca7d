/*
 * Carries one wage booking received from the server and turns it into a local Wage entity.
 * ConvertToEntityFromSync returns null for a record whose Valid flag is false. Otherwise it
 * resolves the incoming OrderId and StaffId, which hold server ids, to local order and staff rows
 * through the database service. A Wage is built only when both are found; otherwise null is
 * returned. Date is combined with the time-of-day strings TimeFrom and TimeTo into full
 * timestamps, and the entity is stamped with the current time as SyncDate.
 */
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;
using System;
using System.Threading.Tasks;
using Wage = NortaTro.Data.Entities.Wage;

namespace NortaTro.Models
{
    public  class ReduceWageModel : Interfaces.IModelForSyncDown
    {
        public int Id { get; set; }
        public int GarrilixId { get; set; }
        public int ClientId { get; set; }
        public DateTime? Date { get; set; }
        /// <summary>
        /// Holds the server staff id. ConvertToEntityFromSync looks it up with
        /// GetItemByGarrilixIdAsync and stores it as the entity's GarrilixStaffId.
        /// </summary>
        public int? StaffId { get; set; }
        public int? GarrilixStaffId { get; set; }     //ID des Mitarbeiters (Plus)
        public int WageTypeId { get; set; } 
        public decimal? Amount { get; set; }
        public string AmountString { get; set; }
        public string UnitString { get; set; }
        public decimal? AmountProofed { get; set; }
        public decimal? AmountOrder { get; set; }
        public string Description { get; set; }
        public string DescriptionOrder { get; set; }
        public string OrderName { get; set; }
        public string OrderNumber { get; set; }
        public string OrderSubject { get; set; }
        public string Info { get; set; }
        public string InfoOrder { get; set; }
        public int? ArticleId { get; set; }
        public decimal? Costs { get; set; }
        public decimal? CostsProofed { get; set; }
        public decimal? Price { get; set; }
        public decimal? PriceProofed { get; set; }
        public string State { get; set; }   //nur für APP Info
        /// <summary>
        /// Holds the server order id. ConvertToEntityFromSync resolves it through
        /// GetItemByGarrilixIdAsync; GarrilixOrderId on this model is not read there.
        /// </summary>
        public int? OrderId { get; set; }
        public int? GarrilixOrderId { get; set; }
        public int? ParentId { get; set; }
        public int? GarrilixParentId { get; set; }
        public DateTime? ExportDate { get; set; }
        public int? ProofedId { get; set; }     
        public int? Kind { get; set; }
        public int? AppointmentId { get; set; }
        public int? AvbId { get; set; }
        public int? OrderPositionId { get; set; }
        public int? DeliverynoteId { get; set; }
        public int? EquipmentId { get; set; }
        public int? GroupId1 { get; set; }
        public int? GroupId2 { get; set; }
        public int? GroupId3 { get; set; }        
        public string ReferenceId1 { get; set; }
        public string ReferenceId2 { get; set; }
        public string ReferenceId3 { get; set; }
        /// <summary>
        /// Parsed with Convert.ToDateTime, and only its time of day is kept.
        /// </summary>
        public string TimeFrom { get; set; }
        public string TimeTo { get; set; }
        public string ForeignId { get; set; }
        public int? WageAccountId { get; set; }
        public int? WageAccountTypeId { get; set; }
        public bool Valid { get; set; }   //not deleted
        public bool Visible { get; set; } //only for display 
        public string BookingInfo { get; set; }
        public string UsedRules { get; set; }
        public DateTime? Created { get; set; }
        public DateTime? ModTime { get; set; }
        public int CreateUserId { get; set; }
        public int ModUserId { get; set; }
        public bool Billable { get; set; }
        public string TeamMembers { get; set; }
        public string WageGroup1Display { get; set; }
        public string WageGroup2Display { get; set; }
        public string WageGroup3Display { get; set; }
        public string WageGroup1Name { get; set; }
        public string WageGroup2Name { get; set; }
        public string WageGroup3Name { get; set; }

        public bool AfterEffort { get; set; }
        public int? OrderPartGroupId { get; set; }
        public int? WageIdEndBooking { get; set; }
        public int? OrderIdEndBooking { get; set; }


        /// <summary>
        /// Returns a Wage, or null when the record should not be stored.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            // Returns before any database access, so flagged records cost no lookups.
            if (!Valid)
                return null;

            //Dateset überspringen, wenn StaffId nicht existiert

            int garrilixOrderId = 0;
            Data.Entities.Order localOrder = null;
            // Without an order id, localOrder stays null and the method ends with null.
            if (OrderId != null)
            {
                garrilixOrderId = (int)OrderId;
                localOrder = await dbService.GetItemByGarrilixIdAsync<Data.Entities.Order>(garrilixOrderId);
            }


            int staffId = 0;
            if (StaffId != null)
            {
                var staff = await dbService.GetItemByGarrilixIdAsync<Data.Entities.Staff>((int)StaffId);
                // A staff id that matches no local staff gives 0, which also ends in null.
                staffId = staff != null ? staff.Id : 0;
            }

            // When this holds, StaffId and OrderId are both non-null, so the casts in the
            // initializer below succeed. The new entity therefore always has a local order and a
            // local staff.
            if (staffId > 0 && localOrder != null)
            {
                DateTime? timeFromDate = null;
                if (TimeFrom != null)
                {
                    // Convert.ToDateTime on a time-only string yields today's date with that time.
                    // Subtracting today's ticks leaves only the time of day, which is then added
                    // to Date. For example, Date at midnight of some day with TimeFrom "07:30"
                    // gives that day at 07:30. This branch casts Date, so it needs Date set
                    // whenever TimeFrom is.
                    timeFromDate = new DateTime(((DateTime)Date).Ticks + Convert.ToDateTime(TimeFrom).Ticks - DateTime.Today.Ticks);
                }

                DateTime? timeToDate = null;
                if (TimeTo != null)
                {
                    // Like TimeFrom, the time of day from TimeTo is added to Date; without Date it
                    // is parsed on its own, so its date part is today.
                    timeToDate = Date != null
                        ? new DateTime(((DateTime)Date).Ticks + Convert.ToDateTime(TimeTo).Ticks - DateTime.Today.Ticks)
                        : Convert.ToDateTime(TimeTo);
                }

                // The server Id becomes GarrilixId; order name, number and subject are taken from
                // the local order, not from the received fields.
                var result = new Wage
                {
                    GarrilixId = Id,
                    ClientId = ClientId,
                    Date = Date,
                    Info = Info,
                    InfoOrder = InfoOrder,
                    Description = Description,
                    DescriptionOrder = DescriptionOrder,
                    ArticleId = ArticleId,
                    Costs = Costs,
                    CostsProofed = CostsProofed,
                    Price = Price,
                    PriceProofed = PriceProofed,
                    Amount = Amount,
                    AmountOrder = AmountOrder,
                    AmountProofed = AmountProofed,
                    GarrilixStaffId = (int)StaffId,
                    StaffId = staffId,
                    TimeFromDate = timeFromDate,
                    TimeToDate = timeToDate,
                    OrderId = localOrder.Id,
                    OrderName = localOrder.Name1,
                    OrderNumber = localOrder.DocumentNumber,
                    OrderSubject = localOrder.Subject,
                    GarrilixOrderId = garrilixOrderId,
                    ParentId = ParentId,
                    ExportDate = ExportDate,
                    ProofedId = ProofedId,
                    Kind = Kind,
                    AppointmentId = AppointmentId,
                    AvbId = AvbId,
                    OrderPositionId = OrderPositionId,
                    DeliverynoteId = DeliverynoteId,
                    EquipmentId = EquipmentId,
                    GroupId1 = GroupId1,
                    GroupId2 = GroupId2,
                    GroupId3 = GroupId3,
                    ReferenceId1 = ReferenceId1,
                    ReferenceId2 = ReferenceId2,
                    ReferenceId3 = ReferenceId3,
                    ForeignId = ForeignId,
                    WageAccountId = WageAccountId,
                    WageAccountTypeId = WageAccountTypeId,
                    WageTypeId = WageTypeId,
                    Valid = Valid,
                    Visible = Visible,
                    BookingInfo = BookingInfo,
                    UsedRules = UsedRules,
                    WageIdEndBooking = WageIdEndBooking,
                    OrderIdEndBooking = OrderIdEndBooking,
                    Billable = Billable,
                    AfterEffort = AfterEffort,
                    OrderPartGroupId = OrderPartGroupId,

                    SyncDate = DateTime.Now,

                    Created = Created,
                    CreateUserId = CreateUserId,
                    ModTime = ModTime,
                    ModUserId = ModUserId
                };

                // The entity is returned unsaved; storing it is left to the caller.
                return result;
            }

            // Reached when the local order or the local staff is missing.
            return null;
        }
    }


}
