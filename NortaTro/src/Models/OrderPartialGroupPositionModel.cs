using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Data;
using NortaTro.Services.Database;

namespace NortaTro.Models
{
    /// <summary>
    /// Position of an order section. GroupId is the local section id, GroupGarrilixId its server
    /// id (the upload puts the server id into GroupId). ArticleId is the server id of the article,
    /// as sync stores it.
    /// </summary>
    public class OrderPartialGroupPositionModel : TransferModelBase, IModelForSyncDown
    {
        private Article _article;

        public int GroupId { get; set; }
        public int GroupGarrilixId { get; set; }
        public string Description { get; set; }
        public string Info { get; set; }
        public int? ArticleId { get; set; }
        public double Amount { get; set; }
        public string Unit { get; set; }
        public int? Type { get; set; }
        public string Number { get; set; }
        public int? Sort { get; set; }
        public bool Visible { get; set; }
        public bool Valid { get; set; }

        /// <summary>
        /// Article of the position. Setting it (as the article selection does) takes over the
        /// article's server id, description and unit.
        /// </summary>
        public Article Article
        {
            get => _article;
            set
            {
                _article = value;
                if (_article != null)
                {
                    ArticleId = _article.GarrilixId;
                    Description = _article.Description;
                    Unit = _article.Unit;
                }
            }
        }

        /// <summary>
        /// Fills this model from a stored position and returns it. The article is loaded only when
        /// an article data service is given; the stored description and unit are kept.
        /// </summary>
        public async Task<OrderPartialGroupPositionModel> ConvertFromEntity(OrderPartialGroupPosition entity, ArticleDataService articleDataService)
        {
            Id = entity.Id;
            GarrilixId = entity.GarrilixId;
            ClientId = entity.ClientId;
            GroupId = entity.GroupId;
            GroupGarrilixId = entity.GroupGarrilixId;
            Description = entity.Description;
            Info = entity.Info;
            ArticleId = entity.ArticleId;
            Amount = entity.Amount;
            Unit = entity.Unit;
            Type = entity.Type;
            Number = entity.Number;
            Sort = entity.Sort;
            Visible = entity.Visible;
            Valid = entity.Valid;

            if (articleDataService != null && entity.ArticleId.HasValue)
            {
                // The backing field is set directly, so the stored description and unit stay.
                _article = await articleDataService.GetArticleByGarrilixIdAsync(entity.ArticleId.Value);
            }

            return this;
        }

        public OrderPartialGroupPosition ConvertToEntity()
        {
            return new OrderPartialGroupPosition
            {
                Id = Id,
                GarrilixId = GarrilixId,
                ClientId = ClientId,
                GroupId = GroupId,
                GroupGarrilixId = GroupGarrilixId,
                Description = Description,
                Info = Info,
                ArticleId = ArticleId,
                Amount = Amount,
                Unit = Unit,
                Type = Type,
                Number = Number,
                Sort = Sort,
                Visible = Visible,
                Valid = Valid
            };
        }

        /// <summary>
        /// GroupId from the server is the section's server id; the local section id is looked up
        /// from it and stays 0 while the section is not stored locally.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            var entityItem = new OrderPartialGroupPosition
            {
                GarrilixId = Id,
                ClientId = base.ClientId,
                GroupGarrilixId = GroupId,
                Description = Description,
                Info = Info,
                ArticleId = ArticleId,
                Amount = Amount,
                Unit = Unit,
                Type = Type,
                Number = Number,
                Sort = Sort,
                Visible = Visible,
                Valid = Valid
            };

            OrderPartialGroup localGroup = await dbService.GetItemByGarrilixIdAsync<OrderPartialGroup>(GroupId);
            if (localGroup != null)
            {
                entityItem.GroupId = localGroup.Id;
            }

            return entityItem;
        }
    }
}
