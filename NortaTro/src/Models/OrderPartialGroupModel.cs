using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Data;
using NortaTro.Services.Database;

namespace NortaTro.Models
{
    /// <summary>
    /// Section (partial group) of an order with its positions. Edited in the app, sent to the
    /// server with PostData and received from it during sync. In a model from the server OrderId
    /// is the server order id; in a model made from a local entity it is the local order id and
    /// OrderGarrilixId the server one.
    /// </summary>
    public class OrderPartialGroupModel : TransferModelBase, INotifyPropertyChanged, IModelForSyncDown
    {
        private string _name;
        private string _description;
        private DateTime? _date;

        /// <summary>
        /// Positions start as an empty list, so a new section can be edited right away; a new
        /// section belongs to the logged-in client and is valid and visible (the list shows valid
        /// ones only, the server syncs a client's own rows only).
        /// </summary>
        public OrderPartialGroupModel()
        {
            Positions = new List<OrderPartialGroupPositionModel>();
            ClientId = App.clientId;
            Valid = true;
            Visible = true;
        }

        public string Name
        {
            get => _name;
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        public DateTime? Date
        {
            get => _date;
            set
            {
                if (_date != value)
                {
                    _date = value;
                    OnPropertyChanged("Date");
                }
            }
        }

        public string Info { get; set; }
        public string Info2 { get; set; }
        public int OrderId { get; set; }
        public int OrderGarrilixId { get; set; }
        public string ForeignId { get; set; }
        public string Number { get; set; }
        public int? Sort { get; set; }
        public int? StateId { get; set; }
        public DateTime? ValidFrom { get; set; }
        public DateTime? ValidTo { get; set; }
        public bool Visible { get; set; }
        public bool Valid { get; set; }
        public int CreateUserId { get; set; }
        public int ModUserId { get; set; }

        public List<OrderPartialGroupPositionModel> Positions { get; set; }

        /// <summary>
        /// Fills this model from a stored section and returns it. The positions are loaded only
        /// when a data service is given; their articles only when an article data service is given
        /// too. Without services (as for the upload) Positions stays empty.
        /// </summary>
        public async Task<OrderPartialGroupModel> ConvertFromEntity(OrderPartialGroup entity, OrderPartialGroupDataService orderPartialGroupDataService, ArticleDataService articleDataService)
        {
            Id = entity.Id;
            GarrilixId = entity.GarrilixId;
            ClientId = entity.ClientId;
            Name = entity.Name;
            Description = entity.Description;
            Info = entity.Info;
            Info2 = entity.Info2;
            OrderId = entity.OrderId;
            OrderGarrilixId = entity.OrderGarrilixId;
            ForeignId = entity.ForeignId;
            Number = entity.Number;
            Sort = entity.Sort;
            StateId = entity.StateId;
            Date = entity.Date;
            ValidFrom = entity.ValidFrom;
            ValidTo = entity.ValidTo;
            Visible = entity.Visible;
            Valid = entity.Valid;
            CreateUserId = entity.CreateUserId;
            ModUserId = entity.ModUserId;

            Positions = new List<OrderPartialGroupPositionModel>();
            if (orderPartialGroupDataService != null)
            {
                var positionEntities = await orderPartialGroupDataService.GetOrderPartialGroupPositionsByGroupId(entity.Id);
                if (positionEntities != null)
                {
                    // a deleted position stays stored with Valid = false
                    foreach (var positionEntity in positionEntities.Where(i => i.Valid))
                    {
                        Positions.Add(await new OrderPartialGroupPositionModel().ConvertFromEntity(positionEntity, articleDataService));
                    }
                }
            }

            return this;
        }

        /// <summary>
        /// Local entity with the ids as held by this model; the positions are stored separately.
        /// </summary>
        public OrderPartialGroup ConvertToEntity()
        {
            return new OrderPartialGroup
            {
                Id = Id,
                GarrilixId = GarrilixId,
                ClientId = ClientId,
                Name = Name,
                Description = Description,
                Info = Info,
                Info2 = Info2,
                OrderId = OrderId,
                OrderGarrilixId = OrderGarrilixId,
                ForeignId = ForeignId,
                Number = Number,
                Sort = Sort,
                StateId = StateId,
                Date = Date,
                ValidFrom = ValidFrom,
                ValidTo = ValidTo,
                Visible = Visible,
                Valid = Valid,
                CreateUserId = CreateUserId,
                ModUserId = ModUserId
            };
        }

        /// <summary>
        /// The server order id is kept in OrderGarrilixId and the local order id looked up from
        /// it; it stays 0 while the order is not stored locally.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            var entityItem = new OrderPartialGroup
            {
                GarrilixId = Id,
                ClientId = base.ClientId,
                Name = Name,
                Description = Description,
                Info = Info,
                Info2 = Info2,
                OrderGarrilixId = OrderId,
                ForeignId = ForeignId,
                Number = Number,
                Sort = Sort,
                StateId = StateId,
                Date = Date,
                ValidFrom = ValidFrom,
                ValidTo = ValidTo,
                Visible = Visible,
                Valid = Valid,
                CreateUserId = CreateUserId,
                ModUserId = ModUserId
            };

            Order localOrder = await dbService.GetItemByGarrilixIdAsync<Order>(OrderId);
            if (localOrder != null)
            {
                entityItem.OrderId = localOrder.Id;
            }

            return entityItem;
        }
    }
}
