using System;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;

namespace NortaTro.Models
{
    /// <summary>
    /// Position of a delivery note. Edited in the app, sent to the server with PostData and
    /// received from it during sync. In a model from the server HeaderId, ArticleId, OrderId,
    /// CreateUserId and ModUserId are server ids; in a model made from a local entity the
    /// Garrilix* fields hold the server ids.
    /// </summary>
    public class DeliveryNotePositionModel : TransferModelBase, IModelForSyncDown
    {
        private string _description;
        private decimal? _amount;

        public int? HeaderId { get; set; }
        public int? GarrilixHeaderId { get; set; }
        public string PositionNumber { get; set; }
        public int? PositionTypeId { get; set; }
        public string ForeignId { get; set; }
        public string Description
        {
            get => _description;
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged(nameof(Description));
                }
            }
        }
        public string Info { get; set; }
        public int Sort { get; set; }
        public decimal? Amount
        {
            get => _amount;
            set
            {
                if (_amount != value)
                {
                    _amount = value;
                    OnPropertyChanged(nameof(Amount));
                }
            }
        }
        public string Unit { get; set; }
        public int? PricePer { get; set; }
        public decimal? Price { get; set; }
        public decimal? PurchasePrice { get; set; }
        public int? ArticleId { get; set; }
        public int? GarrilixArticleId { get; set; }
        /// <summary>
        /// The position's article (its unit is listed in the position overlay).
        /// </summary>
        public Article Article { get; set; }
        public int? StockId { get; set; }
        public string ChargeId { get; set; }
        public int? ParentId { get; set; }
        public int? OrderId { get; set; }
        public int? GarrilixOrderId { get; set; }
        /// <summary>
        /// Document number of the order; sent to the server with the position.
        /// </summary>
        public string OrderNumber { get; set; }
        public int? OrderPositionId { get; set; }
        public int? GarrilixOrderPositionId { get; set; }
        public int? OrderPartialGroupPositionId { get; set; }
        public int? EquipmentId { get; set; }
        public DateTime Created { get; set; }
        public int CreateUserId { get; set; }
        public int CreateGarrilixUserId { get; set; }
        public DateTime? ModTime { get; set; }
        public int ModUserId { get; set; }
        public int ModGarrilixUserId { get; set; }
        public DateTime? CreatedLocal { get; set; }
        public bool Valid { get; set; }
        public bool Visible { get; set; }
        /// <summary>
        /// Local id of the position, sent to the server so it can tell which device record it came
        /// from.
        /// </summary>
        public int DeliveryNotePosIdClient { get; set; }
        /// <summary>
        /// Single-use mode of the position's article.
        /// </summary>
        public bool ArticleSingleUsedMode { get; set; }
        /// <summary>
        /// True when a proof of performance position refers to this position, so it must not be
        /// deleted.
        /// </summary>
        public bool IsProofOfPerformancePosition { get; set; }

        /// <summary>
        /// New, unsaved position (Id 0) for a scanned article with the given quantity.
        /// </summary>
        public DeliveryNotePositionModel PreparePositionFromArticle(Article article, int positionNumber, int orderId, int garrilixOrderId, decimal amount)
        {
            ClientId = article.ClientId;
            PositionNumber = positionNumber.ToString();
            PositionTypeId = 0;
            Description = article.Description;
            Info = article.Info;
            ArticleId = article.Id;
            GarrilixArticleId = article.GarrilixId;
            ArticleSingleUsedMode = article.SingleUsedMode;
            Amount = amount;
            Unit = article.Unit;
            Price = article.Price1;
            PurchasePrice = article.PurchasePrice;
            OrderId = orderId;
            GarrilixOrderId = garrilixOrderId;
            Created = DateTime.Now;
            Valid = true;
            Visible = true;
            return this;
        }

        /// <summary>
        /// New, unsaved position (Id 0) for an article picked in the article selection; the
        /// quantity is the one entered there.
        /// </summary>
        public DeliveryNotePositionModel PreparePositionFromArticleModel(ArticleModel article, int positionNumber, int orderId, int garrilixOrderId)
        {
            ClientId = article.ClientId;
            PositionNumber = positionNumber.ToString();
            PositionTypeId = 0;
            Description = article.Description;
            Info = article.Info;
            ArticleId = article.Id;
            GarrilixArticleId = article.GarrilixId;
            ArticleSingleUsedMode = article.SingleUsedMode;
            Amount = article.PositionAmount;
            Unit = article.Unit;
            Price = article.Price1;
            PurchasePrice = article.PurchasePrice;
            OrderId = orderId;
            GarrilixOrderId = garrilixOrderId;
            Created = DateTime.Now;
            Valid = true;
            Visible = true;
            return this;
        }

        /// <summary>
        /// Builds the local position the way SyncUpdateDeliveryNotePosition updates one: server ids
        /// go into the Garrilix columns and the local header, article, order and user ids are
        /// looked up from them. Ids not stored locally stay unset (0 or null).
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            var delNotePos = new DeliveryNotePos
            {
                GarrilixId = Id,
                ClientId = base.ClientId,
                GarrilixHeaderId = HeaderId,
                PositionNumber = PositionNumber,
                PositionTypeId = PositionTypeId,
                ForeignId = ForeignId,
                Description = Description,
                Info = Info,
                Sort = Sort,
                Amount = Amount,
                Unit = Unit,
                PricePer = PricePer,
                Price = Price,
                PurchasePrice = PurchasePrice,
                GarrilixArticleId = ArticleId,
                StockId = StockId,
                ChargeId = ChargeId,
                ParentId = ParentId,
                GarrilixOrderId = OrderId,
                GarrilixOrderPositionId = GarrilixOrderPositionId,
                OrderPartialGroupPositionId = OrderPartialGroupPositionId,
                EquipmentId = EquipmentId,
                Created = Created,
                CreateGarrilixUserId = CreateUserId,
                ModTime = ModTime,
                ModGarrilixUserId = ModUserId,
                Valid = Valid,
                Visible = Visible
            };

            if (delNotePos.GarrilixHeaderId.HasValue)
            {
                var header = await dbService.GetItemByGarrilixIdAsync<DeliveryNote>(delNotePos.GarrilixHeaderId.Value);
                if (header != null)
                {
                    delNotePos.HeaderId = header.Id;
                }
            }

            if (delNotePos.GarrilixArticleId.HasValue)
            {
                var article = await dbService.GetItemByGarrilixIdAsync<Article>(delNotePos.GarrilixArticleId.Value);
                if (article != null)
                {
                    delNotePos.ArticleId = article.Id;
                }
            }

            if (delNotePos.GarrilixOrderId.HasValue)
            {
                var order = await dbService.GetItemByGarrilixIdAsync<Order>(delNotePos.GarrilixOrderId.Value);
                if (order != null)
                {
                    delNotePos.OrderId = order.Id;
                }
            }

            var createUser = await dbService.GetItemByGarrilixIdAsync<Staff>(delNotePos.CreateGarrilixUserId);
            if (createUser != null)
            {
                delNotePos.CreateUserId = createUser.Id;
            }

            var modUser = await dbService.GetItemByGarrilixIdAsync<Staff>(delNotePos.ModGarrilixUserId);
            if (modUser != null)
            {
                delNotePos.ModUserId = modUser.Id;
            }

            return delNotePos;
        }
    }
}
