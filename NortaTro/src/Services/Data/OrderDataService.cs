using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Models;
using NortaTro.Services.Database;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace NortaTro.Services.Data
{
    /// <summary>
    /// Order related data that is not a plain order lookup (those are in GetOrderDataService):
    /// new orders, the recently used orders of a staff member and the order members
    /// (DocumentOrderMemberAssign).
    /// </summary>
    public class OrderDataService : BaseDataService
    {
        /// <summary>
        /// How many recent orders are kept per staff member.
        /// </summary>
        private const int MaxRecentOrders = 20;

        /// <summary>
        /// SysComType of e-mail entries (1 and 2 are phone, 5 website).
        /// </summary>
        private const int SysComTypeEmail = 3;

        private TransferStackDataService _transferStackDataService { get; }

        public OrderDataService(LogService logService, IDbService dbService, TransferStackDataService transferStackDataService) : base(logService, dbService)
        {
            _transferStackDataService = transferStackDataService;
        }

        #region New orders

        /// <summary>
        /// Stores a new order of this app (from a template or empty) and queues it as InsertOrder.
        /// It has no server id, number or barcode yet and is in the normal state 0, so it shows in
        /// the orders list. Returns the local id, 0 on failure.
        /// </summary>
        public async Task<int> InsertOrderAsync(OrderModel orderModel)
        {
            try
            {
                Order order = (Order)await orderModel.ConvertToEntityFromSync(_dbService);
                order.GarrilixId = 0;
                order.DocumentNumber = null;
                order.Barcode = null;
                order.ForeignId = 0;
                order.InternalState = 0;
                order.ClientId = _clientId;
                order.Date = DateTime.Today;
                order.Valid = order.Visible = true;
                order.ModUserId = _garrilixStaffId;
                order.ModTimeLocal = DateTime.Now;
                await _dbService.InsertDbEntry(order);

                await _transferStackDataService.InsertTransferStackItemAsync(new TransferStack
                {
                    Type = TransferStackType.InsertOrder,
                    ObjectId = order.Id,
                    ObjectDescription = order.Subject,
                    GarrilixStaffId = _garrilixStaffId,
                    ClientId = _clientId
                });
                return order.Id;
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e);
            }
            return 0;
        }

        #endregion

        #region Recent orders

        /// <summary>
        /// Puts the order on top of the staff member's recent orders: an existing entry gets a new
        /// time and reason, otherwise one is added. Entries beyond the newest 20 of that staff
        /// member are removed. Nothing happens for an order that is not stored locally.
        /// </summary>
        /// <param name="usedFor">why the order was used, e.g. "Wage" or "DeliveryNote"</param>
        public async Task UpdateRecentOrders(int garrilixStaffId, int orderGarrilixId, string usedFor)
        {
            try
            {
                if (orderGarrilixId <= 0)
                    return;

                Order order = await _dbService.AttemptAndRetry(() =>
                    database.Table<Order>().Where(i => i.GarrilixId == orderGarrilixId).FirstOrDefaultAsync(), 10);
                if (order == null)
                    return;

                RecentOrder recentOrder = await _dbService.AttemptAndRetry(() =>
                    database.Table<RecentOrder>().Where(i => i.garrilixStaffId == garrilixStaffId && i.OrderGarrilixId == orderGarrilixId).FirstOrDefaultAsync(), 10);

                if (recentOrder != null)
                {
                    recentOrder.LastUsed = DateTime.Now;
                    recentOrder.UsedFor = usedFor;
                    recentOrder.OrderLocalId = order.Id;
                    await _dbService.UpdateDbEntry(recentOrder);
                }
                else
                {
                    recentOrder = new RecentOrder
                    {
                        OrderLocalId = order.Id,
                        OrderGarrilixId = orderGarrilixId,
                        garrilixStaffId = garrilixStaffId,
                        LastUsed = DateTime.Now,
                        UsedFor = usedFor
                    };
                    await _dbService.InsertDbEntry(recentOrder);
                }

                List<RecentOrder> recentOrders = await _dbService.AttemptAndRetry(() =>
                    database.Table<RecentOrder>().Where(i => i.garrilixStaffId == garrilixStaffId).ToListAsync(), 10);

                // Newest first; everything after the first 20 is removed.
                foreach (RecentOrder oldEntry in recentOrders.OrderByDescending(i => i.LastUsed).ThenByDescending(i => i.Id).Skip(MaxRecentOrders).ToList())
                {
                    await _dbService.DeleteDbEntry(oldEntry);
                }
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e);
            }
        }

        #endregion

        #region Order members

        /// <summary>
        /// The member rows (DocumentOrderMemberAssign) of the order with this server id. Never
        /// null.
        /// </summary>
        public async Task<List<DocumentOrderMemberAssign>> GetOrderMembersAsOrderMemberAssignsAsync(int garrilixOrderId)
        {
            try
            {
                return await _dbService.AttemptAndRetry(() =>
                    database.Table<DocumentOrderMemberAssign>().Where(i => i.GarrilixOrderId == garrilixOrderId).ToListAsync(), 10);
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e);
            }
            return new List<DocumentOrderMemberAssign>();
        }

        /// <summary>
        /// The members of the order with this server id as shown in the member lists (see
        /// GetOrderMemberAsync). Members whose address is not stored locally are left out. Never
        /// null.
        /// </summary>
        public async Task<List<MemberModel>> GetOrderMembersAsync(int garrilixOrderId)
        {
            List<MemberModel> members = new List<MemberModel>();
            try
            {
                foreach (DocumentOrderMemberAssign assign in await GetOrderMembersAsOrderMemberAssignsAsync(garrilixOrderId))
                {
                    MemberModel member = await GetOrderMemberAsync(assign);
                    if (member != null)
                        members.Add(member);
                }
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e);
            }
            return members.OrderBy(i => i.Name).ToList();
        }

        /// <summary>
        /// The member of this member row: address name, member type, function, texts and the
        /// address's communication entries, split into e-mail and phone entries, with the
        /// preferred ones (the stored preference, else the first entry). A row without a local
        /// address id gets it here. Null when the address is not stored locally.
        /// </summary>
        public async Task<MemberModel> GetOrderMemberAsync(DocumentOrderMemberAssign assign)
        {
            Address address = await _dbService.AttemptAndRetry(() =>
                database.Table<Address>().Where(i => i.GarrilixId == assign.GarrilixAddressId).FirstOrDefaultAsync(), 10);
            if (address == null)
                return null;
            assign.AddressId = address.Id;

            // Resolved here and not in the constructor: ComObjectDataService itself depends on
            // this service.
            var comObjectDataService = ViewModels.Base.ViewModelLocator.Resolve<ComObjectDataService>();
            List<ComType> comTypes = await comObjectDataService.GetAllComTypesAsync() ?? new List<ComType>();
            List<SysComType> sysComTypes = await comObjectDataService.GetAllSysComTypesAsync() ?? new List<SysComType>();
            List<MemberType> memberTypes = await GetMemberTypesAsync();

            // Entries of the address and of its sub-addresses, in a stable order.
            List<AddressComObjectModel> comObjects = new List<AddressComObjectModel>();
            List<AddressComObject> addressComObjects = await comObjectDataService.GetComObjectsForAddress(assign.GarrilixAddressId);
            if (addressComObjects != null)
            {
                foreach (AddressComObject comObject in addressComObjects.OrderBy(i => i.ComTypeId).ThenBy(i => i.GarrilixId))
                {
                    ComType comType = comTypes.FirstOrDefault(i => i.GarrilixId == comObject.ComTypeId);
                    AddressComObjectModel comObjectModel = new AddressComObjectModel().ConvertFromEntity(comObject, comType, sysComTypes);
                    if (comObjectModel != null)
                        comObjects.Add(comObjectModel);
                }
            }

            List<AddressComObjectModel> emailComObjects = comObjects.Where(i => i.SysComTypeId == SysComTypeEmail).ToList();
            List<AddressComObjectModel> phoneComObjects = comObjects.Where(i => i.SysComTypeId == 1 || i.SysComTypeId == 2).ToList();

            return new MemberModel
            {
                OrderMemberAssign = assign,
                Name = string.Join(" ", new[] { address.Name1, address.Name2 }.Where(i => !string.IsNullOrWhiteSpace(i))),
                AddressId = address.Id,
                GarrilixAddressId = address.GarrilixId,
                MemberType = assign.MemberTypeId.HasValue ? memberTypes.FirstOrDefault(i => i.GarrilixId == assign.MemberTypeId.Value) : null,
                MemberFunction = assign.MemberFunction,
                Description = assign.Description,
                Info = assign.Info,
                EmailList = assign.EmailList,
                ComObjects = new ObservableCollection<AddressComObjectModel>(comObjects),
                EmailComObjects = new ObservableCollection<AddressComObjectModel>(emailComObjects),
                PhoneComObjects = new ObservableCollection<AddressComObjectModel>(phoneComObjects),
                PreferedEmailComObject = emailComObjects.FirstOrDefault(i => i.Id == assign.PreferedEmailComObjectId) ?? emailComObjects.FirstOrDefault(),
                PreferedPhoneComObject = phoneComObjects.FirstOrDefault(i => i.Id == assign.PreferedPhoneComObjectId) ?? phoneComObjects.FirstOrDefault(),
                hasMail = emailComObjects.Count > 0,
                hasPhone = phoneComObjects.Count > 0
            };
        }

        /// <summary>
        /// The member types that can be chosen, by name. Never null.
        /// </summary>
        public async Task<List<MemberType>> GetMemberTypesAsync()
        {
            try
            {
                return await _dbService.AttemptAndRetry(() =>
                    database.Table<MemberType>().Where(i => i.Valid && !i.Deleted).OrderBy(i => i.Name).ToListAsync(), 10);
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e);
            }
            return new List<MemberType>();
        }

        /// <summary>
        /// Stores a new member row and queues it (InsertOrderMemberAssign).
        /// </summary>
        public async Task InsertOrderMemberAssign(DocumentOrderMemberAssign assign)
        {
            try
            {
                await _dbService.InsertDbEntry(assign);
                await QueueOrderMemberAssign(TransferStackType.InsertOrderMemberAssign, assign, null);
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e);
            }
        }

        /// <summary>
        /// Stores the changed member row and queues it (UpdateOrderMemberAssign).
        /// </summary>
        public async Task UpdateOrderMemberAssign(DocumentOrderMemberAssign assign)
        {
            try
            {
                await _dbService.UpdateDbEntry(assign);
                await QueueOrderMemberAssign(TransferStackType.UpdateOrderMemberAssign, assign, null);
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e);
            }
        }

        /// <summary>
        /// Removes the member row and queues its removal (DeleteOrderMemberAssign); the row goes
        /// along as XML, since the transfer cannot read it from the table any more.
        /// </summary>
        public async Task DeleteOrderMemberAssign(DocumentOrderMemberAssign assign)
        {
            try
            {
                StringWriter writer = new StringWriter();
                new XmlSerializer(typeof(DocumentOrderMemberAssign)).Serialize(writer, assign);
                await _dbService.DeleteDbEntry(assign);
                await QueueOrderMemberAssign(TransferStackType.DeleteOrderMemberAssign, assign, writer.ToString());
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e);
            }
        }

        private Task QueueOrderMemberAssign(TransferStackType type, DocumentOrderMemberAssign assign, string objectDescription)
        {
            return _transferStackDataService.InsertTransferStackItemAsync(new TransferStack
            {
                Type = type,
                ObjectId = assign.Id,
                ObjectDescription = objectDescription,
                GarrilixStaffId = _garrilixStaffId,
                ClientId = assign.ClientId
            });
        }

        /// <summary>
        /// Removes the local member row of this order and address (both server ids), e.g. after the
        /// server reported it as deleted. Nothing is queued.
        /// </summary>
        public async Task DeleteDocumentOrderMemberAssign(int garrilixOrderId, int garrilixAddressId)
        {
            try
            {
                List<DocumentOrderMemberAssign> assigns = await _dbService.AttemptAndRetry(() =>
                    database.Table<DocumentOrderMemberAssign>().Where(i => i.GarrilixOrderId == garrilixOrderId && i.GarrilixAddressId == garrilixAddressId).ToListAsync(), 10);

                foreach (DocumentOrderMemberAssign assign in assigns)
                {
                    await _dbService.DeleteDbEntry(assign);
                }
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e);
            }
        }

        #endregion
    }
}
