/*
 * Brings rows in the local database up to date with records received from the server, one method
 * per entity type. Each method finds the local row by its server id (GarrilixId) or by a composite
 * key, copies the server fields onto it, and writes it back through _dbService. Some methods also
 * turn server ids into local ids, through _dbService or _staffDataService, after the copy. The
 * staff local setting methods form an upsert: one method checks whether the row exists and then
 * calls either the update or the insert method. Every method catches and logs its own exceptions,
 * so a failing record never stops the caller.
 */
using NortaTro.Data.Entities;
using NortaTro.Helpers;
using NortaTro.Models;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace NortaTro.Services.Data
{
    public partial class SyncDataService : BaseDataService
    {
        /// <summary>
        /// Finds the link row by the pair of server ids and refreshes only its local ids. When no
        /// link row exists, nothing is inserted and the method returns without writing.
        /// </summary>
        private async Task SyncUpdateProofOfPerformanceDocuAssign(ProofOfPerformanceDocuAssignModel assignModel)
        {
            try
            {
                // Both server ids must match. FirstOrDefaultAsync yields null when no row has this
                // pair, and that null skips the whole block below.
                var existingAssign = await _dbService.AttemptAndRetry(() => database
                    .Table<ProofOfPerformanceDocuAssign>()
                    .Where(i => i.DocuGarrilixId == assignModel.DocuId && i.PopGarrilixId == assignModel.ProofOfPerformanceId)
                    .FirstOrDefaultAsync(), 10);

                if (existingAssign != null)
                {
                    // Resolves the local Docu row from its server id. When the Docu has not been
                    // synced yet, DocuLocalId keeps whatever value it already had rather than
                    // being cleared.
                    var localDocu = await _dbService.GetItemByGarrilixIdAsync<Docu>(assignModel.DocuId);
                    if (localDocu != null)
                    {
                        existingAssign.DocuLocalId = localDocu.Id;
                    }

                    // Resolves the ProofOfPerformance the same way, independently of the Docu. One
                    // local id can be refreshed while the other stays unchanged, for example when
                    // only the Docu is local so far.
                    var localPop = await _dbService.GetItemByGarrilixIdAsync<ProofOfPerformance>(assignModel.ProofOfPerformanceId);
                    if (localPop != null)
                    {
                        existingAssign.PopLocalId = localPop.Id;
                    }

                    // Only the two local id fields can have changed. The server id fields are the
                    // match keys and are not touched.
                    await _dbService.UpdateDbEntry(existingAssign);
                }

            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so the sync that called this method
                // carries on with the next record.
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// A Garrilix setting is matched by SettingId together with ClientId. The same SettingId
        /// can therefore exist once per client.
        /// </summary>
        private async Task SyncUpdateGarrilixSetting(GarrilixSettingModel garrilixSetting)
        {
            try
            {
                // The match uses SettingId and ClientId together, so for the same SettingId,
                // client 1 and client 2 resolve to different rows.
                var existentGarrilixSetting = await _dbService.AttemptAndRetry(() => database
                .Table<GarrilixSetting>()
                .Where(i => i.SettingId == garrilixSetting.SettingId && i.ClientId == garrilixSetting.ClientId)
                .FirstOrDefaultAsync(), 10);

                // There is no null check here. When no row matches, this line throws, the catch
                // logs it, and no row is created. Only UserId and the three value fields are
                // copied, because SettingId and ClientId are the match keys.
                existentGarrilixSetting.UserId = garrilixSetting.UserId;
                existentGarrilixSetting.Value = garrilixSetting.Value;
                existentGarrilixSetting.nValue = garrilixSetting.nValue;
                existentGarrilixSetting.dValue = garrilixSetting.dValue;

                await _dbService.UpdateDbEntry(existentGarrilixSetting);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Updates one staff license matched by its own server id and links it to the local staff
        /// row when one exists.
        /// </summary>
        private async Task SyncUpdateStaffLicense(StaffLicenseModel garrilixStaffLicense)
        {
            try
            {
                // The staff row is fetched before the field copy so its local id is ready for the
                // final assignment.
                var staff = await _dbService.GetItemByGarrilixIdAsync<Staff>(garrilixStaffLicense.GarrilixStaffId);
                // The license is matched on GarrilixId against the model's Id, not on the staff or
                // license ids.
                var localStaffLicense = await _dbService
                    .AttemptAndRetry(() => database
                    .Table<StaffLicense>()
                    .Where(i => i.GarrilixId == garrilixStaffLicense.Id)
                    .FirstOrDefaultAsync(), 10);

                // There is no null check on the license. If no row has this GarrilixId, this
                // access throws, the exception is logged, and nothing is written.
                localStaffLicense.ClientId = garrilixStaffLicense.ClientId;
                localStaffLicense.Created = garrilixStaffLicense.Created;
                localStaffLicense.Info = garrilixStaffLicense.Info;
                // The server StaffId is stored in GarrilixStaffId. The local StaffId is set
                // separately below.
                localStaffLicense.GarrilixStaffId = garrilixStaffLicense.StaffId;
                localStaffLicense.LicenseId = garrilixStaffLicense.LicenseId;
                localStaffLicense.ModTime = garrilixStaffLicense.ModTime;
                localStaffLicense.Valid = garrilixStaffLicense.Valid;
                localStaffLicense.ValidSince = garrilixStaffLicense.ValidSince;
                localStaffLicense.ValidUntil = garrilixStaffLicense.ValidUntil;
                // When the staff member is not in the local database yet, the local StaffId
                // becomes 0. GarrilixStaffId still holds the server id, so the link can be
                // resolved on a later sync.
                localStaffLicense.StaffId = staff?.Id ?? 0;

                // The write happens after all fields, including the resolved local StaffId, have
                // been set.
                await _dbService.UpdateDbEntry(localStaffLicense);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Updates an order partial group found by its server id and then links it to the local
        /// order when that order exists.
        /// </summary>
        private async Task SyncUpdateOrderPartialGroup(Models.OrderPartialGroupModel garrilixOrderPartialGroup)
        {
            try
            {
                // Unlike most methods here, the row comes from GetItemByGarrilixIdAsync and is
                // used without a null check. A missing row makes the next line throw, which the
                // catch logs.
                var orderPartialGroup = await _dbService.GetItemByGarrilixIdAsync<OrderPartialGroup>(garrilixOrderPartialGroup.Id);
                orderPartialGroup.ClientId = garrilixOrderPartialGroup.ClientId;
                orderPartialGroup.Date = garrilixOrderPartialGroup.Date;
                orderPartialGroup.Description = garrilixOrderPartialGroup.Description;
                orderPartialGroup.Info = garrilixOrderPartialGroup.Info;
                orderPartialGroup.Info2 = garrilixOrderPartialGroup.Info2;
                orderPartialGroup.Name = garrilixOrderPartialGroup.Name;
                orderPartialGroup.Number = garrilixOrderPartialGroup.Number;
                // OrderGarrilixId keeps the server order id, so the local OrderId below can be
                // resolved from it on a later sync.
                orderPartialGroup.OrderGarrilixId = garrilixOrderPartialGroup.OrderId;
                orderPartialGroup.Sort = garrilixOrderPartialGroup.Sort;
                orderPartialGroup.StateId = garrilixOrderPartialGroup.StateId;
                orderPartialGroup.Valid = garrilixOrderPartialGroup.Valid;
                orderPartialGroup.ValidFrom = garrilixOrderPartialGroup.ValidFrom;
                orderPartialGroup.ValidTo = garrilixOrderPartialGroup.ValidTo;
                orderPartialGroup.Visible = garrilixOrderPartialGroup.Visible;
                orderPartialGroup.CreateUserId = garrilixOrderPartialGroup.CreateUserId;
                orderPartialGroup.ModUserId = garrilixOrderPartialGroup.ModUserId;

                // The order lookup uses the same server OrderId that was just copied into
                // OrderGarrilixId.
                var localOrder = await _dbService.GetItemByGarrilixIdAsync<Order>(garrilixOrderPartialGroup.OrderId);
                // When the order is not local yet, OrderId is left as it was. It is not set to 0,
                // unlike the staff link in SyncUpdateStaffLicense.
                if (localOrder != null)
                {
                    orderPartialGroup.OrderId = localOrder.Id;
                }

                await _dbService.UpdateDbEntry(orderPartialGroup);
            }
            catch(Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Copies the position fields from the server. No ids are mapped: ArticleId is stored as
        /// the server value and no parent link is resolved here.
        /// </summary>
        private async Task SyncUpdateOrderPartialGroupPosition(Models.OrderPartialGroupPositionModel garrilixOrderPartialGroupPosition)
        {
            try
            {
                // The row is used without a null check. If no position has this server id, the
                // first assignment throws and the catch logs it.
                var orderPartialGroupPosition = await _dbService.GetItemByGarrilixIdAsync<OrderPartialGroupPosition>(garrilixOrderPartialGroupPosition.Id);
                orderPartialGroupPosition.Amount = garrilixOrderPartialGroupPosition.Amount;
                orderPartialGroupPosition.ArticleId = garrilixOrderPartialGroupPosition.ArticleId;
                orderPartialGroupPosition.ClientId = garrilixOrderPartialGroupPosition.ClientId;
                orderPartialGroupPosition.Description = garrilixOrderPartialGroupPosition.Description;
                orderPartialGroupPosition.Info = garrilixOrderPartialGroupPosition.Info;
                orderPartialGroupPosition.Number = garrilixOrderPartialGroupPosition.Number;
                orderPartialGroupPosition.Sort = garrilixOrderPartialGroupPosition.Sort;
                orderPartialGroupPosition.Type = garrilixOrderPartialGroupPosition.Type;
                orderPartialGroupPosition.Unit = garrilixOrderPartialGroupPosition.Unit;
                orderPartialGroupPosition.Valid = garrilixOrderPartialGroupPosition.Valid;
                orderPartialGroupPosition.Visible = garrilixOrderPartialGroupPosition.Visible;

                // Only the fields copied above change. Parent links and other fields on the local
                // row keep their values.
                await _dbService.UpdateDbEntry(orderPartialGroupPosition);
            }
            catch(Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Updates a time model matched by its server id. When the model is not local, the method
        /// does nothing.
        /// </summary>
        private async Task SyncUpdateTimeModel(TimeModelModel garrilixTimeModel)
        {
            try
            {
                var existentTimeModel = await _dbService.AttemptAndRetry(() => database
                    .Table<TimeModel>()
                    .Where(i => i.GarrilixId == garrilixTimeModel.Id)
                    .FirstOrDefaultAsync(), 10);

                if (existentTimeModel != null)
                {
                    existentTimeModel.ClientId = garrilixTimeModel.ClientId;
                    existentTimeModel.Deleted = garrilixTimeModel.Deleted;
                    existentTimeModel.Description = garrilixTimeModel.Description;
                    existentTimeModel.ForeignId = garrilixTimeModel.ForeignId;
                    existentTimeModel.Name = garrilixTimeModel.Name;
                    // The seven day ids and the legal holiday id are copied as server values. No
                    // local id lookup is made for the referenced day rows.
                    existentTimeModel.TimeModelDay1Id = garrilixTimeModel.TimeModelDay1Id;
                    existentTimeModel.TimeModelDay2Id = garrilixTimeModel.TimeModelDay2Id;
                    existentTimeModel.TimeModelDay3Id = garrilixTimeModel.TimeModelDay3Id;
                    existentTimeModel.TimeModelDay4Id = garrilixTimeModel.TimeModelDay4Id;
                    existentTimeModel.TimeModelDay5Id = garrilixTimeModel.TimeModelDay5Id;
                    existentTimeModel.TimeModelDay6Id = garrilixTimeModel.TimeModelDay6Id;
                    existentTimeModel.TimeModelDay7Id = garrilixTimeModel.TimeModelDay7Id;
                    existentTimeModel.TimeModelDayLegalHolidayId = garrilixTimeModel.TimeModelDayLegalHolidayId;
                    existentTimeModel.Valid = garrilixTimeModel.Valid;
                    existentTimeModel.Visible = garrilixTimeModel.Visible;

                    // The write is inside the null check, so a missing time model causes no
                    // exception and nothing is logged.
                    await _dbService.UpdateDbEntry(existentTimeModel);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        private async Task SyncUpdateOrSaveStaffLocalSetting(StaffLocalSettingModel garrilixModel)
        {
            try
            {
                // The existence check filters on ClientId, GarrilixStaffId and Key1. These are the
                // same three keys used in SyncUpdateStaffLocalSetting, though in a different
                // order.
                var localStaffLocalSetting = await _dbService
                    .AttemptAndRetry(() => database.Table<StaffLocalSetting>()
                    .Where(i => i.ClientId == garrilixModel.ClientId &&
                    i.GarrilixStaffId == garrilixModel.StaffId &&
                    i.Key1 == garrilixModel.Key1)
                    .FirstOrDefaultAsync(), 10);

                // This is an upsert keyed on ClientId, GarrilixStaffId and Key1. The update path
                // runs its own query with the same three keys, so the row found here is not passed
                // on. Keep the two filters in step, or the update would miss rows that this check
                // found.
                if (localStaffLocalSetting != null)
                {
                    // Only the model is passed on. The update method queries again with the same
                    // keys.
                    await SyncUpdateStaffLocalSetting(garrilixModel);
                }
                else
                {
                    // No row matched the three keys, so a new row is inserted with the server
                    // values.
                    await SyncAddStaffLocalSetting(garrilixModel);
                }
            }
            catch (Exception ex)
            {
               // Exceptions that the called methods did not catch themselves, such as failures in
               // the existence query, end up here.
               await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Updates a staff local setting only while its local Data is null or empty. A row that
        /// already holds Data keeps every field, even when the server sends newer values.
        /// </summary>
        private async Task SyncUpdateStaffLocalSetting(StaffLocalSettingModel garrilixModel)
        {
            try
            {
                // The filter uses the same three keys as the existence check in
                // SyncUpdateOrSaveStaffLocalSetting. A null result skips the update without an
                // error.
                var staffLocalSettingModel = await _dbService.AttemptAndRetry(() => database.Table<StaffLocalSetting>()
                .Where(i => i.ClientId == garrilixModel.ClientId && i.Key1 == garrilixModel.Key1 && i.GarrilixStaffId == garrilixModel.StaffId)
                .FirstOrDefaultAsync(), 10);

                if (staffLocalSettingModel != null)
                {
                    // For example, a row with Data "" is overwritten with the server record, while
                    // a row with any non-empty Data is left unchanged and not written.
                    if (string.IsNullOrEmpty(staffLocalSettingModel.Data))
                    {
                        staffLocalSettingModel.ClientId = garrilixModel.ClientId;
                        staffLocalSettingModel.Created = garrilixModel.Created;
                        staffLocalSettingModel.CreateUserId = garrilixModel.CreateUserId;
                        staffLocalSettingModel.Data = garrilixModel.Data;
                        staffLocalSettingModel.Deleted = garrilixModel.Deleted;
                        // Key1 and GarrilixStaffId are set to the values the row was just matched
                        // on, so the row still matches the same three keys after the write.
                        staffLocalSettingModel.Key1 = garrilixModel.Key1;
                        staffLocalSettingModel.GarrilixId = garrilixModel.Id;
                        staffLocalSettingModel.GarrilixStaffId = garrilixModel.StaffId;
                        staffLocalSettingModel.ModTime = garrilixModel.ModTime;
                        staffLocalSettingModel.ModUserId = garrilixModel.ModUserId;
                        staffLocalSettingModel.Valid = garrilixModel.Valid;
                        staffLocalSettingModel.Visible = garrilixModel.Visible;
                        // StaffId is compared with null, so it can be absent. In that case the
                        // local StaffId keeps its current value.
                        if (garrilixModel.StaffId != null)
                        {
                            // Maps the server staff id to the local staff id through
                            // _staffDataService. Convert.ToInt32 is needed because the model holds
                            // the id in a different type than the method expects.
                            staffLocalSettingModel.StaffId = await _staffDataService.GetStaffIdFromGarrilixStaffIdAsync(Convert.ToInt32(garrilixModel.StaffId));
                        }

                        await _dbService.UpdateDbEntry(staffLocalSettingModel);
                    }
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Inserts a new staff local setting from the server model. The fields set here match those
        /// in SyncUpdateStaffLocalSetting, so a later update of this row leaves the same set of
        /// fields in place.
        /// </summary>
        private async Task SyncAddStaffLocalSetting(StaffLocalSettingModel garrilixModel)
        {
            try
            {
                var staffLocalSetting = new StaffLocalSetting()
                {
                    ClientId = garrilixModel.ClientId,
                    Created = garrilixModel.Created,
                    CreateUserId = garrilixModel.CreateUserId,
                    Data = garrilixModel.Data,
                    Deleted = garrilixModel.Deleted,
                    Key1 = garrilixModel.Key1,
                    GarrilixId = garrilixModel.Id,
                    GarrilixStaffId = garrilixModel.StaffId,
                    ModTime = garrilixModel.ModTime,
                    ModUserId = garrilixModel.ModUserId,
                    Valid = garrilixModel.Valid,
                    Visible = garrilixModel.Visible,
                };
                // When the server gives no staff id, StaffId stays at the entity's default because
                // no lookup is made.
                if (garrilixModel.StaffId != null)
                {
                    staffLocalSetting.StaffId = await _staffDataService.GetStaffIdFromGarrilixStaffIdAsync(Convert.ToInt32(garrilixModel.StaffId));
                }

                // This is an insert, not an update, because SyncUpdateOrSaveStaffLocalSetting
                // found no row with these keys.
                await _dbService.InsertDbEntry(staffLocalSetting);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Updates an order position matched by its server id and then resolves its local article
        /// and header ids.
        /// </summary>
        private async Task SyncUpdateOrderPosition(OrderPositionModel model)
        {
            try
            {
                var existingPosition = await _dbService.AttemptAndRetry(() => database
                    .Table<OrderPos>()
                    .Where(i => i.GarrilixId == model.Id)
                    .FirstOrDefaultAsync(), 10);

                // The field copy runs only for a found row. The local-id step and the write below
                // run whether or not a row was found.
                if (existingPosition != null)
                {
                    existingPosition.Amount = model.Amount;
                    // ArticleGarrilixId and HeaderGarrilixId get server ids. The call after the
                    // field copy fills in the local ids from them.
                    existingPosition.ArticleGarrilixId = model.ArticleId;
                    existingPosition.ClientId = model.ClientId;
                    existingPosition.Created = model.Created;
                    existingPosition.CreateUserId = model.CreateUserId;
                    existingPosition.Deleted = model.Deleted;
                    existingPosition.Description = model.Description;
                    existingPosition.Description2 = model.Description2;
                    existingPosition.Description3 = model.Description3;
                    existingPosition.EquipmentEventId = model.EquipmentEventId;
                    existingPosition.EquipmentId = model.EquipmentId;
                    existingPosition.EquipmentMaintenanceId = model.EquipmentMaintenanceId;
                    existingPosition.HeaderGarrilixId = model.HeaderId;
                    // GarrilixId is set to model.Id, the same value the row was matched on, so the
                    // match key does not change.
                    existingPosition.GarrilixId = model.Id;
                    existingPosition.Info = model.Info;
                    existingPosition.ModTime = model.ModTime;
                    existingPosition.ModUserId = model.ModUserId;
                    existingPosition.ParentId = model.ParentId;
                    existingPosition.PositionNumber = model.PositionNumber;
                    existingPosition.PositionTypeId = model.PositionTypeId;
                    existingPosition.Price = model.Price;
                    existingPosition.PricePer = model.PricePer;
                    existingPosition.PurchasePrice = model.PurchasePrice;
                    existingPosition.Sort = model.Sort;
                    existingPosition.Special = model.Special;
                    existingPosition.StockId = model.StockId;
                    existingPosition.Unit = model.Unit;
                    existingPosition.Valid = model.Valid;
                    existingPosition.Visible = model.Visible;
                }

                // The result of the call replaces existingPosition, and that returned instance is
                // the one written below.
                existingPosition = await model.AddLocalIdsToOrderPosition(existingPosition, _dbService);

                await _dbService.UpdateDbEntry(existingPosition);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Updates a local staff row matched by its server id. When no such row exists, the method
        /// does nothing.
        /// </summary>
        private async Task SyncUpdateStaff(StaffModel garrilixStaff)
        {
            try
            {
                var staff = await _dbService.AttemptAndRetry(() => database
                    .Table<Staff>()
                    .Where(s => s.GarrilixId == garrilixStaff.Id)
                    .FirstOrDefaultAsync(), 10);

                if (staff != null)
                {
                    staff.GarrilixClientId = garrilixStaff.ClientId;
                    staff.GarrilixId = garrilixStaff.Id;
                    staff.Name = garrilixStaff.Name;
                    staff.LoginName = garrilixStaff.LoginName;
                    // The password is copied as received from the server, like the other fields.
                    staff.Password = garrilixStaff.Password;
                    staff.ValidSince = garrilixStaff.ValidSince;
                    staff.ValidUntil = garrilixStaff.ValidUntil;
                    staff.BirthDay = garrilixStaff.BirthDay;
                    staff.FactorHour = garrilixStaff.FactorHour;
                    staff.Gender = garrilixStaff.Gender;
                    staff.AddressId = garrilixStaff.AddressId;
                    // Mobile setting profile and role are kept as server ids in their Garrilix
                    // fields.
                    staff.GarrilixMobileSettingProfileId = garrilixStaff.MobileSettingProfileId;
                    staff.Number = garrilixStaff.Number;
                    staff.Visible = garrilixStaff.Visible;
                    // Valid is read through .Value. When the server sends no Valid value, this
                    // throws InvalidOperationException, the catch logs it, and the staff row is
                    // not written. Fields assigned before this line change only the in-memory
                    // object.
                    staff.Valid = garrilixStaff.Valid.Value;
                    staff.WageTypeDefault = garrilixStaff.WageTypeDefault;
                    staff.WageGroupId1Default = garrilixStaff.WageGroupId1Default;
                    staff.WageGroupId2Default = garrilixStaff.WageGroupId2Default;
                    staff.WageGroupId3Default = garrilixStaff.WageGroupId3Default;
                    staff.OrderIdDefault = garrilixStaff.OrderIdDefault;
                    staff.CostCenterId = garrilixStaff.CostCenterId;
                    // ClientId is looked up from GarrilixClientId, which was set a few lines
                    // earlier. Moving that earlier assignment below this line would use the old
                    // value. When no client is found, ClientId becomes 0.
                    staff.ClientId = (await _dbService.GetItemByLocalIdAsync<Client>(staff.GarrilixClientId))?.Id ?? 0;
                    staff.GarrilixRoleId = garrilixStaff.RoleId;
                    staff.RfId = garrilixStaff.RfId;
                    staff.ForeignId = garrilixStaff.ForeignId;
                    staff.Deleted = garrilixStaff.Deleted;
                    // TimeModelId and TimeModelIdOddWeek are copied as server values. No local
                    // time model lookup is made.
                    staff.TimeModelId = garrilixStaff.TimeModelId;
                    staff.TimeModelIdOddWeek = garrilixStaff.TimeModelIdOddWeek;
                    staff.TimeModelRuleExlude = garrilixStaff.TimeModelRuleExlude;
                    staff.StaffTypeId = garrilixStaff.StaffTypeId;

                    // The write comes after the ClientId lookup, so the saved row carries either
                    // the resolved client id or 0.
                    await _dbService.UpdateDbEntry(staff);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }


        /// <summary>
        /// Updates a staff type matched by its server id. When none is found, the method skips the
        /// update without an error.
        /// </summary>
        private async Task SyncUpdateStaffType(StaffTypeModel garrilixStaffType)
        {
            try
            {
                var staffType = await _dbService.AttemptAndRetry(() => database
                    .Table<StaffType>()
                    .Where(s => s.GarrilixId == garrilixStaffType.Id)
                    .FirstOrDefaultAsync(), 10);

                if (staffType != null)
                {
                    staffType.ClientId = garrilixStaffType.ClientId;
                    staffType.Description = garrilixStaffType.Description;
                    staffType.FactorHour = garrilixStaffType.FactorHour;
                    staffType.Name = garrilixStaffType.Name;
                    staffType.Type = garrilixStaffType.Type;
                    staffType.Valid = garrilixStaffType.Valid;
                    staffType.Visible = garrilixStaffType.Visible;

                    // The write happens only inside the null check, so an unknown staff type
                    // produces no log entry.
                    await _dbService.UpdateDbEntry(staffType);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// A major setting is matched by SettingId alone. Unlike the Garrilix setting, ClientId is
        /// not part of the match, so the first row with that SettingId is the one updated.
        /// </summary>
        private async Task SyncUpdateMajorSetting(MajorSetting garrilixSetting)
        {
            try
            {
                // The lookup filters on SettingId only. When several clients have rows with this
                // SettingId, FirstOrDefaultAsync picks one of them.
                var existentMajorSetting = await _dbService.AttemptAndRetry(() => database
                .Table<MajorSetting>()
                .Where(i => i.SettingId == garrilixSetting.SettingId)
                .FirstOrDefaultAsync(), 10);

                // SettingId is not reassigned because it is the match key. ClientId, however, is
                // overwritten with the server value.
                if(existentMajorSetting != null)
                {
                    existentMajorSetting.ClientId = garrilixSetting.ClientId;
                    existentMajorSetting.Created = garrilixSetting.Created;
                    existentMajorSetting.CreateUserId = garrilixSetting.CreateUserId;
                    existentMajorSetting.dValue = garrilixSetting.dValue;
                    existentMajorSetting.ModTime = garrilixSetting.ModTime;
                    existentMajorSetting.ModUserId = garrilixSetting.ModUserId;
                    existentMajorSetting.nValue = garrilixSetting.nValue;
                    existentMajorSetting.UserId = garrilixSetting.UserId;
                    existentMajorSetting.Value = garrilixSetting.Value;
                }
                
                // This write is outside the null check, so it runs even when no setting was found.
                await _dbService.UpdateDbEntry(existentMajorSetting);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Updates an address communication entry matched by its server id.
        /// </summary>
        private async Task SyncUpdateAddressComObject(AddressComObjectModel garrilixAddressComObject)
        {
            try
            {
                // The result is used below without a null check. An unknown id makes the first
                // assignment throw, which the catch logs, and nothing is written.
                var existentAddressComObject = await _dbService.AttemptAndRetry(() => database
                    .Table<AddressComObject>()
                    .Where(i => i.GarrilixId == garrilixAddressComObject.Id)
                    .FirstOrDefaultAsync(), 10);

                // GarrilixId is set to the same value it was matched on. AddressId and the other
                // ids are copied as server values without mapping.
                existentAddressComObject.GarrilixId = garrilixAddressComObject.Id;
                existentAddressComObject.ClientId = garrilixAddressComObject.ClientId;
                existentAddressComObject.AddressId = garrilixAddressComObject.AddressId;
                existentAddressComObject.ComTypeId = garrilixAddressComObject.ComTypeId;
                existentAddressComObject.Value = garrilixAddressComObject.Value;
                existentAddressComObject.Info = garrilixAddressComObject.Info;
                existentAddressComObject.Sort = garrilixAddressComObject.Sort;
                existentAddressComObject.ForeignId = garrilixAddressComObject.ForeignId;

                // All copied fields are saved together in one update.
                await _dbService.UpdateDbEntry(existentAddressComObject);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Updates an address matched by its server id by copying every server field onto the local
        /// row.
        /// </summary>
        private async Task SyncUpdateAddress(AddressModel garrilixAddress)
        {
            try
            {
                // There is no null check after this query. When the address is not local, the
                // assignment below throws, the catch logs it, and no address is inserted.
                var existentAddress = await _dbService.AttemptAndRetry(() => database
                    .Table<Address>()
                    .Where(i => i.GarrilixId == garrilixAddress.Id)
                    .FirstOrDefaultAsync(), 10);

                // GarrilixId is reassigned to the value it was matched on, so the row keeps the
                // same key.
                existentAddress.GarrilixId = garrilixAddress.Id;
                existentAddress.ClientId = garrilixAddress.ClientId;
                existentAddress.Name1 = garrilixAddress.Name1;
                existentAddress.Name2 = garrilixAddress.Name2;
                existentAddress.Name3 = garrilixAddress.Name3;
                existentAddress.Street = garrilixAddress.Street;
                existentAddress.Location = garrilixAddress.Location;
                existentAddress.ZipCode = garrilixAddress.ZipCode;
                // CountryId, AddressTypeId and ZoneId are stored as server values. No local lookup
                // is made for them.
                existentAddress.CountryId = garrilixAddress.CountryId;
                existentAddress.AddressTypeId = garrilixAddress.AddressTypeId;
                existentAddress.ZoneId = garrilixAddress.ZoneId;
                existentAddress.Title = garrilixAddress.Title;
                existentAddress.Salutation = garrilixAddress.Salutation;
                existentAddress.Gender = garrilixAddress.Gender;
                existentAddress.ForeignId = garrilixAddress.ForeignId;
                existentAddress.Valid = garrilixAddress.Valid;
                existentAddress.Visible = garrilixAddress.Visible;
                existentAddress.Deleted = garrilixAddress.Deleted;
                // The role flags from IsStaff to IsContact are copied one by one. Each one is
                // overwritten, including flags that were set locally.
                existentAddress.IsStaff = garrilixAddress.IsStaff;
                existentAddress.IsRepresentative = garrilixAddress.IsRepresentative;
                existentAddress.IsDeliveryAddress = garrilixAddress.IsDeliveryAddress;
                existentAddress.IsDebitor = garrilixAddress.IsDebitor;
                existentAddress.IsCreditor = garrilixAddress.IsCreditor;
                existentAddress.IsMember = garrilixAddress.IsMember;
                existentAddress.IsContact = garrilixAddress.IsContact;
                existentAddress.MainAddressName = garrilixAddress.MainAddressName;
                // MainAddressId is the server id of the main address, stored without mapping next
                // to its display name.
                existentAddress.MainAddressId = garrilixAddress.MainAddressId;

                // A single write saves the whole copied address.
                await _dbService.UpdateDbEntry(existentAddress);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }
    }
}
