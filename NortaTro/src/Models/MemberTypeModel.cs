/*
 * Holds a member type as delivered by the server sync. ConvertToEntityFromSync turns it into a
 * local MemberType, storing the server Id as GarrilixId and copying every other field unchanged.
 */
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;

namespace NortaTro.Models
{
    public class MemberTypeModel : IModelForSyncDown
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public string Name { get; set; }
        public string Info { get; set; }
        public int Kind { get; set; }
        public bool Visible { get; set; }
        public bool Valid { get; set; }
        public bool Deleted { get; set; }

        /// <summary>
        /// Server Id becomes GarrilixId.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            // The entity is built straight from the fields and returned with no awaited database
            // call, because no referenced row has to be looked up.
            return new MemberType
            {
                GarrilixId = Id,
                ClientId = ClientId,
                Name = Name,
                Info = Info,
                Kind = Kind,
                Visible = Visible,
                Valid = Valid,
                Deleted = Deleted
            };
        }
    }
}
