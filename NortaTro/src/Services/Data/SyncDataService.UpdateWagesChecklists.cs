/*
 * Updates rows already in the local database from records received from the Garrilix server. The
 * records cover wage groups, wage types, wages, staff days, staff wage accounts,
 * proof-of-performance positions and checklist answers, plus communication types, system
 * communication types, checklists and checklist fields. Each method follows the same path. It
 * finds the local row by its server key, copies the server fields onto it, and hands the same
 * object back to `_dbService.UpdateDbEntry`. Where a server record points to another entity, the
 * wage, staff day and proof-of-performance position updates resolve that server id to a local id
 * with `GetItemByGarrilixIdAsync`. Those links are set only if the referenced rows were synced
 * locally beforehand. Otherwise a link stays at its earlier value, or at 0 for the staff links.
 * Every method catches its own exceptions, logs them through `_logService` with its method name
 * and returns normally, so a caller awaiting these tasks never sees a failure.
 */
using Acr.UserDialogs;
using NortaTro.Data;
using NortaTro.Data.Entities;
using NortaTro.Exceptions;
using NortaTro.Helpers;
using NortaTro.Models;
using NortaTro.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NortaTro.Services.Data
{
    public partial class SyncDataService : BaseDataService
    {
        #region PrivateFunctions

        /// <summary>
        /// Synchronstation mit localem Speicher und den WageGroups von Garrilix
        /// </summary>
        /// <param name="garrilixWageGroup"></param>
        /// <returns>void</returns>
        private async Task SyncUpdateWageGroups(WageGroupModel garrilixWageGroup)
        {
            // Overwrites a stored wage group with the server's values. Its local Id, and any
            // column not assigned below, keep their current values.
            try
            {
                // The lookup is retried up to 10 times through AttemptAndRetry. Only a wage group
                // that already exists locally is updated; if no local row has this GarrilixId,
                // nothing is inserted and the record is skipped without a log entry.
                var wageGroup = await _dbService.AttemptAndRetry(() => base.database.Table<WageGroup>().Where(i => i.GarrilixId == garrilixWageGroup.Id).FirstOrDefaultAsync(), 10);
                if (wageGroup != null)
                {
                    // Each server value replaces the local one without comparison or merge. A
                    // value the server sends empty therefore also empties the local column.
                    wageGroup.ClientId = garrilixWageGroup.ClientId;
                    wageGroup.Name = garrilixWageGroup.Name;
                    wageGroup.Description = garrilixWageGroup.Description;
                    wageGroup.GroupNumber = garrilixWageGroup.GroupNumber;
                    wageGroup.Sort = garrilixWageGroup.Sort;
                    wageGroup.ForeignId = garrilixWageGroup.ForeignId;
                    wageGroup.Valid = garrilixWageGroup.Valid;
                    wageGroup.Visible = garrilixWageGroup.Visible;
                    // The object read by the lookup is passed back for writing. No write happens
                    // when the lookup found nothing.
                    await _dbService.UpdateDbEntry(wageGroup);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged under this method's name and not rethrown. The awaiting
                // code continues as if the record had been applied.
                await _logService.WriteLogAsync(ex, "C:\\TFS_Projects\\GarrilixMobilApp\\NortaTro\\Services\\Data\\SyncDataService.cs", "SyncUpdateWageGroups");
            }
        }

        /// <summary>
        /// Synchronstation mit localem Speicher und den WageTypes von Garrilix
        /// </summary>
        /// <param name="garrilixWageType"></param>
        /// <returns>void</returns>
        private async Task SyncUpdateWageTypes(WageTypeModel garrilixWageType)
        {
            // Same find, copy and write pattern as the wage group update, applied to the full wage
            // type definition. That definition covers booking factors, defaults, and the
            // Obligatory and Display flags that follow.
            try
            {
                // A lambda is passed instead of an already started query, so `AttemptAndRetry` can
                // invoke it again for each of its up to 10 attempts.
                var wageType = await _dbService.AttemptAndRetry(() => base.database.Table<WageType>().Where(i => i.GarrilixId == garrilixWageType.Id).FirstOrDefaultAsync(), 10);
                if (wageType != null)
                {
                    wageType.ClientId = garrilixWageType.ClientId;
                    wageType.Name = garrilixWageType.Name;
                    wageType.Description = garrilixWageType.Description;
                    wageType.Info = garrilixWageType.Info;
                    wageType.Kind = garrilixWageType.Kind;
                    wageType.Unit = garrilixWageType.Unit;
                    // `WageTypeIdStaffbooking` and `WageTypeIdOrderbooking` are stored exactly as
                    // the server sends them. They are not mapped to local ids, unlike the staff
                    // and order links in `SyncUpdateWage`.
                    wageType.WageTypeIdStaffbooking = garrilixWageType.WageTypeIdStaffbooking;
                    wageType.WageTypeIdOrderbooking = garrilixWageType.WageTypeIdOrderbooking;
                    wageType.Inputype = garrilixWageType.Inputype;
                    wageType.Sort = garrilixWageType.Sort;
                    wageType.ForeignId = garrilixWageType.ForeignId;
                    // `ArticleId`, `WageAccountId` and `WageAccountTypeId` are also kept as server
                    // values. No local lookup is done for them.
                    wageType.ArticleId = garrilixWageType.ArticleId;
                    wageType.MultiplicatorWageCosts = garrilixWageType.MultiplicatorWageCosts;
                    wageType.WageAccountId = garrilixWageType.WageAccountId;
                    wageType.WageAccountTypeId = garrilixWageType.WageAccountTypeId;
                    wageType.AddToHours = garrilixWageType.AddToHours;
                    wageType.FactorToAccountBooking = garrilixWageType.FactorToAccountBooking;
                    wageType.FactorToStaffBooking = garrilixWageType.FactorToStaffBooking;
                    wageType.StaffBookingUseFieldAsFactor = garrilixWageType.StaffBookingUseFieldAsFactor;
                    wageType.FactorToOrderBooking = garrilixWageType.FactorToOrderBooking;
                    wageType.OrderBookingUseFieldAsFactor = garrilixWageType.OrderBookingUseFieldAsFactor;
                    wageType.Special = garrilixWageType.Special;
                    wageType.FixedOrderId = garrilixWageType.FixedOrderId;
                    wageType.DefaultBilling = garrilixWageType.DefaultBilling;
                    wageType.DefaultAfterEffort = garrilixWageType.DefaultAfterEffort;
                    wageType.DefaultGroup1Id = garrilixWageType.DefaultGroup1Id;
                    wageType.DefaultGroup2Id = garrilixWageType.DefaultGroup2Id;
                    wageType.DefaultGroup3Id = garrilixWageType.DefaultGroup3Id;
                    // The Obligatory flags and the Display flags below are copied one for one. No
                    // combination of them is checked here, so the server's configuration is taken
                    // as it comes.
                    wageType.ObligatoryGroup1 = garrilixWageType.ObligatoryGroup1;
                    wageType.ObligatoryGroup2 = garrilixWageType.ObligatoryGroup2;
                    wageType.ObligatoryGroup3 = garrilixWageType.ObligatoryGroup3;
                    wageType.ObligatoryInfo = garrilixWageType.ObligatoryInfo;
                    wageType.ObligatoryInfoOrder = garrilixWageType.ObligatoryInfoOrder;
                    wageType.ObligatoryDescription = garrilixWageType.ObligatoryDescription;
                    wageType.ObligatoryDescriptionOrder = garrilixWageType.ObligatoryDescriptionOrder;
                    wageType.ObligatoryOrderPartialGroup = garrilixWageType.ObligatoryOrderPartialGroup;
                    wageType.ObligatoryOrderPartialPosition = garrilixWageType.ObligatoryOrderPartialPosition;
                    wageType.DisplayGroup1 = garrilixWageType.DisplayGroup1;
                    wageType.DisplayGroup2 = garrilixWageType.DisplayGroup2;
                    wageType.DisplayGroup3 = garrilixWageType.DisplayGroup3;
                    wageType.DisplayBilling = garrilixWageType.DisplayBilling;
                    wageType.DisplayAfterEffort = garrilixWageType.DisplayAfterEffort;
                    wageType.DisplayOrderAmount = garrilixWageType.DisplayOrderAmount;
                    wageType.DisplayInfo = garrilixWageType.DisplayInfo;
                    wageType.DisplayInfoOrder = garrilixWageType.DisplayInfoOrder;
                    wageType.DisplayDescription = garrilixWageType.DisplayDescription;
                    wageType.DisplayDescriptionOrder = garrilixWageType.DisplayDescriptionOrder;
                    wageType.DisplayOrderPartialGroup = garrilixWageType.DisplayOrderPartialGroup;
                    wageType.DisplayOrderPartialPosition = garrilixWageType.DisplayOrderPartialPosition;
                    wageType.Valid = garrilixWageType.Valid;
                    // `Deleted` is only copied as a flag. The row stays in the table and is
                    // updated like any other.
                    wageType.Deleted = garrilixWageType.Deleted;
                    wageType.Visible = garrilixWageType.Visible;
                    wageType.DefaultAmount = garrilixWageType.DefaultAmount;
                    wageType.DefaultOrderAmount = garrilixWageType.DefaultOrderAmount;
                    wageType.DefaultDescription = garrilixWageType.DefaultDescription;
                    wageType.DefaultDescriptionOrder = garrilixWageType.DefaultDescriptionOrder;
                    wageType.DefaultInfo = garrilixWageType.DefaultInfo;
                    wageType.DefaultInfoOrder = garrilixWageType.DefaultInfoOrder;
                    wageType.DisplayAmount = garrilixWageType.DisplayAmount;
                    // All columns are set before this single write, so the row is stored with the
                    // complete server state in one update.
                    await _dbService.UpdateDbEntry(wageType);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, "C:\\TFS_Projects\\GarrilixMobilApp\\NortaTro\\Services\\Data\\SyncDataService.cs", "SyncUpdateWageTypes");
            }
        }

        /// <summary>
        /// Synchronstation mit localem Speicher und den Wages von Garrilix
        /// </summary>
        /// <param name="garrilixWage"></param>
        /// <returns>void</returns>
        private async Task SyncUpdateWage(ReduceWageModel garrilixWage)
        {
            // Refreshes one wage booking. Server staff and order ids are resolved to local rows,
            // and the start and end times are rebuilt from the server date and times of day.
            // `SyncDate` is stamped with the device time. Nothing happens when no local wage
            // carries this server id.
            try
            {
                // The wage is matched on GarrilixId, the server's key. The local Id stays the
                // same, so local references to this wage remain valid.
                var wage = await _dbService.AttemptAndRetry(() => base.database.Table<Wage>().Where(i => i.GarrilixId == garrilixWage.Id).FirstOrDefaultAsync(), 10);
                if (wage != null)
                {
                    // `localStaffId` stays 0 when the server sends no `StaffId` or that staff
                    // member is not stored locally. `StaffId` below is then overwritten with 0
                    // instead of keeping its old value.
                    var localStaffId = 0;
                    if (garrilixWage.StaffId.HasValue)
                    {
                        // The server StaffId is mapped to the local Staff row because local tables
                        // link by local Id, while GarrilixStaffId keeps the server value.
                        var staff = await _dbService.GetItemByGarrilixIdAsync<Staff>(Convert.ToInt32(garrilixWage.StaffId));
                        if (staff != null)
                        {
                            localStaffId = staff.Id;
                        }
                    }

                    // TimeToDate stays null when the server sends no end time, so an open booking
                    // is stored without an end. Otherwise it is the server date plus the time of
                    // day of TimeTo, as the start below.
                    DateTime? TimeToDate = null;
                    if (garrilixWage.TimeTo != null)
                    {
                        // Example: if `TimeTo` converts to today at 16:30, subtracting today's
                        // midnight ticks leaves 16.5 hours, and adding that to a `Date` at
                        // midnight gives that date at 16:30. If `Date` is null, `.Value` throws.
                        // The whole update is then logged and nothing is written.
                        TimeToDate = new DateTime(garrilixWage.Date.Value.Ticks + Convert.ToDateTime(garrilixWage.TimeTo).Ticks - DateTime.Today.Ticks);
                    }
                    // From here on, the server values overwrite the local wage column by column.
                    // Only `StaffId`, `TimeFromDate`, `TimeToDate` and the order fields use the
                    // values prepared above.
                    wage.ClientId = garrilixWage.ClientId;
                    wage.Valid = garrilixWage.Valid;
                    wage.Date = garrilixWage.Date;
                    wage.Amount = garrilixWage.Amount;
                    wage.AmountProofed = garrilixWage.AmountProofed;
                    wage.Info = garrilixWage.Info;
                    wage.InfoOrder = garrilixWage.InfoOrder;
                    wage.Description = garrilixWage.Description;
                    wage.DescriptionOrder = garrilixWage.DescriptionOrder;
                    wage.ArticleId = garrilixWage.ArticleId;
                    wage.Costs = garrilixWage.Costs;
                    wage.CostsProofed = garrilixWage.CostsProofed;
                    wage.Price = garrilixWage.Price;
                    wage.PriceProofed = garrilixWage.PriceProofed;
                    // `GarrilixStaffId` holds the server staff id, or 0 when none is sent, while
                    // `StaffId` holds the local id. Both end up 0 when the booking has no staff
                    // member.
                    wage.GarrilixStaffId = garrilixWage.StaffId ?? 0;
                    wage.StaffId = localStaffId;
                    // The start is the server date plus the time of day of TimeFrom (its parsed
                    // value less today's ticks), and none without TimeFrom, as ReduceWageModel
                    // builds it for a new booking.
                    wage.TimeFromDate = garrilixWage.TimeFrom == null ? (DateTime?)null : new DateTime(garrilixWage.Date.Value.Ticks + Convert.ToDateTime(garrilixWage.TimeFrom).Ticks - DateTime.Today.Ticks);
                    // This uses the end time worked out above, so a booking without `TimeTo` is
                    // stored with a null end.
                    wage.TimeToDate = TimeToDate;
                    wage.AppointmentId = garrilixWage.AppointmentId;
                    wage.GarrilixOrderId = garrilixWage.OrderId;
                    // The order fields are refreshed only when the order is found locally. If
                    // OrderId is null or the order is not synced yet, the previous OrderId,
                    // OrderName, OrderNumber and OrderSubject are kept, while GarrilixOrderId has
                    // already been overwritten above.
                    if (garrilixWage.OrderId != null)
                    {
                        // `OrderId.Value` is read only after the null check. The lookup key is the
                        // server order id, matched against the local orders' `GarrilixId`.
                        var order = await _dbService.GetItemByGarrilixIdAsync<Order>(garrilixWage.OrderId.Value);
                        if (order != null)
                        {
                            wage.OrderId = order.Id;
                            // The order's `Name1`, `DocumentNumber` and `Subject` are copied onto
                            // the wage as they are stored locally at this moment, so the wage
                            // carries them without another lookup.
                            wage.OrderName = order.Name1;
                            wage.OrderNumber = order.DocumentNumber;
                            wage.OrderSubject = order.Subject;
                        }
                    }
                    wage.ParentId = garrilixWage.ParentId;
                    wage.ExportDate = garrilixWage.ExportDate;
                    wage.ProofedId = garrilixWage.ProofedId;
                    wage.Kind = garrilixWage.Kind;
                    wage.AvbId = garrilixWage.AvbId;
                    wage.OrderPositionId = garrilixWage.OrderPositionId;
                    wage.DeliverynoteId = garrilixWage.DeliverynoteId;
                    wage.EquipmentId = garrilixWage.EquipmentId;
                    // `WageTypeId` is stored as sent by the server, with no local lookup.
                    wage.WageTypeId = garrilixWage.WageTypeId;
                    wage.Visible = garrilixWage.Visible;
                    wage.Info = garrilixWage.Info;
                    wage.InfoOrder = garrilixWage.InfoOrder;
                    wage.AmountOrder = garrilixWage.AmountOrder;
                    wage.GroupId1 = garrilixWage.GroupId1;
                    wage.GroupId2 = garrilixWage.GroupId2;
                    wage.GroupId3 = garrilixWage.GroupId3;
                    wage.ReferenceId1 = garrilixWage.ReferenceId1;
                    wage.ReferenceId2 = garrilixWage.ReferenceId2;
                    wage.ReferenceId3 = garrilixWage.ReferenceId3;
                    wage.ForeignId = garrilixWage.ForeignId;
                    wage.WageAccountId = garrilixWage.WageAccountId;
                    wage.WageAccountTypeId = garrilixWage.WageAccountTypeId;
                    wage.BookingInfo = garrilixWage.BookingInfo;
                    wage.UsedRules = garrilixWage.UsedRules;
                    wage.WageIdEndBooking = garrilixWage.WageIdEndBooking;
                    wage.OrderIdEndBooking = garrilixWage.OrderIdEndBooking;
                    wage.Billable = garrilixWage.Billable;
                    wage.AfterEffort = garrilixWage.AfterEffort;
                    wage.OrderPartGroupId = garrilixWage.OrderPartGroupId;
                    // `SyncDate` takes the device's local clock at the time of this update.
                    // `ModTime` and `Created` below come from the server record.
                    wage.SyncDate = DateTime.Now;
                    wage.CreateUserId = garrilixWage.CreateUserId;
                    wage.ModUserId = garrilixWage.ModUserId;
                    wage.ModTime = garrilixWage.ModTime;
                    wage.Created = garrilixWage.Created;

                    // The earlier field assignments and lookups only change the object in memory.
                    // This call is what persists them.
                    await _dbService.UpdateDbEntry(wage);
                }
            }
            catch (Exception ex)
            {
                // A failure in either lookup or in the write lands here. None of the wage's
                // changes are then stored, because the write is the last step.
                await _logService.WriteLogAsync(ex, "C:\\TFS_Projects\\GarrilixMobilApp\\NortaTro\\Services\\Data\\SyncDataService.cs", "SyncUpdateWage");
            }
        }

        /// <summary>
        /// Synchronstation mit localem Speicher und den StaffDays von Garrilix
        /// </summary>
        /// <param name="garrilixStaffDay"></param>
        /// <returns>void</returns>
        private async Task SyncUpdateStaffDay(StaffDayModel garrilixStaffDay)
        {
            // Refreshes one staff day with the server's daily totals. It then recomputes `Week`,
            // `DayOfWeek` and `Difference` locally and re-links the local staff member.
            try
            {
                // The staff day is matched on GarrilixId and updated only if it already exists
                // locally.
                var staffDay = await _dbService.AttemptAndRetry(() => base.database.Table<StaffDay>().Where(i => i.GarrilixId == garrilixStaffDay.Id).FirstOrDefaultAsync(), 10);
                if (staffDay != null)
                {
                    // GarrilixId is reassigned to the same value used as the lookup key, so it
                    // does not change.
                    staffDay.GarrilixId = garrilixStaffDay.Id;
                    staffDay.ClientId = garrilixStaffDay.ClientId;
                    // The server staff id is stored first because the staff lookup below reads it
                    // from `staffDay`, not from the server model.
                    staffDay.GarrilixStaffId = garrilixStaffDay.StaffId;
                    staffDay.Date = garrilixStaffDay.Date;
                    staffDay.Done = garrilixStaffDay.Done;
                    staffDay.Proofed = garrilixStaffDay.Proofed;
                    staffDay.ProofedStaffId = garrilixStaffDay.ProofedStaffId;
                    staffDay.MonthId = garrilixStaffDay.MonthId;
                    staffDay.TimeModelDayId = garrilixStaffDay.TimeModelDayId;
                    staffDay.TargetHours = garrilixStaffDay.TargetHours;
                    staffDay.Hours = garrilixStaffDay.Hours;
                    // The twenty `AccountSum` columns are copied position by position.
                    // `AccountSum1` on the server becomes `AccountSum1` locally, and so on up to
                    // 20.
                    staffDay.AccountSum1 = garrilixStaffDay.AccountSum1;
                    staffDay.AccountSum2 = garrilixStaffDay.AccountSum2;
                    staffDay.AccountSum3 = garrilixStaffDay.AccountSum3;
                    staffDay.AccountSum4 = garrilixStaffDay.AccountSum4;
                    staffDay.AccountSum5 = garrilixStaffDay.AccountSum5;
                    staffDay.AccountSum6 = garrilixStaffDay.AccountSum6;
                    staffDay.AccountSum7 = garrilixStaffDay.AccountSum7;
                    staffDay.AccountSum8 = garrilixStaffDay.AccountSum8;
                    staffDay.AccountSum9 = garrilixStaffDay.AccountSum9;
                    staffDay.AccountSum10 = garrilixStaffDay.AccountSum10;
                    staffDay.AccountSum11 = garrilixStaffDay.AccountSum11;
                    staffDay.AccountSum12 = garrilixStaffDay.AccountSum12;
                    staffDay.AccountSum13 = garrilixStaffDay.AccountSum13;
                    staffDay.AccountSum14 = garrilixStaffDay.AccountSum14;
                    staffDay.AccountSum15 = garrilixStaffDay.AccountSum15;
                    staffDay.AccountSum16 = garrilixStaffDay.AccountSum16;
                    staffDay.AccountSum17 = garrilixStaffDay.AccountSum17;
                    staffDay.AccountSum18 = garrilixStaffDay.AccountSum18;
                    staffDay.AccountSum19 = garrilixStaffDay.AccountSum19;
                    staffDay.AccountSum20 = garrilixStaffDay.AccountSum20;
                    staffDay.ForwardStaffBookingState = garrilixStaffDay.ForwardStaffBookingState;
                    staffDay.ForwardOrderBookingState = garrilixStaffDay.ForwardOrderBookingState;
                    staffDay.WageAmountSum = garrilixStaffDay.WageAmountSum;
                    // `Week` and `DayOfWeek` are not sent by the server. They are derived from the
                    // server date through `DateHelper` on every update, so they follow a changed
                    // date.
                    staffDay.Week = DateHelper.GetIso8601WeekOfYear(garrilixStaffDay.Date);
                    staffDay.DayOfWeek = DateHelper.GetDayOfWeekShort(garrilixStaffDay.Date);
                    // Example: `Hours` 8.5 and `TargetHours` 8 give 0.5, while `Hours` 6 and
                    // `TargetHours` 8 give -2. If either value is null, `Difference` is null
                    // rather than treating the missing value as 0.
                    staffDay.Difference = (garrilixStaffDay.Hours != null && garrilixStaffDay.TargetHours != null) ? garrilixStaffDay.Hours - garrilixStaffDay.TargetHours : (decimal?)null;

                    // This uses the GarrilixStaffId that was just assigned, so the local StaffId
                    // always matches the current server staff member, or 0 if that person is not
                    // stored locally.
                    var staff = await _dbService.GetItemByGarrilixIdAsync<Staff>(staffDay.GarrilixStaffId);
                    // Falling back to 0 clears a previous staff link when the staff member is not
                    // stored locally.
                    staffDay.StaffId = staff != null ? staff.Id : 0;

                    // The recomputed values and the staff link are written together with the
                    // server fields in this one update.
                    await _dbService.UpdateDbEntry(staffDay);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, "C:\\TFS_Projects\\GarrilixMobilApp\\NortaTro\\Services\\Data\\SyncDataService.cs", "SyncUpdateStaffDay");
            }
        }

        /// <summary>
        /// Synchronstation mit localem Speicher und den StaffWageAccounts von Garrilix
        /// </summary>
        /// <param name="garrilixStaffWageAccount"></param>
        /// <returns>void</returns>
        private async Task SyncUpdateStaffWageAccount(StaffWageAccountModel garrilixStaffWageAccount)
        {
            // A staff wage account is matched not by its own server id but by the pair of server
            // staff id and account id. If several local rows share that pair, only the first one
            // returned is updated.
            try
            {
                // The comparison uses `GarrilixStaffId`, the server staff id kept on the local
                // row, so no staff lookup is needed. The local `StaffId` column is left untouched
                // by this method.
                var staffWageAccount = await _dbService.AttemptAndRetry(() => base.database.Table<StaffWageAccount>().Where(i => i.GarrilixStaffId == garrilixStaffWageAccount.StaffId && i.AccountId == garrilixStaffWageAccount.AccountId).FirstOrDefaultAsync(), 10);
                if (staffWageAccount != null)
                {
                    staffWageAccount.ClientId = garrilixStaffWageAccount.ClientId;
                    staffWageAccount.Name = garrilixStaffWageAccount.Name;
                    staffWageAccount.ShortName = garrilixStaffWageAccount.ShortName;
                    staffWageAccount.Description = garrilixStaffWageAccount.Description;
                    staffWageAccount.Sort = garrilixStaffWageAccount.Sort;
                    staffWageAccount.Kind = garrilixStaffWageAccount.Kind;
                    // `Value` is replaced by the server's figure. Local changes to it are not
                    // merged.
                    staffWageAccount.Value = garrilixStaffWageAccount.Value;
                    staffWageAccount.WageAccountTypeId = garrilixStaffWageAccount.WageAccountTypeId;
                    staffWageAccount.FactorToPay = garrilixStaffWageAccount.FactorToPay;
                    staffWageAccount.Special = garrilixStaffWageAccount.Special;
                    staffWageAccount.Visible = garrilixStaffWageAccount.Visible;
                    staffWageAccount.Valid = garrilixStaffWageAccount.Valid;
                    staffWageAccount.Info = garrilixStaffWageAccount.Info;
                    // Written only when the pair matched a local row. Otherwise the record is
                    // skipped without a log entry.
                    await _dbService.UpdateDbEntry(staffWageAccount);
                }
            }
            catch (Exception ex)
            {
                // Logged under this method's name and swallowed like the other updates.
                await _logService.WriteLogAsync(ex, "C:\\TFS_Projects\\GarrilixMobilApp\\NortaTro\\Services\\Data\\SyncDataService.cs", "SyncUpdateStaffWageAccount");
            }
        }

        /// <summary>
        /// Synchronstation mit localem Speicher und den ProofOfPerformancePositions von Garrilix
        /// </summary>
        /// <param name="garrilixPopPos"></param>
        /// <returns>void</returns>
        private async Task SyncUpdateProofOfPerformancePosition(ProofOfPerformancePositionModel garrilixPopPos)
        {
            // Copies the position's fields, including the server ids into the `Garrilix*` columns.
            // Each of those server ids is then resolved to a local id with a separate lookup.
            try
            {
                // Unlike the other lookups, this one goes through GetItemByGarrilixIdAsync without
                // the retry wrapper.
                var pos = await _dbService.GetItemByGarrilixIdAsync<ProofOfPerformancePos>(garrilixPopPos.Id);
                if (pos != null)
                {
                    pos.Amount = garrilixPopPos.Amount;
                    pos.ArticleNumber = garrilixPopPos.ArticleNumber;
                    pos.ClientId = garrilixPopPos.ClientId;
                    pos.Created = garrilixPopPos.Created;
                    pos.CreateGarrilixUserId = garrilixPopPos.CreateUserId;
                    pos.GarrilixDeliveryNotePositionId = garrilixPopPos.DeliveryNotePositionId;
                    pos.Description = garrilixPopPos.Description;
                    pos.ForeignId = garrilixPopPos.ForeignId;
                    pos.Info = garrilixPopPos.Info;
                    pos.GarrilixHeaderId = garrilixPopPos.HeaderId;
                    // `GarrilixId` is set to the value the row was just found by, so it does not
                    // change.
                    pos.GarrilixId = garrilixPopPos.Id;
                    pos.GarrilixOrderId = garrilixPopPos.OrderId;
                    pos.GarrilixOrderPositionId = garrilixPopPos.OrderPositionId;
                    pos.PositionNumber = garrilixPopPos.PositionNumber;
                    pos.PositionTypeId = garrilixPopPos.PositionTypeId;
                    pos.Sort = garrilixPopPos.Sort;
                    pos.Unit = garrilixPopPos.Unit;
                    pos.Valid = garrilixPopPos.Valid;
                    pos.Visible = garrilixPopPos.Visible;
                    pos.GarrilixWageId = garrilixPopPos.WageId;
                    // `WageOrderBookingId` is stored as sent, with no local mapping.
                    pos.WageOrderBookingId = garrilixPopPos.WageOrderBookingId;

                    // WageId Lookup
                    if (pos.GarrilixWageId != null)
                    {
                        // Each lookup reads the `Garrilix*` value copied just above. If it finds
                        // nothing, `WageId` keeps its previous local value rather than being
                        // cleared, and the same holds for `OrderId`, `DeliveryNotePositionId` and
                        // `HeaderId` below.
                        var wage = await _dbService.GetItemByGarrilixIdAsync<Wage>(pos.GarrilixWageId.Value);
                        if (wage != null)
                        {
                            pos.WageId = wage.Id;
                        }
                    }
                    // OrderID Lookup 
                    if (pos.GarrilixOrderId != null)
                    {
                        // GarrilixOrderId is nullable, so it is converted to int only after the
                        // null check above.
                        var order = await _dbService.GetItemByGarrilixIdAsync<Order>(Convert.ToInt32(pos.GarrilixOrderId));
                        if (order != null)
                        {
                            pos.OrderId = order.Id;
                        }
                    }
                    // DeliveryNotePositionId Lookup
                    if (pos.GarrilixDeliveryNotePositionId != null)
                    {
                        // Resolves the server delivery note position to the local
                        // `DeliveryNotePos` row. The local id is set only when that row exists.
                        var dnPos = await _dbService.GetItemByGarrilixIdAsync<DeliveryNotePos>(Convert.ToInt32(pos.GarrilixDeliveryNotePositionId));
                        if (dnPos != null)
                        {
                            pos.DeliveryNotePositionId = dnPos.Id;
                        }
                    }
                    // HeaderId Lookup
                    if (pos.GarrilixHeaderId != null)
                    {
                        // The header is the local `ProofOfPerformance` row that owns this
                        // position. It is found through its server id.
                        var header = await _dbService.GetItemByGarrilixIdAsync<ProofOfPerformance>(Convert.ToInt32(pos.GarrilixHeaderId));
                        if (header != null)
                        {
                            pos.HeaderId = header.Id;
                        }
                    }

                    // CreateUserId Lookup
                    var create = await _dbService.GetItemByGarrilixIdAsync<Staff>(pos.CreateGarrilixUserId);
                    // Unlike the four lookups above, the creator link is always rewritten.
                    // `CreateUserId` becomes 0 when no local staff member has that server id.
                    pos.CreateUserId = create != null ? create.Id : 0;

                    // ModStaffId Lookup
                    var mod = await _dbService.GetItemByGarrilixIdAsync<Staff>(pos.ModGarrilixUserId);
                    // `ModGarrilixUserId` is not assigned from the server model in this method, so
                    // this lookup uses the value already stored on the local row. `ModUserId`
                    // becomes 0 when no staff member matches.
                    pos.ModUserId = mod != null ? mod.Id : 0;

                    // A single write stores both the copied server fields and all resolved local
                    // ids.
                    await _dbService.UpdateDbEntry(pos);
                }
            }
            catch (Exception ex)
            {
                // Logged under this method's name. Any exception, from the first lookup to the
                // write, leaves the stored position as it was.
                await _logService.WriteLogAsync(ex, "C:\\TFS_Projects\\GarrilixMobilApp\\NortaTro\\Services\\Data\\SyncDataService.cs", "SyncUpdateProofOfPerformancePosition");
            }
        }

        /// <summary>
        /// Synchronstation mit localem Speicher und dem ComTypes von Garrilix
        /// </summary>
        /// <param name="garrilixComType"></param>
        /// <returns>void</returns>
        private async Task SyncUpdateComType(ComTypeModel garrilixComType)
        {
            // Each field below replaces the stored value. Exceptions are logged and swallowed like
            // in the other updates.
            try
            {
                // The communication type is matched on GarrilixId and updated only when it already
                // exists locally.
                var complType = await _dbService.AttemptAndRetry(() => base.database.Table<ComType>().Where(i => i.GarrilixId == garrilixComType.Id).FirstOrDefaultAsync(), 10);
                if (complType != null)
                {
                    // `GarrilixId` is set to the value it was just matched on, so it stays the
                    // same.
                    complType.GarrilixId = garrilixComType.Id;
                    complType.ClientId = garrilixComType.ClientId;
                    complType.Name = garrilixComType.Name;
                    // `SysComTypeId` is kept as the server id. It is not mapped to a local
                    // `SysComType` row.
                    complType.SysComTypeId = garrilixComType.SysComTypeId;
                    complType.Sort = garrilixComType.Sort;
                    complType.Visible = garrilixComType.Visible;
                    // Written only when a matching local row was found.
                    await _dbService.UpdateDbEntry(complType);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, "C:\\TFS_Projects\\GarrilixMobilApp\\NortaTro\\Services\\Data\\SyncDataService.cs", "SyncUpdateComType");
            }
        }

        /// <summary>
        /// Synchronstation mit localem Speicher und den SysComTypes von Garrilix
        /// </summary>
        /// <param name="garrilixSysComType"></param>
        /// <returns>void</returns>
        private async Task SyncUpdateSysComType(SysComTypeModel garrilixSysComType)
        {
            // Same find, copy and write pattern as `SyncUpdateComType`, applied to the
            // `SysComType` table.
            try
            {
                // The system communication type is matched on GarrilixId, and only Name and Symbol
                // are refreshed.
                var sysComType = await _dbService.AttemptAndRetry(() => base.database.Table<SysComType>().Where(i => i.GarrilixId == garrilixSysComType.Id).FirstOrDefaultAsync(), 10);
                if (sysComType != null)
                {
                    sysComType.GarrilixId = garrilixSysComType.Id;
                    sysComType.Name = garrilixSysComType.Name;
                    sysComType.Symbol = garrilixSysComType.Symbol;
                    // With only three columns assigned, every other column on the stored row keeps
                    // its previous value.
                    await _dbService.UpdateDbEntry(sysComType);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, "C:\\TFS_Projects\\GarrilixMobilApp\\NortaTro\\Services\\Data\\SyncDataService.cs", "SyncUpdateSysComType");
            }
        }


        /// <summary>
        /// Synchronstation mit localem Speicher und den Checklists von Garrilix
        /// </summary>
        /// <param name="garrilixChecklist"></param>
        /// <returns>void</returns>
        private async Task SyncUpdateChecklist(ChecklistModel garrilixChecklist)
        {
            // Unlike the methods above, this one has no null check on the lookup result. When no
            // local checklist has this server id, the first assignment throws a
            // `NullReferenceException`. The catch logs it, so the record is neither inserted nor
            // updated, but the miss shows up in the log.
            try
            {
                // The checklist is matched on GarrilixId with up to 10 lookup attempts.
                var checkList = await _dbService.AttemptAndRetry(() => base.database.Table<Checklist>().Where(i => i.GarrilixId == garrilixChecklist.Id).FirstOrDefaultAsync(), 10);

                checkList.GarrilixId = garrilixChecklist.Id;
                checkList.ClientId = garrilixChecklist.ClientId;
                checkList.Name = garrilixChecklist.Name;
                checkList.Description = garrilixChecklist.Description;
                // Both HTML columns are replaced as whole strings from the server.
                checkList.HtmlGenerated = garrilixChecklist.HtmlGenerated;
                checkList.HtmlUserdefined = garrilixChecklist.HtmlUserdefined;
                checkList.Valid = garrilixChecklist.Valid;
                // `Deleted` is copied as a flag only. The row itself remains in the table.
                checkList.Deleted = garrilixChecklist.Deleted;
                // Reached only when the lookup returned a row. Otherwise the assignments above
                // have already thrown.
                await _dbService.UpdateDbEntry(checkList);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, "C:\\TFS_Projects\\GarrilixMobilApp\\NortaTro\\Services\\Data\\SyncDataService.cs", "SyncUpdateChecklist");
            }
        }

        /// <summary>
        /// Synchronstation mit localem Speicher und den ChecklistFields von Garrilix
        /// </summary>
        /// <param name="garrilixChecklistField"></param>
        /// <returns>void</returns>
        private async Task SyncUpdateChecklistField(ChecklistFieldModel garrilixChecklistField)
        {
            // Like `SyncUpdateChecklist`, there is no null check. A field missing locally makes
            // the first assignment throw, and the catch below logs it.
            try
            {
                // The checklist field is matched on GarrilixId with up to 10 lookup attempts.
                var checkListField = await _dbService.AttemptAndRetry(() => base.database.Table<ChecklistField>().Where(i => i.GarrilixId == garrilixChecklistField.Id).FirstOrDefaultAsync(), 10);

                checkListField.GarrilixId = garrilixChecklistField.Id;
                checkListField.ClientId = garrilixChecklistField.ClientId;
                // `ChecklistId` is the server's checklist id as sent. No lookup to a local
                // `Checklist` row is made here.
                checkListField.ChecklistId = garrilixChecklistField.ChecklistId;
                checkListField.Type = garrilixChecklistField.Type;
                checkListField.Width = garrilixChecklistField.Width;
                checkListField.Height = garrilixChecklistField.Height;
                checkListField.Len = garrilixChecklistField.Len;
                checkListField.DecimalPoint = garrilixChecklistField.DecimalPoint;
                checkListField.Name = garrilixChecklistField.Name;
                checkListField.Description = garrilixChecklistField.Description;
                checkListField.Unit = garrilixChecklistField.Unit;
                // `Mandatory` and `DefaultValue` are taken from the server unchanged. This method
                // does not validate them against `Type` or `Len`.
                checkListField.Mandatory = garrilixChecklistField.Mandatory;
                checkListField.DefaultValue = garrilixChecklistField.DefaultValue;
                checkListField.Valid = garrilixChecklistField.Valid;
                checkListField.Deleted = garrilixChecklistField.Deleted;
                checkListField.Sort = garrilixChecklistField.Sort;

                // The whole field definition is written in one update after all columns are set.
                await _dbService.UpdateDbEntry(checkListField);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, "C:\\TFS_Projects\\GarrilixMobilApp\\NortaTro\\Services\\Data\\SyncDataService.cs", "SyncUpdateChecklistField");
            }
        }

        /// <summary>
        /// Synchronstation mit localem Speicher und den ProofOfPerformanceChecklistAssigns von Garrilix
        /// </summary>
        /// <param name="garrilixPoPChecklistAssign"></param>
        /// <returns>void</returns>
        private async Task SyncUpdateProofOfPerformanceChecklistAssign(ProofOfPerformanceChecklistAssignModel garrilixPoPChecklistAssign)
        {
            // Again there is no null check. A missing local answer causes a
            // `NullReferenceException` on the first assignment, which is logged and ends the
            // update.
            try
            {
                // The checklist answer is matched on GarrilixId with up to 10 lookup attempts.
                var poPChecklistAssign = await _dbService.AttemptAndRetry(() => base.database.Table<ProofOfPerformanceChecklistAssign>().Where(i => i.GarrilixId == garrilixPoPChecklistAssign.Id).FirstOrDefaultAsync(), 10);

                poPChecklistAssign.GarrilixId = garrilixPoPChecklistAssign.Id;
                poPChecklistAssign.ClientId = garrilixPoPChecklistAssign.ClientId;
                // `HeaderId`, `ChecklistId` and `FieldId` are stored as server ids.
                // `SyncUpdateProofOfPerformancePosition`, by contrast, maps its header to the
                // local `ProofOfPerformance` row.
                poPChecklistAssign.HeaderId = garrilixPoPChecklistAssign.HeaderId;
                poPChecklistAssign.ChecklistId = garrilixPoPChecklistAssign.ChecklistId;
                poPChecklistAssign.FieldId = garrilixPoPChecklistAssign.FieldId;
                poPChecklistAssign.Fieldname = garrilixPoPChecklistAssign.Fieldname;
                poPChecklistAssign.ValueCharacter = garrilixPoPChecklistAssign.ValueCharacter;
                // `ValueBinary` and `ValueBinaryType` are both taken from the same server record,
                // so they are always replaced together.
                poPChecklistAssign.ValueBinary = garrilixPoPChecklistAssign.ValueBinary;
                poPChecklistAssign.ValueBinaryType = garrilixPoPChecklistAssign.ValueBinaryType;

                // Written only after a local row was found and every value was copied.
                await _dbService.UpdateDbEntry(poPChecklistAssign);
            }
            catch (Exception ex)
            {
                // Logged under this method's name and swallowed, so the caller continues with its
                // next record.
                await _logService.WriteLogAsync(ex, "C:\\TFS_Projects\\GarrilixMobilApp\\NortaTro\\Services\\Data\\SyncDataService.cs", "SyncUpdateProofOfPerformanceChecklistAssign");
            }
        }
        #endregion

        #region PublicFunctions

        #endregion
    }
}
