/*
 * Carries one appointment state received from the server and turns it into the local
 * AppointmentState entity. ConvertToEntityFromSync copies every property one to one and moves the
 * server Id to GarrilixId. StateType is kept as the raw number, so its meaning rests on the codes
 * listed on that property.
 */
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;

namespace NortaTro.Models
{
    /// <summary>
    /// Appointment state as received from the server.
    /// </summary>
    public class AppointmentStateModel : IModelForSyncDown
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// 1 = New
        /// 2 = Active
        /// 3 = Completed
        /// </summary>
        public int StateType { get; set; }
        public string ForeignId { get; set; }
        public bool Valid { get; set; }
        public bool Visible { get; set; }
        public bool Deleted { get; set; }
        public string Color { get; set; }

        /// <summary>
        /// Server Id becomes GarrilixId; nothing has to be resolved locally.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            // The method contains no await, so it runs synchronously and returns a task that has
            // already finished, holding the new entity.
            return new AppointmentState
            {
                GarrilixId = Id,
                ClientId = ClientId,
                Name = Name,
                Description = Description,
                StateType = StateType,
                ForeignId = ForeignId,
                Valid = Valid,
                Visible = Visible,
                Deleted = Deleted,
                Color = Color
            };
        }
    }
}
