/*
 * Converts a mobile setting definition received from the server into a SysMobileSetting entity by
 * copying its name, alias, description, type values and sort order, without any database access.
 */
using System;

using System.Threading.Tasks;
using NortaTro.Models.Interfaces;
using NortaTro.Data.Entities;
using NortaTro.Services.Database;

namespace NortaTro.Models
{
    public class SysMobileSettingModel : IModelForSyncDown
    {
        public int Id { get; set; }
        public int GarrilixId { get; set; }

        public string Name { get; set; }
        public string Alias { get; set; }
        public string Description { get; set; }
        public int? Type { get; set; }
        /// <summary>
        /// TypeSub is a string here while Type is a nullable number; both are copied unchanged.
        /// </summary>
        public string TypeSub { get; set; }
        public int? Sort { get; set; }
        public int TypeIntern { get; set; }

        /// <summary>
        /// Copies every field except the incoming GarrilixId; the server Id is used as GarrilixId
        /// instead.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            return new SysMobileSetting
            {
                GarrilixId = Id,
                Name = Name,
                Alias = Alias,
                Description = Description,
                Type = Type,
                TypeIntern = TypeIntern,
                TypeSub = TypeSub,
                Sort = Sort
            };
        }

    }
}
