using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;

namespace NortaTro.Models
{
    /// <summary>
    /// Member (contact address) of an order. Exchanged with the server in both directions; all
    /// ids in it (order, address, preferred communication entries) are server ids.
    /// </summary>
    public class DocumentOrderMemberAssignModel : TransferModelBase, IModelForSyncDown
    {
        public int OrderId { get; set; }
        public int AddressId { get; set; }
        public int? MemberTypeId { get; set; }
        public int? PreferedEmailComObjectId { get; set; }
        public int? PreferedPhoneComObjectId { get; set; }
        public string MemberFunction { get; set; }
        public bool EmailList { get; set; }
        public bool Member { get; set; }
        public bool Invited { get; set; }
        public string Description { get; set; }
        public string Info { get; set; }
        /// <summary>
        /// Tells the server to delete the assignment instead of saving it.
        /// </summary>
        public bool IsDeleteRecord { get; set; }

        /// <summary>
        /// The server ids go into the Garrilix columns and the local ids are looked up from them.
        /// A record not stored locally leaves its local id at 0 (or null);
        /// TransferOrder.UpdateDocumentOrderMemberAssigns fills missing address ids later.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            var entityItem = new DocumentOrderMemberAssign
            {
                GarrilixId = Id,
                ClientId = base.ClientId,
                GarrilixOrderId = OrderId,
                GarrilixAddressId = AddressId,
                MemberTypeId = MemberTypeId,
                GarrilixPreferedEmailComObjectId = PreferedEmailComObjectId,
                GarrilixPreferedPhoneComObjectId = PreferedPhoneComObjectId,
                MemberFunction = MemberFunction,
                EmailList = EmailList,
                Member = Member,
                Invited = Invited,
                Description = Description,
                Info = Info
            };

            Order localOrder = await dbService.GetItemByGarrilixIdAsync<Order>(OrderId);
            if (localOrder != null)
            {
                entityItem.OrderId = localOrder.Id;
            }

            Address localAddress = await dbService.GetItemByGarrilixIdAsync<Address>(AddressId);
            if (localAddress != null)
            {
                entityItem.AddressId = localAddress.Id;
            }

            if (PreferedEmailComObjectId.HasValue)
            {
                AddressComObject email = await dbService.GetItemByGarrilixIdAsync<AddressComObject>(PreferedEmailComObjectId.Value);
                if (email != null)
                {
                    entityItem.PreferedEmailComObjectId = email.Id;
                }
            }

            if (PreferedPhoneComObjectId.HasValue)
            {
                AddressComObject phone = await dbService.GetItemByGarrilixIdAsync<AddressComObject>(PreferedPhoneComObjectId.Value);
                if (phone != null)
                {
                    entityItem.PreferedPhoneComObjectId = phone.Id;
                }
            }

            return entityItem;
        }
    }
}
