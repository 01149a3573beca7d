using NortaTro.Data.Entities;
using NortaTro.Models;
using NortaTro.Services.Database;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace NortaTro.Services.Data
{
    /// <summary>
    /// Order related data that is not a plain order lookup (those are in GetOrderDataService):
    /// the recently used orders of a staff member and the order members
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

        public OrderDataService(LogService logService, IDbService dbService) : base(logService, dbService)
        {
        }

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
        /// The members of the order with this server id as shown in the member lists: address
        /// name, member type, function, texts and the address's communication entries with the
        /// preferred e-mail (the stored preference, else the first e-mail entry). Members whose
        /// address is not stored locally are left out. Never null.
        /// </summary>
        public async Task<List<MemberModel>> GetOrderMembersAsync(int garrilixOrderId)
        {
            List<MemberModel> members = new List<MemberModel>();
            try
            {
                List<DocumentOrderMemberAssign> assigns = await GetOrderMembersAsOrderMemberAssignsAsync(garrilixOrderId);
                if (assigns.Count == 0)
                    return members;

                // Resolved here and not in the constructor: ComObjectDataService itself depends on
                // this service.
                var comObjectDataService = ViewModels.Base.ViewModelLocator.Resolve<ComObjectDataService>();
                List<ComType> comTypes = await comObjectDataService.GetAllComTypesAsync() ?? new List<ComType>();
                List<SysComType> sysComTypes = await comObjectDataService.GetAllSysComTypesAsync() ?? new List<SysComType>();
                List<MemberType> memberTypes = await _dbService.AttemptAndRetry(() => database.Table<MemberType>().ToListAsync(), 10);

                foreach (DocumentOrderMemberAssign assign in assigns)
                {
                    Address address = await _dbService.AttemptAndRetry(() =>
                        database.Table<Address>().Where(i => i.GarrilixId == assign.GarrilixAddressId).FirstOrDefaultAsync(), 10);
                    if (address == null)
                        continue;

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
                    AddressComObjectModel preferedEmail = null;
                    if (assign.PreferedEmailComObjectId.HasValue)
                        preferedEmail = emailComObjects.FirstOrDefault(i => i.Id == assign.PreferedEmailComObjectId.Value);
                    if (preferedEmail == null)
                        preferedEmail = emailComObjects.FirstOrDefault();

                    members.Add(new MemberModel
                    {
                        Name = string.Join(" ", new[] { address.Name1, address.Name2 }.Where(i => !string.IsNullOrWhiteSpace(i))),
                        AddressId = address.Id,
                        GarrilixAddressId = address.GarrilixId,
                        MemberType = assign.MemberTypeId.HasValue ? memberTypes.FirstOrDefault(i => i.GarrilixId == assign.MemberTypeId.Value) : null,
                        MemberFunction = assign.MemberFunction,
                        Description = assign.Description,
                        Info = assign.Info,
                        EmailList = assign.EmailList,
                        ComObjects = new ObservableCollection<AddressComObjectModel>(comObjects),
                        PreferedEmailComObject = preferedEmail
                    });
                }
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e);
            }
            return members.OrderBy(i => i.Name).ToList();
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
