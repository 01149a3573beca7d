/*
 * Applies server-side updates to records that already exist in the local database, with one
 * private handler per record type. Every handler follows the same path: find the local row whose
 * GarrilixId equals the model's Id, do nothing if no row is found, otherwise copy the server
 * fields onto it, turn server ids into local primary keys where needed, and write it back with
 * _dbService.UpdateDbEntry. Delivery notes and their positions first compare the stored row with
 * the incoming model, so that local activity and mail state can be marked expired before the row
 * is overwritten. All handlers share the database connection, _dbService and _logService, and each
 * one logs and swallows its own exceptions.
 */
using System;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Helpers;
using NortaTro.Models;

namespace NortaTro.Services.Data
{
    public partial class SyncDataService : BaseDataService
    {
        /// <summary>
        /// Refreshes a stored appointment type from its server model. It carries no references that
        /// need turning into local ids, so the update is a plain field copy.
        /// </summary>
        private async Task SyncUpdateAppointmentType(AppointmentTypeModel garrilixAppointmentType)
        {
            try
            {
                // The query is passed to _dbService.AttemptAndRetry as a lambda, not as a running
                // task, so it only starts when the helper invokes it. FirstOrDefaultAsync yields
                // null when no row has this GarrilixId.
                var aptType = await _dbService.AttemptAndRetry(() => database.Table<NortaTro.Data.Entities.AppointmentType>().Where(i => i.GarrilixId == garrilixAppointmentType.Id).FirstOrDefaultAsync());
                // Nothing is inserted on this path. An update for a record that is not yet stored
                // locally therefore has no effect.
                if (aptType != null)
                {
                    aptType.ClientId = garrilixAppointmentType.ClientId;
                    aptType.Name = garrilixAppointmentType.Name;
                    aptType.Description = garrilixAppointmentType.Description;
                    aptType.ForeignId = garrilixAppointmentType.ForeignId;
                    aptType.Valid = garrilixAppointmentType.Valid;
                    aptType.Visible = garrilixAppointmentType.Visible;
                    aptType.Deleted = garrilixAppointmentType.Deleted;
                    aptType.Color = garrilixAppointmentType.Color;
                    aptType.Icon = garrilixAppointmentType.Icon;
                    // Only the fields assigned above are replaced. Columns the model does not
                    // carry, such as local primary keys, keep the values that were read from the
                    // database and go back unchanged in this write.
                    await _dbService.UpdateDbEntry(aptType);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the returned task completes
                // normally. A caller cannot tell from it that this record failed to update.
                await _logService.WriteLogAsync(ex);
            }
        }
        /// <summary>
        /// Updates a stored delivery note from the server in three steps. It first expires local
        /// activity and mail state when the change calls for it. It then copies every header,
        /// address and bookkeeping field, and finally turns the server order and user ids into
        /// local keys, setting a key to 0 when nothing matches.
        /// </summary>
        private async Task SyncUpdateDeliveryNote(DeliveryNoteModel garrilixDeliveryNote)
        {
            try
            {

                // The same lookup pattern as the other header types: match on GarrilixId through
                // AttemptAndRetry, with null when no row is stored.
                var deliveryNote = await _dbService.AttemptAndRetry(() =>
                database.Table<DeliveryNote>().Where(i => i.GarrilixId == garrilixDeliveryNote.Id).FirstOrDefaultAsync());

                if (deliveryNote != null)
                {
                    // The comparison must run before any field is overwritten. It is given the
                    // stored entity and the model, and once the copy below has run the entity
                    // would already hold the server values, so no change could be seen.
                    if (LocalActivityStateHelper<DeliveryNote>.CheckForRequiredStatusChange(deliveryNote, garrilixDeliveryNote))
                    {
                        // This overload receives the entity itself. The position handler below
                        // calls the same helper with only the header's local id.
                        await LocalActivityStateHelper<DeliveryNote>.SetActivityAndMailStateExpiredIfUpToDate(deliveryNote);
                    }

                    // The note was found by this same id, so this assignment leaves GarrilixId as
                    // it was.
                    deliveryNote.GarrilixId = garrilixDeliveryNote.Id;
                    deliveryNote.ClientId = garrilixDeliveryNote.ClientId;
                    deliveryNote.DocumentNumber = garrilixDeliveryNote.DocumentNumber;
                    deliveryNote.ForeignId = garrilixDeliveryNote.ForeignId;
                    deliveryNote.DebitorId = garrilixDeliveryNote.DebitorId;
                    deliveryNote.Name1 = garrilixDeliveryNote.Name1;
                    deliveryNote.Name2 = garrilixDeliveryNote.Name2;
                    deliveryNote.Name3 = garrilixDeliveryNote.Name3;
                    deliveryNote.Street = garrilixDeliveryNote.Street;
                    deliveryNote.Location = garrilixDeliveryNote.Location;
                    deliveryNote.ZipCode = garrilixDeliveryNote.ZipCode;
                    deliveryNote.CountryId = garrilixDeliveryNote.CountryId;
                    deliveryNote.AddressInfo = garrilixDeliveryNote.AddressInfo;
                    deliveryNote.Subject = garrilixDeliveryNote.Subject;
                    deliveryNote.HeaderText = garrilixDeliveryNote.HeaderText;
                    deliveryNote.FooterText = garrilixDeliveryNote.FooterText;
                    deliveryNote.Info = garrilixDeliveryNote.Info;
                    deliveryNote.InfoConstruction = garrilixDeliveryNote.InfoConstruction;
                    deliveryNote.Date = garrilixDeliveryNote.Date;
                    deliveryNote.State = garrilixDeliveryNote.State;
                    // The server order id goes into GarrilixOrderId. The local OrderId is derived
                    // from it after the copy.
                    deliveryNote.GarrilixOrderId = garrilixDeliveryNote.OrderId;
                    deliveryNote.DepartmentId = garrilixDeliveryNote.DepartmentId;
                    deliveryNote.CostCenterId = garrilixDeliveryNote.CostCenterId;
                    deliveryNote.DocumentHeaderGroup1Id = garrilixDeliveryNote.DocumentHeaderGroup1Id;
                    deliveryNote.DocumentHeaderGroup2Id = garrilixDeliveryNote.DocumentHeaderGroup2Id;
                    deliveryNote.DocumentHeaderGroup3Id = garrilixDeliveryNote.DocumentHeaderGroup3Id;
                    deliveryNote.DocumentHeaderGroup4Id = garrilixDeliveryNote.DocumentHeaderGroup4Id;
                    deliveryNote.ZoneId = garrilixDeliveryNote.ZoneId;

                    deliveryNote.AddressDeliveryId = garrilixDeliveryNote.AddressDeliveryId;
                    deliveryNote.AddressDeliveryName1 = garrilixDeliveryNote.AddressDeliveryName1;
                    deliveryNote.AddressDeliveryName2 = garrilixDeliveryNote.AddressDeliveryName2;
                    deliveryNote.AddressDeliveryName3 = garrilixDeliveryNote.AddressDeliveryName3;
                    deliveryNote.AddressDeliveryStreet = garrilixDeliveryNote.AddressDeliveryStreet;
                    deliveryNote.AddressDeliveryLocation = garrilixDeliveryNote.AddressDeliveryLocation;
                    deliveryNote.AddressDeliveryZipCode = garrilixDeliveryNote.AddressDeliveryZipCode;
                    deliveryNote.AddressDeliveryCountryId = garrilixDeliveryNote.AddressDeliveryCountryId;
                    deliveryNote.AddressDeliveryAddressInfo = garrilixDeliveryNote.AddressDeliveryAddressInfo;

                    deliveryNote.EquipmentId = garrilixDeliveryNote.EquipmentId;
                    deliveryNote.RepresentativeId = garrilixDeliveryNote.RepresentativeId;
                    deliveryNote.SubType = garrilixDeliveryNote.SubType;
                    deliveryNote.EquipmentEventId = garrilixDeliveryNote.EquipmentEventId;

                    deliveryNote.Valid = garrilixDeliveryNote.Valid;
                    deliveryNote.Visible = garrilixDeliveryNote.Visible;
                    deliveryNote.Deleted = garrilixDeliveryNote.Deleted;
                    // SyncDate takes the device's local time from DateTime.Now. It is assigned
                    // again just before saving, and that later value is the one written.
                    deliveryNote.SyncDate = DateTime.Now;
                    // The server user ids are kept in the Garrilix-prefixed columns, which the
                    // staff lookups below read back to find local staff rows.
                    deliveryNote.CreateGarrilixUserId = garrilixDeliveryNote.CreateUserId;
                    deliveryNote.Created = garrilixDeliveryNote.Created;
                    deliveryNote.ModGarrilixUserId = garrilixDeliveryNote.ModUserId;

                    // Local keys are resolved after the copy because the lookups read the server
                    // ids just stored on the entity. For example, server order 42 stored locally
                    // as row 7 gives OrderId 7.
                    var order = await _dbService.GetItemByGarrilixIdAsync<Order>(deliveryNote.GarrilixOrderId);
                    // A missing local order does not keep the old link; OrderId becomes 0. For
                    // example, server order 42 with no local row clears the reference, which
                    // differs from the position and proof handlers, where the old value stays.
                    deliveryNote.OrderId = order != null ? order.Id : 0;

                    // The same rule applies to the creator: a user with no local staff row gives
                    // CreateUserId 0.
                    var createStaff = await _dbService.GetItemByGarrilixIdAsync<NortaTro.Data.Entities.Staff>(deliveryNote.CreateGarrilixUserId);
                    deliveryNote.CreateUserId = createStaff != null ? createStaff.Id : 0;

                    // The modifying user follows the same rule, with ModUserId falling back to 0
                    // when no local staff row matches.
                    var modStaff = await _dbService.GetItemByGarrilixIdAsync<NortaTro.Data.Entities.Staff>(deliveryNote.ModGarrilixUserId);
                    deliveryNote.ModUserId = modStaff != null ? modStaff.Id : 0;

                    deliveryNote.SyncDate = DateTime.Now;
                    // One write stores the copied server fields and the three resolved local keys
                    // together.
                    await _dbService.UpdateDbEntry(deliveryNote);
                }
            }
            catch (Exception ex)
            {
                // Failures from the state helper, the lookups or the save all end up here. If the
                // failure happens before UpdateDbEntry is reached, the stored row stays as it was
                // and the assignments exist only on the in-memory entity.
                await _logService.WriteLogAsync(ex);
            }
        }
        /// <summary>
        /// Updates a single delivery note line from the server. When the line differs from its
        /// server version, the owning note's activity and mail state is expired through the line's
        /// local header id. The fields are then copied, and the server article, order and user ids
        /// are mapped to local keys; each key keeps its old value when nothing matches locally.
        /// </summary>
        private async Task SyncUpdateDeliveryNotePosition(DeliveryNotePositionModel garrilixDelNotePos)
        {
            try
            {
                // Positions are looked up through GetItemByGarrilixIdAsync, not through a direct
                // table query with AttemptAndRetry as the other record types are.
                var delNotePos = await _dbService.GetItemByGarrilixIdAsync<DeliveryNotePos>(garrilixDelNotePos.Id);

                // As in the header handlers, a line that is not stored locally is left alone and
                // nothing is inserted.
                if (delNotePos != null)
                {
                    // The difference check compares the stored line with the model, so it has to
                    // run before the assignments below. The helper is used with the DeliveryNote
                    // type argument and is given the header's id, so the expiry applies to the
                    // owning note and not to the line.
                    if (LocalActivityStateHelper<DeliveryNote>.IsDifferenceInDeliveryNotePos(delNotePos, garrilixDelNotePos))
                    {
                        // HeaderId is the local header key already stored on the line. A line
                        // without one only has its own fields updated, and no note state is
                        // touched.
                        if (delNotePos.HeaderId.HasValue)
                        {
                            await LocalActivityStateHelper<DeliveryNote>.SetActivityAndMailStateExpiredIfUpToDate(delNotePos.HeaderId.Value);
                        }
                    }

                    // The server ids copied in this block (GarrilixHeaderId, GarrilixArticleId,
                    // GarrilixOrderId and the create and modify user ids) are the inputs for the
                    // Sync region below.
                    delNotePos.Amount = garrilixDelNotePos.Amount;
                    delNotePos.ChargeId = garrilixDelNotePos.ChargeId;
                    delNotePos.ClientId = garrilixDelNotePos.ClientId;
                    delNotePos.Created = garrilixDelNotePos.Created;
                    delNotePos.CreateGarrilixUserId = garrilixDelNotePos.CreateUserId;
                    delNotePos.Description = garrilixDelNotePos.Description;
                    delNotePos.EquipmentId = garrilixDelNotePos.EquipmentId;
                    delNotePos.ForeignId = garrilixDelNotePos.ForeignId;
                    // This only records the server header id. The local HeaderId used for the
                    // expiry above is not changed from it here.
                    delNotePos.GarrilixHeaderId = garrilixDelNotePos.HeaderId;
                    delNotePos.Info = garrilixDelNotePos.Info;
                    delNotePos.GarrilixArticleId = garrilixDelNotePos.ArticleId;
                    delNotePos.GarrilixId = garrilixDelNotePos.Id;
                    delNotePos.GarrilixOrderId = garrilixDelNotePos.OrderId;
                    delNotePos.OrderPartialGroupPositionId = garrilixDelNotePos.OrderPartialGroupPositionId;
                    delNotePos.GarrilixOrderPositionId = garrilixDelNotePos.GarrilixOrderPositionId;
                    delNotePos.ParentId = garrilixDelNotePos.ParentId;
                    delNotePos.PositionNumber = garrilixDelNotePos.PositionNumber;
                    delNotePos.PositionTypeId = garrilixDelNotePos.PositionTypeId;
                    delNotePos.Price = garrilixDelNotePos.Price;
                    delNotePos.PricePer = garrilixDelNotePos.PricePer;
                    delNotePos.PurchasePrice = garrilixDelNotePos.PurchasePrice;
                    delNotePos.ModTime = garrilixDelNotePos.ModTime;
                    delNotePos.Sort = garrilixDelNotePos.Sort;
                    delNotePos.ModGarrilixUserId = garrilixDelNotePos.ModUserId;
                    delNotePos.StockId = garrilixDelNotePos.StockId;
                    delNotePos.Unit = garrilixDelNotePos.Unit;
                    delNotePos.Valid = garrilixDelNotePos.Valid;
                    delNotePos.Visible = garrilixDelNotePos.Visible;

                    #region Sync
                    // Article and order ids are nullable and are resolved only when present, so
                    // Convert.ToInt32 only ever sees a value. For example, GarrilixArticleId 15
                    // matching local article row 3 sets ArticleId to 3, while no match keeps the
                    // previous ArticleId.
                    if (delNotePos.GarrilixArticleId.HasValue)
                    {
                        var article = await _dbService.GetItemByGarrilixIdAsync<Article>(Convert.ToInt32(delNotePos.GarrilixArticleId));
                        if (article != null)
                        {
                            delNotePos.ArticleId = article.Id;
                        }

                    }

                    // When no local staff row matches, CreateUserId keeps its previous value
                    // instead of being reset to 0 as in the delivery note handler.
                    var createUser = await _dbService.GetItemByGarrilixIdAsync<NortaTro.Data.Entities.Staff>(delNotePos.CreateGarrilixUserId);
                    if (createUser != null)
                    {
                        delNotePos.CreateUserId = createUser.Id;
                    }
                    // The modifying user follows the same rule: ModUserId changes only when a
                    // local staff row matches.
                    var modUser = await _dbService.GetItemByGarrilixIdAsync<NortaTro.Data.Entities.Staff>(delNotePos.ModGarrilixUserId);
                    if (modUser != null)
                    {
                        delNotePos.ModUserId = modUser.Id;
                    }
                    if (delNotePos.GarrilixOrderId.HasValue)
                    {
                        var order = await _dbService.GetItemByGarrilixIdAsync<Order>(Convert.ToInt32(delNotePos.GarrilixOrderId));
                        if (order != null)
                        {
                            // OrderId is only touched when the server sends an order id and it
                            // resolves locally; a null GarrilixOrderId leaves the existing local
                            // link unchanged.
                            delNotePos.OrderId = order.Id;
                        }
                    }
                    #endregion
                    // One write stores the copied fields and every local key that was resolved,
                    // after all four lookups have finished.
                    await _dbService.UpdateDbEntry(delNotePos);
                }
            }
            catch (Exception ex)
            {
                // A failure anywhere above, including in the header state expiry, lands here. If
                // it happens before the save, the line stays in the database exactly as it was.
                await _logService.WriteLogAsync(ex);
            }
        }
        /// <summary>
        /// Updates a stored order header from the server by copying its fields. Nothing is mapped
        /// to local keys and no state expiry runs, so every reference on the order is stored as the
        /// server sends it.
        /// </summary>
        private async Task SyncUpdateOrder(OrderModel garrilixOrder)
        {
            try
            {
                // Delivery notes, positions and proofs later look up orders by GarrilixId to set
                // their local OrderId, so this row's GarrilixId is what those links resolve
                // against.
                var order = await _dbService.AttemptAndRetry(() => database.Table<Order>().Where(i => i.GarrilixId == garrilixOrder.Id).FirstOrDefaultAsync());

                // update
                if (order != null)
                {
                    order.ClientId = garrilixOrder.ClientId;
                    order.DocumentNumber = garrilixOrder.DocumentNumber;
                    order.DebitorId = garrilixOrder.DebitorId;
                    order.Name1 = garrilixOrder.Name1;
                    order.Name2 = garrilixOrder.Name2;
                    order.Name3 = garrilixOrder.Name3;
                    order.Street = garrilixOrder.Street;
                    order.Location = garrilixOrder.Location;
                    order.ZipCode = garrilixOrder.ZipCode;
                    order.CountryId = garrilixOrder.CountryId;
                    order.AddressInfo = garrilixOrder.AddressInfo;
                    order.Subject = garrilixOrder.Subject;
                    order.HeaderText = garrilixOrder.HeaderText;
                    order.FooterText = garrilixOrder.FooterText;
                    order.InfoConstruction = garrilixOrder.InfoConstruction;
                    order.Info = garrilixOrder.Info;
                    order.Date = garrilixOrder.Date;
                    order.DateStart = garrilixOrder.DateStart;
                    order.DateEnd = garrilixOrder.DateEnd;
                    order.State = garrilixOrder.State;
                    order.DateBookingEnd = garrilixOrder.DateBookingEnd;
                    order.DepartmentId = garrilixOrder.DepartmentId;
                    order.CostCenterId = garrilixOrder.CostCenterId;
                    order.DocumentHeaderGroup1Id = garrilixOrder.DocumentHeaderGroup1Id;
                    order.DocumentHeaderGroup2Id = garrilixOrder.DocumentHeaderGroup2Id;
                    order.DocumentHeaderGroup3Id = garrilixOrder.DocumentHeaderGroup3Id;
                    order.DocumentHeaderGroup4Id = garrilixOrder.DocumentHeaderGroup4Id;
                    order.ZoneId = garrilixOrder.ZoneId;

                    order.AddressDeliveryId = garrilixOrder.AddressDeliveryId;
                    order.AddressDeliveryName1 = garrilixOrder.AddressDeliveryName1;
                    order.AddressDeliveryName2 = garrilixOrder.AddressDeliveryName2;
                    order.AddressDeliveryName3 = garrilixOrder.AddressDeliveryName3;
                    order.AddressDeliveryStreet = garrilixOrder.AddressDeliveryStreet;
                    order.AddressDeliveryLocation = garrilixOrder.AddressDeliveryLocation;
                    order.AddressDeliveryZipCode = garrilixOrder.AddressDeliveryZipCode;
                    order.AddressDeliveryCountryId = garrilixOrder.AddressDeliveryCountryId;
                    order.AddressDeliveryAddressInfo = garrilixOrder.AddressDeliveryAddressInfo;
                    order.RepresentativeId = garrilixOrder.RepresentativeId;
                    order.EquipmentId = garrilixOrder.EquipmentId;
                    order.SubType = garrilixOrder.SubType;
                    order.InternalState = garrilixOrder.InternalState;
                    order.WageOrderBooking = garrilixOrder.WageOrderBooking;
                    order.WageStaffBooking = garrilixOrder.WageStaffBooking;
                    order.WageTypeDefault = garrilixOrder.WageTypeDefault;
                    order.WageGroupId1Default = garrilixOrder.WageGroupId1Default;
                    order.WageGroupId2Default = garrilixOrder.WageGroupId2Default;
                    order.WageGroupId3Default = garrilixOrder.WageGroupId3Default;
                    order.Barcode = garrilixOrder.Barcode;
                    order.EquipmentEventId = garrilixOrder.EquipmentEventId;
                    order.CustomerOrderNumber = garrilixOrder.CustomerOrderNumber;
                    order.CustomerOrderDate = garrilixOrder.CustomerOrderDate;
                    order.CustomerSign = garrilixOrder.CustomerSign;
                    order.IsFavorite = garrilixOrder.IsFavorite;
                    order.Valid = garrilixOrder.Valid;
                    order.Visible = garrilixOrder.Visible;
                    order.Description = garrilixOrder.Description;

                    // The whole entity is written back, including columns that were loaded with it
                    // and not assigned above.
                    await _dbService.UpdateDbEntry(order);
                }
            }
            catch (Exception ex)
            {
                // As in the other handlers, the error is only logged and the order keeps its
                // previously stored values when the failure comes before the save.
                await _logService.WriteLogAsync(ex);
            }
        }
        /// <summary>
        /// Updates a stored proof of performance from the server. It then maps the creator, the
        /// modifier and the order to local keys, and each key keeps its old value when the server
        /// id has no local match.
        /// </summary>
        private async Task SyncUpdateProofOfPerformance(ProofOfPerformanceModel garrilixProofOfPerformance)
        {
            try
            {

                // The lookup follows the header pattern: match on GarrilixId through
                // AttemptAndRetry, with null when nothing is stored.
                var proofOfPerformance = await _dbService.AttemptAndRetry(() =>
                database.Table<ProofOfPerformance>().Where(i => i.GarrilixId == garrilixProofOfPerformance.Id)
                .FirstOrDefaultAsync());

                // update
                if (proofOfPerformance != null)
                {
                    proofOfPerformance.ClientId = garrilixProofOfPerformance.ClientId;
                    proofOfPerformance.GarrilixId = garrilixProofOfPerformance.Id;
                    proofOfPerformance.ForeignId = garrilixProofOfPerformance.ForeignId;
                    proofOfPerformance.DocumentNumber = garrilixProofOfPerformance.DocumentNumber;
                    proofOfPerformance.DebitorId = garrilixProofOfPerformance.DebitorId;
                    proofOfPerformance.Name1 = garrilixProofOfPerformance.Name1;
                    proofOfPerformance.Name2 = garrilixProofOfPerformance.Name2;
                    proofOfPerformance.Name3 = garrilixProofOfPerformance.Name3;
                    proofOfPerformance.Street = garrilixProofOfPerformance.Street;
                    proofOfPerformance.Location = garrilixProofOfPerformance.Location;
                    proofOfPerformance.ZipCode = garrilixProofOfPerformance.ZipCode;
                    proofOfPerformance.CountryId = garrilixProofOfPerformance.CountryId;
                    proofOfPerformance.AddressInfo = garrilixProofOfPerformance.AddressInfo;
                    proofOfPerformance.Subject = garrilixProofOfPerformance.Subject;
                    proofOfPerformance.HeaderText = garrilixProofOfPerformance.HeaderText;
                    proofOfPerformance.FooterText = garrilixProofOfPerformance.FooterText;
                    proofOfPerformance.Date = garrilixProofOfPerformance.Date;
                    proofOfPerformance.State = garrilixProofOfPerformance.State;
                    proofOfPerformance.DepartmentId = garrilixProofOfPerformance.DepartmentId;
                    proofOfPerformance.CostCenterId = garrilixProofOfPerformance.CostCenterId;
                    // The server order id is stored here before the order lookup at the end reads
                    // it back from the entity.
                    proofOfPerformance.GarrilixOrderId = garrilixProofOfPerformance.OrderId;
                    proofOfPerformance.CreateGarrilixUserId = garrilixProofOfPerformance.CreateUserId;


                    proofOfPerformance.AddressDeliveryId = garrilixProofOfPerformance.AddressDeliveryId;
                    proofOfPerformance.AddressDeliveryName1 = garrilixProofOfPerformance.AddressDeliveryName1;
                    proofOfPerformance.AddressDeliveryName2 = garrilixProofOfPerformance.AddressDeliveryName2;
                    proofOfPerformance.AddressDeliveryName3 = garrilixProofOfPerformance.AddressDeliveryName3;
                    proofOfPerformance.AddressDeliveryAddressInfo = garrilixProofOfPerformance.AddressDeliveryAddressInfo;
                    proofOfPerformance.AddressDeliveryStreet = garrilixProofOfPerformance.AddressDeliveryStreet;
                    proofOfPerformance.AddressDeliveryCountryId = garrilixProofOfPerformance.AddressDeliveryCountryId;
                    proofOfPerformance.AddressDeliveryLocation = garrilixProofOfPerformance.AddressDeliveryLocation;
                    proofOfPerformance.AddressDeliveryZipCode = garrilixProofOfPerformance.AddressDeliveryZipCode;

                    proofOfPerformance.Valid = garrilixProofOfPerformance.Valid;
                    proofOfPerformance.Visible = garrilixProofOfPerformance.Visible;
                    proofOfPerformance.Deleted = garrilixProofOfPerformance.Deleted;
                    // SyncDate and CreatedLocal are both stamped with the device's local time at
                    // this update, while Created and ModTime are taken from the server.
                    proofOfPerformance.SyncDate = DateTime.Now;
                    proofOfPerformance.Created = garrilixProofOfPerformance.Created;
                    proofOfPerformance.CreatedLocal = DateTime.Now;
                    proofOfPerformance.ModTime = garrilixProofOfPerformance.ModTime;
                    // This reads ModGarrilixUserId from the model, while delivery notes read
                    // ModUserId; the model's field naming differs between these types.
                    proofOfPerformance.ModGarrilixUserId = garrilixProofOfPerformance.ModGarrilixUserId;

                    // The lookups read the ids just copied onto the entity, so they must stay
                    // after those assignments. For example, CreateGarrilixUserId 12 with local
                    // staff row 4 sets CreateUserId to 4.
                    var staffModel = await _dbService.GetItemByGarrilixIdAsync<NortaTro.Data.Entities.Staff>(proofOfPerformance.CreateGarrilixUserId);
                    if (staffModel != null)
                    {
                        proofOfPerformance.CreateUserId = staffModel.Id;
                    }

                    // ModUserId changes only when the modifying user has a local staff row;
                    // otherwise the stored value stays.
                    var modStaff = await _dbService.GetItemByGarrilixIdAsync<NortaTro.Data.Entities.Staff>(proofOfPerformance.ModGarrilixUserId);
                    if (modStaff != null)
                    {
                        proofOfPerformance.ModUserId = modStaff.Id;
                    }

                    // A missing local order keeps the previous OrderId, unlike delivery notes,
                    // where it becomes 0.
                    var order = await _dbService.GetItemByGarrilixIdAsync<Order>(proofOfPerformance.GarrilixOrderId);
                    if (order != null)
                    {
                        proofOfPerformance.OrderId = order.Id;
                    }

                    // The copied fields and any resolved local keys go to the database in this
                    // single write.
                    await _dbService.UpdateDbEntry(proofOfPerformance);
                }



            }
            catch (Exception e)
            {
                // The error is logged and swallowed. The returned task completes normally, whether
                // or not the save ran.
                await _logService.WriteLogAsync(e);
            }
        }
        #region SaveCollections

        /// <summary>
        /// Updates a stored activity type from the server with a plain field copy. It has no
        /// references that need turning into local keys.
        /// </summary>
        private async Task SyncUpdateActivityType(ActivityTypeModel garrilixActivityType)
        {
            try
            {
                var actType = await _dbService.AttemptAndRetry(() => database.Table<NortaTro.Data.Entities.ActivityType>().Where(i => i.GarrilixId == garrilixActivityType.Id).FirstOrDefaultAsync());
                if (actType != null)
                {

                    actType.ClientId = garrilixActivityType.ClientId;
                    actType.Name = garrilixActivityType.Name;
                    actType.Description = garrilixActivityType.Description;
                    actType.Path = garrilixActivityType.Path;
                    actType.Type = garrilixActivityType.Type;
                    actType.Valid = garrilixActivityType.Valid;
                    actType.Visible = garrilixActivityType.Visible;
                    actType.Deleted = garrilixActivityType.Deleted;
                    actType.Sort = garrilixActivityType.Sort;
                    actType.ForeignId = garrilixActivityType.ForeignId;
                    // Only the listed fields are replaced; anything else on the stored row is
                    // written back unchanged.
                    await _dbService.UpdateDbEntry(actType);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Updates a stored staff month record. It copies the period, the status flags, the hour
        /// totals and the twenty account sums, then links the record to the local staff row through
        /// the server staff id.
        /// </summary>
        private async Task SyncUpdateStaffMonth(StaffMonthModel garrilixStaffMonth)
        {
            try
            {
                // The same lookup pattern as the other types: a record that is not stored locally
                // is skipped.
                var staffMonth = await _dbService.AttemptAndRetry(() => database.Table<NortaTro.Data.Entities.StaffMonth>().Where(i => i.GarrilixId == garrilixStaffMonth.Id).FirstOrDefaultAsync());
                if (staffMonth != null)
                {

                    // The record was matched on this id, so GarrilixId keeps its value.
                    staffMonth.GarrilixId = garrilixStaffMonth.Id;
                    staffMonth.ClientId = garrilixStaffMonth.ClientId;
                    staffMonth.GarrilixStaffId = garrilixStaffMonth.StaffId;
                    staffMonth.Year = garrilixStaffMonth.Year;
                    staffMonth.Month = garrilixStaffMonth.Month;
                    staffMonth.Done = garrilixStaffMonth.Done;
                    staffMonth.Proofed = garrilixStaffMonth.Proofed;
                    // ProofedStaffId is copied as the server sends it. Only StaffId is turned into
                    // a local key below.
                    staffMonth.ProofedStaffId = garrilixStaffMonth.ProofedStaffId;
                    staffMonth.TargetHours = garrilixStaffMonth.TargetHours;
                    staffMonth.Hours = garrilixStaffMonth.Hours;
                    staffMonth.AccountSum1 = garrilixStaffMonth.AccountSum1;
                    staffMonth.AccountSum2 = garrilixStaffMonth.AccountSum2;
                    staffMonth.AccountSum3 = garrilixStaffMonth.AccountSum3;
                    staffMonth.AccountSum4 = garrilixStaffMonth.AccountSum4;
                    staffMonth.AccountSum5 = garrilixStaffMonth.AccountSum5;
                    staffMonth.AccountSum6 = garrilixStaffMonth.AccountSum6;
                    staffMonth.AccountSum7 = garrilixStaffMonth.AccountSum7;
                    staffMonth.AccountSum8 = garrilixStaffMonth.AccountSum8;
                    staffMonth.AccountSum9 = garrilixStaffMonth.AccountSum9;
                    staffMonth.AccountSum10 = garrilixStaffMonth.AccountSum10;
                    staffMonth.AccountSum11 = garrilixStaffMonth.AccountSum11;
                    staffMonth.AccountSum12 = garrilixStaffMonth.AccountSum12;
                    staffMonth.AccountSum13 = garrilixStaffMonth.AccountSum13;
                    staffMonth.AccountSum14 = garrilixStaffMonth.AccountSum14;
                    staffMonth.AccountSum15 = garrilixStaffMonth.AccountSum15;
                    staffMonth.AccountSum16 = garrilixStaffMonth.AccountSum16;
                    staffMonth.AccountSum17 = garrilixStaffMonth.AccountSum17;
                    staffMonth.AccountSum18 = garrilixStaffMonth.AccountSum18;
                    staffMonth.AccountSum19 = garrilixStaffMonth.AccountSum19;
                    staffMonth.AccountSum20 = garrilixStaffMonth.AccountSum20;

                    // The staff link is resolved from the server staff id just copied, so this
                    // lookup must stay after the GarrilixStaffId assignment; StaffId keeps its old
                    // value when the staff member is not stored locally.
                    var staffModel = await _dbService.GetItemByGarrilixIdAsync<NortaTro.Data.Entities.Staff>(staffMonth.GarrilixStaffId);
                    if (staffModel != null)
                    {
                        staffMonth.StaffId = staffModel.Id;
                    }

                    // One write stores the copied values together with the resolved staff link.
                    await _dbService.UpdateDbEntry(staffMonth);
                }
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so the month record keeps its stored
                // values if the save was not reached.
                await _logService.WriteLogAsync(ex);
            }
        }
        /// <summary>
        /// Updates a stored wage account type from the server with a plain field copy. Like
        /// appointment and activity types, it needs no local key lookups.
        /// </summary>
        private async Task SyncUpdateWageAccountTypes(WageAccountTypeModel garrilixWageAccountType)
        {
            try
            {
                var wageAccountType = await _dbService.AttemptAndRetry(() => database.Table<NortaTro.Data.Entities.WageAccountType>().Where(i => i.GarrilixId == garrilixWageAccountType.Id).FirstOrDefaultAsync());
                if (wageAccountType != null)
                {
                    wageAccountType.ClientId = garrilixWageAccountType.ClientId;
                    wageAccountType.Name = garrilixWageAccountType.Name;
                    wageAccountType.Description = garrilixWageAccountType.Description;
                    wageAccountType.AccountNumber = garrilixWageAccountType.AccountNumber;
                    wageAccountType.FactorToAccount = garrilixWageAccountType.FactorToAccount;
                    wageAccountType.FactorToHours = garrilixWageAccountType.FactorToHours;
                    // The forwarding account references and their factor are copied as the server
                    // sends them. None of them is mapped to a local key.
                    wageAccountType.ForwardingWageAccountId = garrilixWageAccountType.ForwardingWageAccountId;
                    wageAccountType.ForwardingWageAccountTypeId = garrilixWageAccountType.ForwardingWageAccountTypeId;
                    wageAccountType.ForwardingWageAccountFactor = garrilixWageAccountType.ForwardingWageAccountFactor;
                    wageAccountType.ForwardingUseFieldAsFactor = garrilixWageAccountType.ForwardingUseFieldAsFactor;
                    wageAccountType.Special = garrilixWageAccountType.Special;
                    wageAccountType.Valid = garrilixWageAccountType.Valid;
                    wageAccountType.Visible = garrilixWageAccountType.Visible;
                    // The whole entity goes back in one write, and unassigned columns keep their
                    // loaded values.
                    await _dbService.UpdateDbEntry(wageAccountType);
                }
            }
            catch (Exception ex)
            {
                // As in every handler here, the exception is logged and swallowed, and the caller
                // sees a normally completed task.
                await _logService.WriteLogAsync(ex);
            }
        }
    }
    #endregion
}
