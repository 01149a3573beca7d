using System;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;

namespace NortaTro.Models
{
    /// <summary>
    /// Position of a proof of performance. Listed in the app, sent to the server with PostData and
    /// received from it during sync. In a model from the server HeaderId, OrderId, OrderPositionId,
    /// DeliveryNotePositionId, WageId and CreateUserId are server ids; in a model made from a local
    /// entity the Garrilix* fields hold the server ids.
    /// </summary>
    public class ProofOfPerformancePositionModel : TransferModelBase, IModelForSyncDown
    {
        public int? HeaderId { get; set; }
        public int? GarrilixHeaderId { get; set; }
        public string PositionNumber { get; set; }
        public int? PositionTypeId { get; set; }
        public string ForeignId { get; set; }
        public string Description { get; set; }
        public string Info { get; set; }
        public int Sort { get; set; }
        public decimal? Amount { get; set; }
        public string Unit { get; set; }
        public int? OrderId { get; set; }
        public int? GarrilixOrderId { get; set; }
        /// <summary>
        /// Document number of the order; sent to the server with the position.
        /// </summary>
        public string OrderNumber { get; set; }
        public int? OrderPositionId { get; set; }
        public int? GarrilixOrderPositionId { get; set; }
        public int? DeliveryNotePositionId { get; set; }
        public int? GarrilixDeliveryNotePositionId { get; set; }
        public int? WageOrderBookingId { get; set; }
        public int? GarrilixWageOrderBookingId { get; set; }
        public int? WageId { get; set; }
        public int? GarrilixWageId { get; set; }
        public string ArticleNumber { get; set; }
        /// <summary>
        /// The position's article (its unit is listed in the position overlay).
        /// </summary>
        public Article Article { get; set; }
        public DateTime Created { get; set; }
        public DateTime? ModTime { get; set; }
        public int ModUserId { get; set; }
        public int ModGarrilixUserId { get; set; }
        public int CreateUserId { get; set; }
        public int CreateGarrilixUserId { get; set; }
        public bool Valid { get; set; }
        public bool Visible { get; set; }
        /// <summary>
        /// Local id of the position, sent to the server so it can tell which device record it came
        /// from.
        /// </summary>
        public int ProofOfPerformancePosIdClient { get; set; }
        /// <summary>
        /// Name of the staff member of the wage the position was made from; shown in the list of
        /// open positions.
        /// </summary>
        public string WageStaffName { get; set; }
        /// <summary>
        /// The wage the position was made from is an extra effort ("Regie"); the list of open
        /// positions filters on it.
        /// </summary>
        public bool WageAfterEffort { get; set; }

        /// <summary>
        /// Description with the info text on a second line when there is one.
        /// </summary>
        public string FullDescription => string.IsNullOrEmpty(Info) ? Description : Description + "\n" + Info;

        /// <summary>
        /// Fills this model from a stored position and returns it. The order number is looked up
        /// from the position's order when it is stored locally.
        /// </summary>
        public async Task<ProofOfPerformancePositionModel> PrepareProofOfPerformancePositionModel(ProofOfPerformancePos popPos, IDbService dbService)
        {
            Id = popPos.Id;
            GarrilixId = popPos.GarrilixId;
            ClientId = popPos.ClientId;
            HeaderId = popPos.HeaderId;
            GarrilixHeaderId = popPos.GarrilixHeaderId;
            PositionNumber = popPos.PositionNumber;
            PositionTypeId = popPos.PositionTypeId;
            ForeignId = popPos.ForeignId;
            Description = popPos.Description;
            Info = popPos.Info;
            Sort = popPos.Sort;
            Amount = popPos.Amount;
            Unit = popPos.Unit;
            OrderId = popPos.OrderId;
            GarrilixOrderId = popPos.GarrilixOrderId;
            OrderPositionId = popPos.OrderPositionId;
            GarrilixOrderPositionId = popPos.GarrilixOrderPositionId;
            DeliveryNotePositionId = popPos.DeliveryNotePositionId;
            GarrilixDeliveryNotePositionId = popPos.GarrilixDeliveryNotePositionId;
            WageOrderBookingId = popPos.WageOrderBookingId;
            GarrilixWageOrderBookingId = popPos.GarrilixWageOrderBookingId;
            WageId = popPos.WageId;
            GarrilixWageId = popPos.GarrilixWageId;
            ArticleNumber = popPos.ArticleNumber;
            Created = popPos.Created;
            ModTime = popPos.ModTime;
            ModUserId = popPos.ModUserId;
            ModGarrilixUserId = popPos.ModGarrilixUserId;
            CreateUserId = popPos.CreateUserId;
            CreateGarrilixUserId = popPos.CreateGarrilixUserId;
            Valid = popPos.Valid;
            Visible = popPos.Visible;

            if (dbService != null && GarrilixOrderId.HasValue)
            {
                var order = await dbService.GetItemByGarrilixIdAsync<Order>(GarrilixOrderId.Value);
                if (order != null)
                {
                    OrderNumber = order.DocumentNumber;
                }
            }

            if (dbService != null)
            {
                // By the article number, else the article of the order or delivery note position
                // the position was taken from.
                int? articleId = OrderPositionId.HasValue ? (await dbService.Database.Table<OrderPos>().Where(i => i.Id == OrderPositionId.Value).FirstOrDefaultAsync())?.ArticleId
                    : DeliveryNotePositionId.HasValue ? (await dbService.GetItemByLocalIdAsync<DeliveryNotePos>(DeliveryNotePositionId.Value))?.ArticleId : null;
                Article = !string.IsNullOrEmpty(ArticleNumber) ? await dbService.Database.Table<Article>().Where(i => i.Number == ArticleNumber).FirstOrDefaultAsync()
                    : articleId.HasValue ? await dbService.GetItemByLocalIdAsync<Article>(articleId.Value) : null;
            }

            return this;
        }

        /// <summary>
        /// Builds the local position the way SyncUpdateProofOfPerformancePosition updates one:
        /// server ids go into the Garrilix columns and the local ids are looked up from them. Ids
        /// not stored locally stay unset (0 or null).
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            var pos = new ProofOfPerformancePos
            {
                GarrilixId = Id,
                ClientId = base.ClientId,
                Amount = Amount,
                ArticleNumber = ArticleNumber,
                Created = Created,
                CreateGarrilixUserId = CreateUserId,
                GarrilixDeliveryNotePositionId = DeliveryNotePositionId,
                Description = Description,
                ForeignId = ForeignId,
                Info = Info,
                GarrilixHeaderId = HeaderId,
                GarrilixOrderId = OrderId,
                GarrilixOrderPositionId = OrderPositionId,
                PositionNumber = PositionNumber,
                PositionTypeId = PositionTypeId,
                Sort = Sort,
                Unit = Unit,
                Valid = Valid,
                Visible = Visible,
                GarrilixWageId = WageId,
                GarrilixWageOrderBookingId = WageOrderBookingId,
                ModTime = ModTime,
                ModGarrilixUserId = ModUserId
            };

            if (pos.GarrilixWageId.HasValue)
            {
                var wage = await dbService.GetItemByGarrilixIdAsync<Wage>(pos.GarrilixWageId.Value);
                if (wage != null)
                {
                    pos.WageId = wage.Id;
                }
            }

            if (pos.GarrilixOrderId.HasValue)
            {
                var order = await dbService.GetItemByGarrilixIdAsync<Order>(pos.GarrilixOrderId.Value);
                if (order != null)
                {
                    pos.OrderId = order.Id;
                }
            }

            if (pos.GarrilixDeliveryNotePositionId.HasValue)
            {
                var dnPos = await dbService.GetItemByGarrilixIdAsync<DeliveryNotePos>(pos.GarrilixDeliveryNotePositionId.Value);
                if (dnPos != null)
                {
                    pos.DeliveryNotePositionId = dnPos.Id;
                }
            }

            if (pos.GarrilixHeaderId.HasValue)
            {
                var header = await dbService.GetItemByGarrilixIdAsync<ProofOfPerformance>(pos.GarrilixHeaderId.Value);
                if (header != null)
                {
                    pos.HeaderId = header.Id;
                }
            }

            var create = await dbService.GetItemByGarrilixIdAsync<Staff>(pos.CreateGarrilixUserId);
            pos.CreateUserId = create != null ? create.Id : 0;

            var mod = await dbService.GetItemByGarrilixIdAsync<Staff>(pos.ModGarrilixUserId);
            pos.ModUserId = mod != null ? mod.Id : 0;

            return pos;
        }
    }
}
