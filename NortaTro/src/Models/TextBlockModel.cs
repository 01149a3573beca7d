/*
 * Moves text blocks both ways: ConvertFromEntity builds a model from a stored TextBlock, and
 * ConvertToEntityFromSync turns a server record into a new TextBlock. Coming from the server,
 * StaffId and TextBlockGroupId are server ids and end up in the Garrilix fields; coming from the
 * entity, the local and Garrilix ids are copied separately.
 */
using NortaTro.Models.Interfaces;
using NortaTro.Data.Entities;
using NortaTro.Services.Database;
using System.Threading.Tasks;

namespace NortaTro.Models
{
    public class TextBlockModel : IModelForSyncDown
    {
        public int Id { get; set; }
        public int GarrilixId { get; set; }
        public int ClientId { get; set; }
        public string Name { get; set; }
        public string Text { get; set; }
        public string Info { get; set; }
        public int? StaffId { get; set; }
        public int? GarrilixStaffId { get; set; }
        public int TextBlockGroupId { get; set; }
        public int GarrilixTextBlockGroupId { get; set; }

        public bool Visible { get; set; }
        public bool Valid { get; set; }
        public bool Deleted { get; set; }
        /// <summary>
        /// Neither conversion sets this flag, so it is false on every model built here.
        /// </summary>
        public bool TextBlockIsEditable { get; set; }

        /// <summary>
        /// Reads only the passed entity and ignores the current instance's values; item must not be
        /// null.
        /// </summary>
        public TextBlockModel ConvertFromEntity(TextBlock item)
        {
            return new TextBlockModel
            {
                Deleted = item.Deleted,
                Id = item.Id,
                Name = item.Name,
                Text = item.Text,
                Valid = item.Valid,
                Visible = item.Visible,
                ClientId = item.ClientId,
                Info = item.Info,
                GarrilixId = item.GarrilixId,
                GarrilixStaffId = item.GarrilixStaffId,
                GarrilixTextBlockGroupId = item.GarrilixTextBlockGroupId,
                StaffId = item.StaffId,
                TextBlockGroupId = item.TextBlockGroupId
            };
        }

        /// <summary>
        /// Server StaffId and TextBlockGroupId land in the Garrilix fields. Only the staff id is
        /// resolved to a local row.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            var tb = new TextBlock
            {
                GarrilixId = Id,
                ClientId = ClientId,
                Name = Name,
                Text = Text,
                Info = Info,
                GarrilixStaffId = StaffId,
                GarrilixTextBlockGroupId = TextBlockGroupId,
                Visible = Visible,
                Valid = Valid,
                Deleted = Deleted
            };

            // For a text block without a staff the lookup does not run, and the entity's StaffId
            // is not touched.
            if (tb.GarrilixStaffId != null)
            {
                // save Id, not GarrilixId
                var staff = await dbService.GetItemByGarrilixIdAsync<Staff>(tb.GarrilixStaffId.Value);
                // An unknown staff gives 0: StaffId 12 with no local Staff whose GarrilixId is 12
                // yields StaffId 0 and GarrilixStaffId 12.
                tb.StaffId = staff == null ? 0 : staff.Id;
            }

            return tb;
        }
    }
}
