using NortaTro.Models.Interfaces;
using System;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Services.Database;

namespace NortaTro.Models
{
    /// <summary>
    /// One wage account value for a staff member.
    /// </summary>
    public class StaffWageAccountModel : IModelForSyncDown
    {
        public int Id { get; set; }
        public int GarrilixId { get; set; }
        public int ClientId { get; set; }
        /// <summary>
        /// kann nicht verwendet werden, da in GarrilixModels StaffId - Garrilix StaffId zugeordnet ist!
        /// </summary>
        public int StaffId { get; set; }

        public int GarrilixStaffId { get; set; }
        public int AccountId { get; set; }

        public string Description { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string Info { get; set; }
        public int Sort { get; set; }
        public int? Kind { get; set; }

        /// <summary>
        /// 0 ... normales Konto, 
        /// 1 ... Dienstplankonto, 
        /// 2 ... Dienstplanvergütungskonto, 
        /// 3 ... Dienstplanprogrammbesetzungskonto, 
        /// 4 ... Dienstplanraumkonto, 
        /// 5 ... Dienstplanarbeitsbereichskonto, 
        /// 6 ... Dienstplanserviceartkonto, 
        /// 7 ... Dienstplanabwesenheitsartkonto, 
        /// 8 ... Dienstplanprogrammstatuskonto, 
        /// 9 ... Dienstplanbestellstatuskonto, 
        /// 10 ... Personalzutrittskonto, 
        /// 11 ... Personalzutrittsrechtkonto
        /// </summary>
        public int WageAccountTypeId { get; set; }
        /// <summary>
        /// Kept on the model only; FactorToPay, Special, Name, ShortName, Sort, Kind and
        /// WageAccountTypeId are not passed to the entity.
        /// </summary>
        public int FactorToPay { get; set; }
        public string Special { get; set; }
        public bool Visible { get; set; }
        public bool Valid { get; set; }
        public decimal? Value { get; set; } 
        public DateTime? ClosingDate { get; set; }
        public string ValueString { get; set; }

        /// <summary>
        /// Only the fields listed are copied. GarrilixId is not set on the entity and no local
        /// staff lookup is made.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            return new StaffWageAccount() 
            {
                ClientId = ClientId, 
                GarrilixStaffId = StaffId, 
                AccountId = AccountId, 
                Description = Description,
                Info = Info,
                Value = Value,
                Valid = Valid,
                ClosingDate = ClosingDate
            };
        }
    }
}
