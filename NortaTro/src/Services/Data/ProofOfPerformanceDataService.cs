/*
 * Keeps a device-local store of proof of performance headers, their positions and checklist
 * answers, and looks up checklists and checklist fields. Each query runs through
 * _dbService.AttemptAndRetry on the async table API. On any exception it logs and returns null, 0
 * or false instead of throwing. Each async header, position and checklist-answer write first needs
 * valid tracking settings, then stamps times and staff ids, writes the row and queues a
 * TransferStack entry keyed by the row's local Id. Header writes also record a staff location and
 * a recently used item, while the synchronous position insert skips the gate and the queue.
 */
using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Models;
using NortaTro.Services.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NortaTro.Services.Data
{
    /// <summary>
    /// Records carry both a local Id and a GarrilixId, and most lookups come in pairs for the two.
    /// Depending on the method, positions and checklist answers link to their header either by the
    /// header's local id or by its Garrilix id.
    /// </summary>
    public class ProofOfPerformanceDataService : BaseDataService
    {
        #region Variables

        /// <summary>
        /// These collaborators are used only by the write methods. The transfer stack gets a queue
        /// entry for each async write. Location tracking gates every async write and stores a staff
        /// location for header writes. Recently used items are refreshed after header writes.
        /// </summary>
        private TransferStackDataService _transferStackDataService { get; }
        private LocationTrackingService _locationTrackingService { get; }
        private RecentlyUsedItemsDataService _recentlyUsedItemsDataService { get; }

        #endregion


        #region Constructor

        /// <summary>
        /// The base class receives the log and database services, and the other three are stored as
        /// given with no null check. A null here shows up only when a write method first uses it,
        /// as an exception that is caught and logged.
        /// </summary>
        public ProofOfPerformanceDataService(LogService logService, IDbService dbService, TransferStackDataService transferStackDataService, 
            LocationTrackingService locationTrackingService, RecentlyUsedItemsDataService recentlyUsedItemsDataService) : base(logService, dbService)
        {
            _transferStackDataService = transferStackDataService;
            _locationTrackingService = locationTrackingService;
            _recentlyUsedItemsDataService = recentlyUsedItemsDataService;
        }

        #endregion


        #region GetMethods

        #region Header

        /// <summary>
        /// Returns every header that is both Valid and Visible, or null when the query throws, so
        /// an empty list means no matching rows rather than a failure. Unlike the other methods
        /// here, it logs through the synchronous WriteLog.
        /// </summary>
        public async Task<List<ProofOfPerformance>> GetAllProofsOfPerformance()
        {
            try
            {
                var result = await _dbService.AttemptAndRetry(() => database.Table<ProofOfPerformance>()
                    .Where(i => i.Valid && i.Visible).ToListAsync());
                return result;
            }
            catch (Exception ex)
            {
                _logService.WriteLog(ex, "Services/Data/ProofOfPerformanceDataService.cs", nameof(GetAllProofsOfPerformance));
            }
            return null;
        }

        /// <summary>
        /// Uses the same Valid and Visible filter, narrowed to headers whose GarrilixOrderId equals
        /// the argument. The order is therefore matched by its Garrilix id, not by the header's
        /// local OrderId.
        /// </summary>
        public async Task<List<ProofOfPerformance>> GetProofsOfPerformanceToOrderAsync(int garrilixOrderId)
        {
            try
            {
                var result = await _dbService.AttemptAndRetry(() => database.Table<ProofOfPerformance>()
                    .Where(i => i.Valid && i.Visible && i.GarrilixOrderId == garrilixOrderId).ToListAsync());
                return result;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, "Services/Data/ProofOfPerformanceDataService.cs", nameof(GetProofsOfPerformanceToOrderAsync));
            }
            return null;
        }

        /// <summary>
        /// Counts with the same filter as GetProofsOfPerformanceToOrderAsync, in the database
        /// rather than by loading rows. A thrown query also yields 0, so a caller cannot tell an
        /// error from an order with no headers.
        /// </summary>
        public async Task<int> CountProofsOfPerformanceToOrderAsync(int garrilixOrderId)
        {
            try
            {
                var result = await _dbService.AttemptAndRetry(() => database.Table<ProofOfPerformance>()
                    .Where(i => i.Valid && i.Visible && i.GarrilixOrderId == garrilixOrderId).CountAsync());
                return result;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, "Services/Data/ProofOfPerformanceDataService.cs", nameof(CountProofsOfPerformanceToOrderAsync));
            }
            return 0;
        }
        /// <summary>
        /// Looks up by local Id with no Valid or Visible filter, so hidden or invalid headers are
        /// returned too. A null result means either no row or a logged error.
        /// </summary>
        public async Task<ProofOfPerformance> GetProofOfPerformanceByIdAsync(int localId)
        {
            try
            {
                var result = await _dbService.AttemptAndRetry(() => database.Table<ProofOfPerformance>()
                    .Where(i => i.Id == localId).FirstOrDefaultAsync());
                return result;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, "Services/Data/ProofOfPerformanceDataService.cs", nameof(GetProofOfPerformanceByIdAsync));
            }
            return null;   
        }

        /// <summary>
        /// Keyed on GarrilixId, again with no Valid or Visible filter. If several headers share a
        /// GarrilixId, for example several stored with 0, only the first row found is returned.
        /// </summary>
        public async Task<ProofOfPerformance> GetProofOfPerformanceByGarrilixIdAsync(int garrilixId)
        {
            try
            {
                var result = await _dbService.AttemptAndRetry(() => database.Table<ProofOfPerformance>()
                    .Where(i => i.GarrilixId == garrilixId).FirstOrDefaultAsync());
                return result;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, "Services/Data/ProofOfPerformanceDataService.cs", nameof(GetProofOfPerformanceByGarrilixIdAsync));
            }
            return null;
        }

        #endregion

        #region Position

        /// <summary>
        /// Matches on the header's Garrilix Id, not its local Id. Line items whose header has not
        /// yet received a Garrilix Id are therefore not found here.
        /// </summary>
        public async Task<List<ProofOfPerformancePos>> GetProofOfPerformancePositions(int proofOfPerformanceGarrilixId)
        {
            try
            {
                // Only positions marked Valid are returned. Visible is not tested here, unlike in
                // the header queries.
                var result = await _dbService.AttemptAndRetry(() => database.Table<ProofOfPerformancePos>()
                    .Where(i => i.GarrilixHeaderId == proofOfPerformanceGarrilixId && i.Valid).ToListAsync());
                return result;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, "Services/Data/ProofOfPerformanceDataService.cs", nameof(GetProofOfPerformancePositions));
            }
            return null;
        }

        /// <summary>
        /// Joins positions to the header by local HeaderId, so it also finds positions of headers
        /// that have no Garrilix id yet. The Valid filter runs in memory after all rows for the
        /// header have been loaded.
        /// </summary>
        public async Task<List<ProofOfPerformancePos>> GetProofOfPerformancePositionsByLocalIdAsync(int proofOfPerformanceLocalId, bool onlyValid = true)
        {
            try
            {
                var posList = new List<ProofOfPerformancePos>();
                posList = await _dbService.AttemptAndRetry(() => database.Table<ProofOfPerformancePos>()
                    .Where(i => i.HeaderId == proofOfPerformanceLocalId).ToListAsync());
                // With onlyValid false, invalid positions are returned as well. For example, a
                // header with three positions, one of them invalid, yields three rows instead of
                // two.
                if(onlyValid)
                    posList = posList.Where(i => i.Valid).ToList();
                return posList;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, "Services/Data/ProofOfPerformanceDataService.cs", nameof(GetProofOfPerformancePositionsByLocalIdAsync));
            }
            return null;
        }

        /// <summary>
        /// Matches a position by its own GarrilixId with no Valid filter, and returns the first
        /// match if several share the id.
        /// </summary>
        public async Task<ProofOfPerformancePos> GetProofOfPerformancePositionByGarrilixIdAsync(int posGarrilixId)
        {
            try
            {
                var result = await _dbService.AttemptAndRetry(() => database.Table<ProofOfPerformancePos>()
                    .Where(i => i.GarrilixId == posGarrilixId).FirstOrDefaultAsync());
                return result;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, "Services/Data/ProofOfPerformanceDataService.cs", nameof(GetProofOfPerformancePositionByGarrilixIdAsync));
            }
            return null;
        }

        #endregion

        #endregion


        #region Insert&Update Methods

        #region Header

        /// <summary>
        /// Builds a header entity from the model and stores it as a new row. It returns the new
        /// local Id, or 0 when tracking settings are invalid, a matching row already exists or any
        /// step throws.
        /// </summary>
        public async Task<int> InsertProofOfPerformanceAsync(ProofOfPerformanceModel model)
        {
            try
            {
                // When this check fails, nothing is written, queued or tracked, and 0 is returned.
                if (await _locationTrackingService.TrackingSettingsAreValid())
                {
                    // Treats the model as a duplicate when its positive GarrilixId or its positive
                    // Id is already stored. An Id or GarrilixId of 0 never counts as a match, so a
                    // new model with both set to 0 always passes.
                    if (await _dbService.AttemptAndRetry(() => database.Table<ProofOfPerformance>()
                        .Where(i => (i.GarrilixId == model.GarrilixId && model.GarrilixId > 0) || (i.Id == model.Id && model.Id > 0)).FirstOrDefaultAsync()) != null)
                        return 0;

                    // PrepareProofOfPerformance copies the model's creator ids, which the next
                    // lines overwrite with the current staff id. The copied Created and ModTime
                    // values are kept as given.
                    var pop = PrepareProofOfPerformance(model);
                    pop.CreatedLocal = System.DateTime.Now;
                    pop.CreateGarrilixUserId = _garrilixStaffId;
                    pop.CreateUserId = _garrilixStaffId;
                    // The TransferStack entry below reads pop.Id after this call, so it carries
                    // whatever Id the entity holds once the row is written. The same value is
                    // returned to the caller.
                    await _dbService.InsertDbEntry(pop);

                    // ObjectNumber is the local OrderId as text, so OrderId 42 gives "42". The
                    // queue entry takes App.garrilixStaffId, which is a different source from the
                    // _garrilixStaffId stamped on the row.
                    var transferItem = new TransferStack
                    {
                        Type = TransferStackType.InsertProofOfPerformance,
                        InDate = DateTime.Now,
                        ObjectId = pop.Id,
                        ObjectNumber = pop.OrderId.ToString(),
                        GarrilixStaffId = App.garrilixStaffId,
                        ClientId = pop.ClientId
                    };
                    await _transferStackDataService.InsertTransferStackItemAsync(transferItem);

                    // The location and recently used entries are written after the row and the
                    // queue entry. If either throws, those already exist, yet the method logs and
                    // returns 0. This call passes 0 where the update passes 1.
                    await _locationTrackingService.InsertStaffLocationAsync(pop.CreateUserId, pop.CreateGarrilixUserId, StaffLocationType.ProofOfPerformance, 0, pop.Id);
                    await _recentlyUsedItemsDataService.UpdateRecentlyUsedItems(RecentlyUsedItemType.ProofOfPerformance, pop.Id);

                    return pop.Id;
                }
                else return 0;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, "Services/Data/ProofOfPerformanceDataService.cs", nameof(InsertProofOfPerformanceAsync));
            }
            return 0;
        }

        /// <summary>
        /// Saves the given header entity as it stands, stamping only the local modification time
        /// and ModUserId, then queues an update entry and records location and recent use. It
        /// returns false when tracking settings are invalid or a step throws, and any step already
        /// completed stays in effect.
        /// </summary>
        public async Task<bool> UpdateProofOfPerformanceAsync(ProofOfPerformance pop)
        {
            try
            {
                if (await _locationTrackingService.TrackingSettingsAreValid())
                {
                    // Only ModUserId is stamped here. ModGarrilixUserId keeps whatever value the
                    // entity already carries.
                    pop.ModTimeLocal = System.DateTime.Now;
                    pop.ModUserId = _garrilixStaffId;
                    await _dbService.UpdateDbEntry(pop);

                    var transferItem = new TransferStack
                    {
                        Type = TransferStackType.UpdateProofOfPerformance,
                        InDate = DateTime.Now,
                        ObjectId = pop.Id,
                        ObjectNumber = pop.OrderId.ToString(),
                        GarrilixStaffId = App.garrilixStaffId,
                        ClientId = pop.ClientId
                    };
                    await _transferStackDataService.InsertTransferStackItemAsync(transferItem);

                    // The staff location uses the header's creator ids rather than the current
                    // modifier, and passes 1 where the insert passes 0.
                    await _locationTrackingService.InsertStaffLocationAsync(pop.CreateUserId, pop.CreateGarrilixUserId, StaffLocationType.ProofOfPerformance, 1, pop.Id);
                    await _recentlyUsedItemsDataService.UpdateRecentlyUsedItems(RecentlyUsedItemType.ProofOfPerformance, pop.Id);
                    return true;
                }
                else return false;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, "Services/Data/ProofOfPerformanceDataService.cs", nameof(UpdateProofOfPerformanceAsync));
            }
            return false;
        }

        /// <summary>
        /// Maps each listed model field one to one onto a new entity. Fields not listed, such as
        /// CreatedLocal, keep the entity's defaults until the caller sets them. A field added to
        /// the model is stored only once it is also added here.
        /// </summary>
        private static ProofOfPerformance PrepareProofOfPerformance(ProofOfPerformanceModel model)
        {
            return new ProofOfPerformance
            {
                Id = model.Id,
                GarrilixId = model.GarrilixId,
                ClientId = model.ClientId,
                ForeignId = model.ForeignId,
                DocumentNumber = model.DocumentNumber,
                DebitorId = model.DebitorId,
                OrderId = model.OrderId,
                GarrilixOrderId = model.GarrilixOrderId,

                Name1 = model.Name1,
                Name2 = model.Name2,
                Name3 = model.Name3,
                Street = model.Street,
                Location = model.Location,
                ZipCode = model.ZipCode,
                CountryId = model.CountryId,
                AddressInfo = model.AddressInfo,

                Subject = model.Subject,
                HeaderText = model.HeaderText,
                FooterText = model.FooterText,
                Date = model.Date,
                State = model.State,

                DepartmentId = model.DepartmentId,
                CostCenterId = model.CostCenterId,

                AddressDeliveryId = model.AddressDeliveryId,
                AddressDeliveryName1 = model.AddressDeliveryName1,
                AddressDeliveryName2 = model.AddressDeliveryName2,
                AddressDeliveryName3 = model.AddressDeliveryName3,
                AddressDeliveryStreet = model.AddressDeliveryStreet,
                AddressDeliveryLocation = model.AddressDeliveryLocation,
                AddressDeliveryZipCode = model.AddressDeliveryZipCode,
                AddressDeliveryCountryId = model.AddressDeliveryCountryId,
                AddressDeliveryAddressInfo = model.AddressDeliveryAddressInfo,

                Visible = model.Visible,
                Valid = model.Valid,
                Deleted = model.Deleted,
                CreateUserId = model.CreateUserId,
                CreateGarrilixUserId = model.CreateGarrilixUserId,
                ModUserId = model.ModUserId,
                Created = model.Created,
                ModTime = model.ModTime,
                ModGarrilixUserId = model.ModGarrilixUserId
            };
        }

        #endregion

        #region Position

        /// <summary>
        /// Stores the caller's position entity itself, so the object is stamped in place and its Id
        /// after the write is returned. It returns 0 when tracking settings are invalid, a
        /// duplicate exists or a step throws. Unlike the header insert, no staff location or
        /// recently used entry is written.
        /// </summary>
        public async Task<int> InsertProofOfPerformancePosAsync(ProofOfPerformancePos popPos)
        {
            try
            {
                if (await _locationTrackingService.TrackingSettingsAreValid())
                {
                    // The duplicate check uses the incoming item's positive GarrilixId or Id, the
                    // same rule the header insert uses.
                    if (await _dbService.AttemptAndRetry(() => database.Table<ProofOfPerformancePos>()
                        .Where(i => (i.GarrilixId == popPos.GarrilixId && popPos.GarrilixId > 0) || (i.Id == popPos.Id && popPos.Id > 0)).FirstOrDefaultAsync()) != null)
                        return 0;

                    // The creator fields are overwritten with the current staff id, whatever the
                    // caller set.
                    popPos.CreatedLocal = System.DateTime.Now;
                    popPos.CreateGarrilixUserId = _garrilixStaffId;
                    popPos.CreateUserId = _garrilixStaffId;
                    await _dbService.InsertDbEntry(popPos);

                    var transferItem = new TransferStack
                    {
                        Type = TransferStackType.InsertProofOfPerformancePosition,
                        InDate = DateTime.Now,
                        ObjectId = popPos.Id,
                        ObjectNumber = popPos.OrderId.ToString(),
                        GarrilixStaffId = App.garrilixStaffId,
                        ClientId = popPos.ClientId
                    };
                    // The queue entry is written after the row, so if it throws, the row stays and
                    // the method returns 0.
                    await _transferStackDataService.InsertTransferStackItemAsync(transferItem);
                    return popPos.Id;
                }
                else return 0;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, "Services/Data/ProofOfPerformanceDataService.cs", nameof(InsertProofOfPerformancePosAsync));
            }
            return 0;
        }

        /// <summary>
        /// This synchronous variant has no tracking-settings gate, no CreatedLocal stamp and no
        /// TransferStack entry, so it stores the row locally and queues nothing. On a match it
        /// returns the existing row's Id instead of 0. For example, an incoming position with
        /// GarrilixId 57 and a stored row with GarrilixId 57 and Id 12 yields 12, and nothing is
        /// inserted. It returns 0 only when an exception is logged.
        /// </summary>
        public int InsertProofOfPerformancePos(ProofOfPerformancePos popPos)
        {
            try
            {
                // Here the > 0 test applies to the stored row's ids. Rows with a GarrilixId or Id
                // of 0 never match.
                var pos = db.Table<ProofOfPerformancePos>().Where(i => (i.GarrilixId == popPos.GarrilixId && i.GarrilixId > 0) || (i.Id == popPos.Id && i.Id > 0)).FirstOrDefault();
                if (pos != null)
                {
                    return pos.Id;
                }
                // Only the creator ids are stamped, and CreatedLocal keeps whatever the caller
                // set.
                popPos.CreateGarrilixUserId = _garrilixStaffId;
                popPos.CreateUserId = _garrilixStaffId;
                db.Insert(popPos);

                // Returns popPos.Id as it stands after db.Insert. A new position with Id 0 and
                // GarrilixId 0 can never match a stored row, so it always reaches the insert.
                return popPos.Id;
            }
            catch (Exception ex)
            {
                _logService.WriteLog(ex, "Services/Data/ProofOfPerformanceDataService.cs", nameof(InsertProofOfPerformancePos));
            }
            return 0;
        }

        /// <summary>
        /// Stamps both ModUserId and ModGarrilixUserId, unlike the header update, which stamps only
        /// ModUserId.
        /// </summary>
        public async Task<bool> UpdateProofOfPerformancePosAsync(ProofOfPerformancePos proofOfPerformancePos)
        {
            try
            {
                if (await _locationTrackingService.TrackingSettingsAreValid())
                {
                    proofOfPerformancePos.ModTimeLocal = DateTime.Now;
                    proofOfPerformancePos.ModUserId = _garrilixStaffId;
                    proofOfPerformancePos.ModGarrilixUserId = _garrilixStaffId;
                    await _dbService.UpdateDbEntry(proofOfPerformancePos);

                    // As with headers, the position's local OrderId goes into ObjectNumber as
                    // text, and the staff id comes from App.garrilixStaffId rather than the
                    // stamped value.
                    var transferItem = new TransferStack
                    {
                        Type = TransferStackType.UpdateProofOfPerformancePosition,
                        InDate = DateTime.Now,
                        ObjectId = proofOfPerformancePos.Id,
                        ObjectNumber = proofOfPerformancePos.OrderId.ToString(),
                        GarrilixStaffId = App.garrilixStaffId,
                        ClientId = proofOfPerformancePos.ClientId
                    };
                    await _transferStackDataService.InsertTransferStackItemAsync(transferItem);
                    return true;
                }
                else return false;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, "Services/Data/ProofOfPerformanceDataService.cs", nameof(UpdateProofOfPerformancePosAsync));
            }
            return false;
        }

        #endregion

        #endregion


        #region Checklist

        /// <summary>
        /// Finds the answer for one field of one checklist on a header identified by its local Id.
        /// If several rows share the three ids, only the first is returned, and null means either
        /// no row or a logged error.
        /// </summary>
        public async Task<ProofOfPerformanceChecklistAssign> GetPoPChecklistAssignByIds(int localHeaderId, int checklistId, int fieldId)
        {
            try
            {
                var result = await _dbService.AttemptAndRetry(() => database.Table<ProofOfPerformanceChecklistAssign>().Where
                    (i => i.LocalHeaderId == localHeaderId && i.ChecklistId == checklistId && i.FieldId == fieldId).FirstOrDefaultAsync());
                return result;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, "Services/Data/ProofOfPerformanceDataService.cs", nameof(GetPoPChecklistAssignByIds));
            }
            return null;
        }


        /// <summary>
        /// Returns a single record: the first answer whose own GarrilixId matches, or null on no
        /// match or error.
        /// </summary>
        public async Task<ProofOfPerformanceChecklistAssign> GetPoPChecklistAssignsByGarrilixId(int garrilixId)
        {
            try
            {
                var result = await _dbService.AttemptAndRetry(() => database.Table<ProofOfPerformanceChecklistAssign>().Where
                    (i => i.GarrilixId == garrilixId).FirstOrDefaultAsync());
                return result;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, "Services/Data/ProofOfPerformanceDataService.cs", nameof(GetPoPChecklistAssignsByGarrilixId));
            }
            return null;
        }

        /// <summary>
        /// Matches on HeaderId, which holds the header's Garrilix Id. Answers of headers that have
        /// not been uploaded yet are not found here.
        /// </summary>
        public async Task<List<ProofOfPerformanceChecklistAssign>> GetPoPChecklistAssignsByHeaderGarrilixId(int headerId)
        {
            try
            {
                var result = await _dbService.AttemptAndRetry(() => database.Table<ProofOfPerformanceChecklistAssign>().Where
                    (i => i.HeaderId == headerId).ToListAsync());
                return result;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, "Services/Data/ProofOfPerformanceDataService.cs", nameof(GetPoPChecklistAssignsByHeaderGarrilixId));
            }
            return null;
        }

        /// <summary>
        /// Counterpart of the lookup by the header's Garrilix id, matching LocalHeaderId instead,
        /// so answers of headers without a Garrilix id are found here. Every matching row is
        /// returned, with no Valid filter.
        /// </summary>
        public async Task<List<ProofOfPerformanceChecklistAssign>> GetPoPChecklistAssignsByHeaderLocalId(int headerId)
        {
            try
            {
                var result = await _dbService.AttemptAndRetry(() => database.Table<ProofOfPerformanceChecklistAssign>().Where
                    (i => i.LocalHeaderId == headerId).ToListAsync());
                return result;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, "Services/Data/ProofOfPerformanceDataService.cs", nameof(GetPoPChecklistAssignsByHeaderLocalId));
            }
            return null;
        }

        /// <summary>
        /// Matches the answer's own local Id and returns the first row, or null on no match or
        /// error.
        /// </summary>
        public async Task<ProofOfPerformanceChecklistAssign> GetPoPChecklistAssignsByLocalId(int localId)
        {
            try
            {
                var result = await _dbService.AttemptAndRetry(() => database.Table<ProofOfPerformanceChecklistAssign>().Where
                    (i => i.Id == localId).FirstOrDefaultAsync());
                return result;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, "Services/Data/ProofOfPerformanceDataService.cs", nameof(GetPoPChecklistAssignsByLocalId));
            }
            return null;
        }

        /// <summary>
        /// Stamps ModTimeLocal and ModUserId only, writes the entity as given and queues an update.
        /// It returns false when tracking settings are invalid or a step throws. No staff location
        /// or recently used item is recorded for checklist answers.
        /// </summary>
        public async Task<bool> UpdateProofOfPerformanceChecklistAssignAsync(ProofOfPerformanceChecklistAssign popChecklistAssign)
        {
            try
            {
                if (await _locationTrackingService.TrackingSettingsAreValid())
                {
                    popChecklistAssign.ModTimeLocal = DateTime.Now;
                    popChecklistAssign.ModUserId = _garrilixStaffId;
                    await _dbService.UpdateDbEntry(popChecklistAssign);

                    // This entry sets no ObjectNumber, unlike the header and position entries, so
                    // that property keeps its TransferStack default.
                    var transferItem = new TransferStack
                    {
                        Type = TransferStackType.UpdateProofOfPerformanceChecklistAssign,
                        InDate = DateTime.Now,
                        ObjectId = popChecklistAssign.Id,
                        GarrilixStaffId = App.garrilixStaffId,
                        ClientId = popChecklistAssign.ClientId
                    };
                    await _transferStackDataService.InsertTransferStackItemAsync(transferItem);
                    return true;
                }
                else return false;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, "Services/Data/ProofOfPerformanceDataService.cs", nameof(UpdateProofOfPerformanceChecklistAssignAsync));
            }
            return false;
        }

        /// <summary>
        /// Returns the new local Id, or 0 when tracking settings are invalid, the record is a
        /// duplicate or an error occurs. Only CreateUserId is stamped, not CreateGarrilixUserId.
        /// </summary>
        public async Task<int> InsertProofOfPerformanceChecklistAssignAsync(ProofOfPerformanceChecklistAssign popChecklistAssign)
        {
            try
            {
                // As with the other async writes, a false result here leaves the database and
                // queue untouched, and the method returns 0.
                if (await _locationTrackingService.TrackingSettingsAreValid())
                {
                    // Treats the record as a duplicate when a stored row with a positive
                    // GarrilixId or Id matches it.
                    if (await _dbService.AttemptAndRetry(() => database.Table<ProofOfPerformanceChecklistAssign>()
                        .Where(i => (i.GarrilixId == popChecklistAssign.GarrilixId && i.GarrilixId > 0) || (i.Id == popChecklistAssign.Id && i.Id > 0)).FirstOrDefaultAsync()) != null)
                        return 0;

                    // CreatedLocal and CreateUserId are overwritten on the caller's object before
                    // the write, and CreateGarrilixUserId keeps whatever the caller set.
                    popChecklistAssign.CreatedLocal = DateTime.Now;
                    popChecklistAssign.CreateUserId = _garrilixStaffId;
                    await _dbService.InsertDbEntry(popChecklistAssign);

                    // Built after the row is written, so ObjectId is read from the entity's Id
                    // once InsertDbEntry returns. That same Id is the method's result.
                    var transferItem = new TransferStack
                    {
                        Type = TransferStackType.InsertProofOfPerformanceChecklistAssign,
                        InDate = DateTime.Now,
                        ObjectId = popChecklistAssign.Id,
                        GarrilixStaffId = App.garrilixStaffId,
                        ClientId = popChecklistAssign.ClientId
                    };
                    await _transferStackDataService.InsertTransferStackItemAsync(transferItem);
                    return popChecklistAssign.Id;
                }
                else return 0;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, "Services/Data/ProofOfPerformanceDataService.cs", nameof(InsertProofOfPerformanceChecklistAssignAsync));
            }
            return 0;
        }

        /// <summary>
        /// Matches each field's ChecklistId against the given value, so a checklist's fields are
        /// looked up by its Garrilix id rather than a local one. An empty list means none were
        /// found, and null means a logged error.
        /// </summary>
        public async Task<List<ChecklistField>> GetChecklistFieldsByListGarrilixId(int checklistGarrilixId)
        {
            try
            {
                var result = await _dbService.AttemptAndRetry(() => database.Table<ChecklistField>().Where
                    (i => i.ChecklistId == checklistGarrilixId).ToListAsync());
                return result;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, "Services/Data/ProofOfPerformanceDataService.cs", nameof(GetChecklistFieldsByListGarrilixId));
            }
            return null;
        }

        /// <summary>
        /// Returns the first checklist whose GarrilixId matches, or null on no match or error.
        /// </summary>
        public async Task<Checklist> GetChecklistByGarrilixIdAsync(int garrilixId)
        {
            try
            {
                var result = await _dbService.AttemptAndRetry(() => database.Table<Checklist>().Where
                    (i => i.GarrilixId == garrilixId).FirstOrDefaultAsync());
                return result;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, "Services/Data/ProofOfPerformanceDataService.cs", nameof(GetChecklistByGarrilixIdAsync));
            }
            return null;
        }

        /// <summary>
        /// Looks up a single field by its own GarrilixId and returns the first match, or null on no
        /// match or error.
        /// </summary>
        public async Task<ChecklistField> GetChecklistFieldByGarrilixIdAsync(int checklistFieldGarrilixId)
        {
            try
            {
                var result = await _dbService.AttemptAndRetry(() => database.Table<ChecklistField>().Where
                    (i => i.GarrilixId == checklistFieldGarrilixId).FirstOrDefaultAsync());
                return result;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, "Services/Data/ProofOfPerformanceDataService.cs", nameof(GetChecklistFieldByGarrilixIdAsync));
            }
            return null;
        }

        #endregion
    }
}
