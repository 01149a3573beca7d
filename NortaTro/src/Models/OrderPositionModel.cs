/*
 * Turns an order position received from the server into a local OrderPos entity.
 * ConvertToEntityFromSync copies the server values, putting the server ids into the Garrilix
 * fields, then hands the entity to AddLocalIdsToOrderPosition. That helper fills in the local
 * article and order ids by looking up their server ids through the database service. A link
 * resolves only if the article or order is already stored locally when the position is converted.
 */
using System;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;

namespace NortaTro.Models
{
    /// <summary>
    /// Order position as received from the server. ArticleId and HeaderId are server ids; they are
    /// stored in ArticleGarrilixId and HeaderGarrilixId and resolved to local ids.
    /// </summary>
    public class OrderPositionModel : IModelForSyncDown
    {
        /// <summary>
        /// Server id of the position; it goes into GarrilixId, and the entity's local Id is not set
        /// here.
        /// </summary>
        public int Id { get; set; }
        public int ClientId { get; set; }
        public int? HeaderId { get; set; }
        public string PositionNumber { get; set; }
        public int? PositionTypeId { get; set; }
        public string Description { get; set; }
        public string Description2 { get; set; }
        public string Description3 { get; set; }
        public string Info { get; set; }
        public int Sort { get; set; }
        public decimal? Amount { get; set; }
        public string Unit { get; set; }
        public decimal? Price { get; set; }
        public int? PricePer { get; set; }
        public decimal? PurchasePrice { get; set; }
        /// <summary>
        /// Server id of the article; null means no article lookup takes place.
        /// </summary>
        public int? ArticleId { get; set; }
        public int? StockId { get; set; }
        public int? ParentId { get; set; }
        public int? EquipmentId { get; set; }
        public int? EquipmentMaintenanceId { get; set; }
        public int? EquipmentEventId { get; set; }
        public string Special { get; set; }
        public bool Visible { get; set; }
        public bool Valid { get; set; }
        public bool Deleted { get; set; }
        public DateTime Created { get; set; }
        public int CreateUserId { get; set; }
        public DateTime? ModTime { get; set; }
        public int ModUserId { get; set; }

        /// <summary>
        /// Sets the local ArticleId and HeaderId of the position from its ArticleGarrilixId and
        /// HeaderGarrilixId. An id whose row is not stored locally is left as it was. Returns the
        /// same position (null stays null).
        /// </summary>
        public async Task<OrderPos> AddLocalIdsToOrderPosition(OrderPos position, IDbService dbService)
        {
            if (position == null)
            {
                return null;
            }

            // The int cast is reached only for a non-null id, so a position without an article
            // keeps whatever local ArticleId it had.
            if (position.ArticleGarrilixId != null)
            {
                // Returns null while the article has not been synced, and then the local id is
                // simply not set.
                var article = await dbService.GetItemByGarrilixIdAsync<Article>((int)position.ArticleGarrilixId);
                if (article != null)
                {
                    position.ArticleId = article.Id;
                }
            }

            if (position.HeaderGarrilixId != null)
            {
                // Same as for the article: an order not yet stored locally leaves HeaderId
                // unchanged.
                var order = await dbService.GetItemByGarrilixIdAsync<Order>((int)position.HeaderGarrilixId);
                if (order != null)
                {
                    position.HeaderId = order.Id;
                }
            }

            return position;
        }

        /// <summary>
        /// Server Id becomes GarrilixId; article and header are resolved to local ids.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            // Only ArticleGarrilixId and HeaderGarrilixId are filled here; for example, server
            // ArticleId 57 becomes ArticleGarrilixId 57, and if the local article with GarrilixId
            // 57 has Id 3, ArticleId becomes 3 in the lookup.
            var position = new OrderPos
            {
                GarrilixId = Id,
                ClientId = ClientId,
                HeaderGarrilixId = HeaderId,
                PositionNumber = PositionNumber,
                PositionTypeId = PositionTypeId,
                Description = Description,
                Description2 = Description2,
                Description3 = Description3,
                Info = Info,
                Sort = Sort,
                Amount = Amount,
                Unit = Unit,
                Price = Price,
                PricePer = PricePer,
                PurchasePrice = PurchasePrice,
                ArticleGarrilixId = ArticleId,
                StockId = StockId,
                ParentId = ParentId,
                EquipmentId = EquipmentId,
                EquipmentMaintenanceId = EquipmentMaintenanceId,
                EquipmentEventId = EquipmentEventId,
                Special = Special,
                Visible = Visible,
                Valid = Valid,
                Deleted = Deleted,
                Created = Created,
                CreateUserId = CreateUserId,
                ModTime = ModTime,
                ModUserId = ModUserId
            };

            // The position was just created, so the helper's null branch is never taken on this
            // path; the result is returned as object for the sync interface.
            return await AddLocalIdsToOrderPosition(position, dbService);
        }
    }
}
