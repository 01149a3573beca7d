/*
 * Reads and writes delivery notes and their positions in the local database, and queues confirmed
 * writes as TransferStack entries. Most reads go through _dbService.AttemptAndRetry with a retry
 * argument of 10. Every method catches exceptions, logs them and returns null, 0 or false instead
 * of throwing. The async insert and update paths first check TrackingSettingsAreValid and write
 * nothing when it fails. After writing a note they also queue a transfer entry, refresh the
 * recently used items and record a staff location. The synchronous variants use db directly, with
 * no retry, no settings check and no transfer entry.
 */
using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Models;
using NortaTro.Services.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NortaTro.Services.Data
{
	public class DeliveryNoteDataService : BaseDataService
	{
		#region Services

		/// <summary>
		/// These collaborators are get-only properties, so only the constructor assigns them.
		/// Together they let the note writes also touch tracking, recently-used and transfer data.
		/// </summary>
		private LocationTrackingService _locationTrackingService { get; }
		private RecentlyUsedItemsDataService _recentlyUsedItemsDataService { get; }
		private TransferStackDataService _transferStackDataService { get; }

		#endregion

		public DeliveryNoteDataService(LogService logService, 
			NortaTro.Services.Database.IDbService dbService, 
			LocationTrackingService locationTrackingService, 
			RecentlyUsedItemsDataService recentlyUsedItemsDataService,  
			TransferStackDataService transferStackDataService) : base(logService, dbService)
		{
			_locationTrackingService = locationTrackingService;
			_recentlyUsedItemsDataService = recentlyUsedItemsDataService;
			_transferStackDataService = transferStackDataService;
		}

		/// <summary>
		/// Only notes that are both Valid and Visible are returned. Deleted is not filtered here. A
		/// null result means the query failed, which callers must tell apart from an empty list.
		/// </summary>
		public async Task<List<DeliveryNote>> GetAllDeliveryNotes()
		{
			try
			{
				return await _dbService.AttemptAndRetry(() =>
					database.Table<DeliveryNote>().Where(i => i.Valid && i.Visible).ToListAsync(), 10);
			}
			catch (Exception exc)
			{
				await _logService.WriteLogAsync(exc);
				return null;
			}
		}

		/// <summary>
		/// Uses the same filter as GetDeliveryNotesToOrderAsync, but runs synchronously on db
		/// without the retry wrapper. Errors are logged synchronously.
		/// </summary>
		public List<DeliveryNote> GetDeliveryNotesToOrder(int garrilixOrderId)
		{
			try
			{
				return db.Table<DeliveryNote>().Where(i => i.Valid && i.Visible && i.GarrilixOrderId == garrilixOrderId).ToList();
			}
			catch (Exception exc)
			{
				_logService.WriteLog(exc);
				return null;
			}
		}

		public async Task<List<DeliveryNote>> GetDeliveryNotesToOrderAsync(int garrilixOrderId)
		{
			try
			{
				return await _dbService.AttemptAndRetry(() =>
					database.Table<DeliveryNote>().Where(i => i.Valid && i.Visible && i.GarrilixOrderId == garrilixOrderId).ToListAsync(), 10);
			}
			catch (Exception exc)
			{
				await _logService.WriteLogAsync(exc);
				return null;
			}
		}

		/// <summary>
		/// A failure also yields 0, so callers cannot tell an error from an order with no visible,
		/// valid notes.
		/// </summary>
		public async Task<int> CountDeliveryNotesToOrderAsync(int garrilixOrderId)
		{
			try
			{
				return await _dbService.AttemptAndRetry(() =>
					database.Table<DeliveryNote>().Where(i => i.Valid && i.Visible && i.GarrilixOrderId == garrilixOrderId).CountAsync(), 10);
			}
			catch (Exception exc)
			{
				await _logService.WriteLogAsync(exc);
				return 0;
			}
		}

		/// <summary>
		/// Looks up by local Id without checking Valid, Visible or Deleted. The result is null both
		/// when nothing matches and on error.
		/// </summary>
		public async Task<DeliveryNote> GetDeliveryNoteById(int localId)
		{
			try
			{
				return await _dbService.AttemptAndRetry(() =>
					database.Table<DeliveryNote>().Where(i => i.Id == localId).FirstOrDefaultAsync(), 10);
			}
			catch (Exception exc)
			{
				await _logService.WriteLogAsync(exc);
				return null;
			}
		}

		/// <summary>
		/// Unlike the duplicate check in InsertDeliveryNoteAsync, this has no positive-id guard. An
		/// argument of 0 returns the first note stored with GarrilixId 0.
		/// </summary>
		public async Task<DeliveryNote> GetDeliveryNoteByGarrilixId(int garrilixId)
		{
			try
			{
				return await _dbService.AttemptAndRetry(() =>
					database.Table<DeliveryNote>().Where(i => i.GarrilixId == garrilixId).FirstOrDefaultAsync(), 10);
			}
			catch (Exception exc)
			{
				await _logService.WriteLogAsync(exc);
				return null;
			}
		}

		public async Task<List<DeliveryNote>> GetDeliveryNotesToOrderByDateAsync(int garrilixOrderId, DateTime dateFrom, DateTime? dateTo = null)
		{
			try
			{
				// A missing end date makes the range a single day that starts at dateFrom.
				if (dateTo == null)
					dateTo = dateFrom;

				// An end equal to the start is widened to one second before the same time next
				// day. For example, a start at 00:00 gives an end of 23:59:59 that day, while a
				// start at 14:00 reaches 13:59:59 the next day. A distinct explicit dateTo is used
				// as given.
				if (dateTo == dateFrom)
				{
					var toDay = dateFrom.AddDays(1);
					dateTo = toDay.AddSeconds(-1);
				}

				// This query additionally excludes Deleted notes. The lambda reads dateTo after it
				// has been widened above.
				return await _dbService.AttemptAndRetry(() =>
					database.Table<DeliveryNote>().Where(i => i.GarrilixOrderId == garrilixOrderId && i.Date >= dateFrom && i.Date <= dateTo && i.Visible && i.Valid && !i.Deleted).ToListAsync(), 10);
			}
			catch (Exception exc)
			{
				await _logService.WriteLogAsync(exc);
				return null;
			}
		}

		/// <summary>
		/// Returns the new local Id. It returns 0 when tracking settings are invalid, when the note
		/// already exists, or on any exception.
		/// </summary>
		public async Task<int> InsertDeliveryNoteAsync(DeliveryNoteModel model)
		{
			try
			{
				if (await _locationTrackingService.TrackingSettingsAreValid())
				{
					// Duplicate check: a match on a positive GarrilixId or a positive local Id
					// means the note already exists, so nothing is inserted and 0 is returned. Ids
					// of zero or below never match, so new unsynced notes always pass.
					var deliverynote = await _dbService.AttemptAndRetry(() =>
						database.Table<DeliveryNote>().Where(i => (i.GarrilixId == model.GarrilixId && i.GarrilixId > 0) || (i.Id == model.Id && i.Id > 0)).FirstOrDefaultAsync(), 10);
					if(deliverynote != null)
						return 0;
					// The copied CreateUserId from the model is overwritten below with the current
					// staff id. CreatedLocal is set here because PrepareDeliveryNote does not map
					// it.
					var delNote = PrepareDeliveryNote(model);
					delNote.CreatedLocal = DateTime.Now;
					delNote.CreateUserId = _garrilixStaffId;
					delNote.CreateGarrilixUserId = _garrilixStaffId;
					
					// The later steps and the return value all read delNote.Id after this call, so
					// they must stay after the insert.
					await _dbService.InsertDbEntry(delNote);

					await _recentlyUsedItemsDataService.UpdateRecentlyUsedItems(RecentlyUsedItemType.DeliveryNote, delNote.Id);
					// The transfer entry uses the order id as text for ObjectNumber. It takes the
					// staff id from App.garrilixStaffId rather than _garrilixStaffId.
					var transIn = new TransferStack
					{
						Type = TransferStackType.InsertDeliveryNote,
						InDate = DateTime.Now,
						ObjectId = delNote.Id,
						ObjectNumber = delNote.OrderId.ToString(),
						GarrilixStaffId = App.garrilixStaffId,
						ClientId = delNote.ClientId,
					};
					await _transferStackDataService.InsertTransferStackItemAsync(transIn);

					// Records a staff location of type DeliveryNote tied to the new note's Id and
					// its creating user ids.
					await _locationTrackingService.InsertStaffLocationAsync(delNote.CreateUserId, delNote.CreateGarrilixUserId, StaffLocationType.DeliveryNote, 0, delNote.Id);

					return delNote.Id;
				}
				else
					return 0;
			}
			catch (Exception exc)
			{
				// An exception in any step after the insert also returns 0, even though the row
				// may already be stored.
				await _logService.WriteLogAsync(exc);
				return 0;
			}
		}

		/// <summary>
		/// Returns true only after the update, the transfer entry, the location and the
		/// recently-used refresh have all completed. It returns false when settings are invalid or
		/// on error.
		/// </summary>
		public async Task<bool> UpdateDeliveryNoteAsync(DeliveryNote deliveryNote)
		{
			try
			{
				if (await _locationTrackingService.TrackingSettingsAreValid())
				{
					// Only ModTimeLocal and ModUserId are stamped here. The other fields are
					// written exactly as the caller left them.
					deliveryNote.ModTimeLocal = DateTime.Now;
					deliveryNote.ModUserId = _garrilixStaffId;
					await _dbService.UpdateDbEntry(deliveryNote);
					var transUp = new TransferStack
					{
						Type = TransferStackType.UpdateDeliveryNote,
						InDate = DateTime.Now,
						ObjectId = deliveryNote.Id,
						ObjectNumber = deliveryNote.OrderId.ToString(),
						GarrilixStaffId = App.garrilixStaffId,
						ClientId = deliveryNote.ClientId,
					};
					await _transferStackDataService.InsertTransferStackItemAsync(transUp);

					// The location entry uses the note's creating user ids, not the user making
					// this change.
					await _locationTrackingService.InsertStaffLocationAsync(deliveryNote.CreateUserId, deliveryNote.CreateGarrilixUserId, StaffLocationType.DeliveryNote, 0, deliveryNote.Id);

					await _recentlyUsedItemsDataService.UpdateRecentlyUsedItems(RecentlyUsedItemType.DeliveryNote, deliveryNote.Id);

					return true;
				}
				else
					return false;
			}
			catch (Exception exc)
			{
				await _logService.WriteLogAsync(exc);
				return false;
			}
		}

		/// <summary>
		/// A pure field-by-field copy with no database access. CreatedLocal, ModTimeLocal and
		/// CreateGarrilixUserId are not mapped and keep their defaults until a caller sets them.
		/// </summary>
		public static DeliveryNote PrepareDeliveryNote(DeliveryNoteModel model)
		{
			var deliveryNote = new DeliveryNote()
			{
				Id = model.Id,
				GarrilixId = model.GarrilixId,
				ClientId = model.ClientId,
				DocumentNumber = model.DocumentNumber,
				ForeignId = model.ForeignId,
				DebitorId = model.DebitorId,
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
				InfoConstruction = model.InfoConstruction,
				Info = model.Info,
				Date = model.Date,
				State = model.State,
				OrderId = model.OrderId,

				DepartmentId = model.DepartmentId,
				CostCenterId = model.CostCenterId,
				DocumentHeaderGroup1Id = model.DocumentHeaderGroup1Id,
				DocumentHeaderGroup2Id = model.DocumentHeaderGroup2Id,
				DocumentHeaderGroup3Id = model.DocumentHeaderGroup3Id,
				DocumentHeaderGroup4Id = model.DocumentHeaderGroup4Id,
				ZoneId = model.ZoneId,
				AddressDeliveryId = model.AddressDeliveryId,
				AddressDeliveryName1 = model.AddressDeliveryName1,
				AddressDeliveryName2 = model.AddressDeliveryName2,
				AddressDeliveryName3 = model.AddressDeliveryName3,
				AddressDeliveryStreet = model.AddressDeliveryStreet,
				AddressDeliveryLocation = model.AddressDeliveryLocation,
				AddressDeliveryZipCode = model.AddressDeliveryZipCode,
				AddressDeliveryCountryId = model.AddressDeliveryCountryId,
				AddressDeliveryAddressInfo = model.AddressDeliveryAddressInfo,
				RepresentativeId = model.RepresentativeId,
				EquipmentId = model.EquipmentId,
				SubType = model.SubType,
				EquipmentEventId = model.EquipmentEventId,
				Visible = model.Visible,
				Valid = model.Valid,

				Deleted = model.Deleted,
				Created = model.Created,
				CreateUserId = model.CreateUserId,
				ModTime = model.ModTime,
				ModUserId = model.ModUserId,
				ModGarrilixUserId = model.ModGarrilixUserId,
				GarrilixOrderId = model.GarrilixOrderId,
				MailState = model.MailState,
				ActivityState = model.ActivityState,
			};

			return deliveryNote;
		}

		/// <summary>
		/// Filters positions by their note's local Id and Valid only. Visible and Deleted are not
		/// checked.
		/// </summary>
		public async Task<List<DeliveryNotePos>> GetDeliveryNotePositions(int deliveryNoteId)
		{
			try
			{
				return await _dbService.AttemptAndRetry(() =>
					database.Table<DeliveryNotePos>().Where(i => i.HeaderId == deliveryNoteId && i.Valid).ToListAsync(), 10);
			}
			catch (Exception exc)
			{
				await _logService.WriteLogAsync(exc);
				return null;
			}
		}

		public async Task<DeliveryNotePos> GetDeliveryNotePosByLocalId(int localId)
		{
			try
			{
				return await _dbService.AttemptAndRetry(() =>
					database.Table<DeliveryNotePos>().Where(i => i.Id == localId).FirstOrDefaultAsync(), 10);
			}
			catch (Exception exc)
			{
				await _logService.WriteLogAsync(exc);
				return null;
			}
		}

		public async Task<DeliveryNotePos> GetDeliveryNotePosByGarrilixIdAsync(int garrilixId)
		{
			try
			{
				return await _dbService.AttemptAndRetry(() =>
					database.Table<DeliveryNotePos>().Where(i => i.GarrilixId == garrilixId).FirstOrDefaultAsync(), 10);
			}
			catch (Exception exc)
			{
				await _logService.WriteLogAsync(exc);
				return null;
			}
		}

		/// <summary>
		/// Unlike the other position lists, this one applies no Valid filter, so invalid positions
		/// of the order are included.
		/// </summary>
		public async Task<List<DeliveryNotePos>> GetAllDeliveryNotePositions(int orderGarrilixId)
		{
			try
			{
				return await _dbService.AttemptAndRetry(() =>
					database.Table<DeliveryNotePos>().Where(i => i.GarrilixOrderId == orderGarrilixId).ToListAsync(), 10);
			}
			catch (Exception exc)
			{
				await _logService.WriteLogAsync(exc);
				return null;
			}
		}

		/// <summary>
		/// HeaderId 0 marks positions not yet attached to a note, the same case
		/// InsertDeliveryNotePosAsync stores without queuing a transfer.
		/// </summary>
		public async Task<List<DeliveryNotePos>> GetUnassignedDeliveryNotePositions()
		{
			try
			{
				return await _dbService.AttemptAndRetry(() =>
					database.Table<DeliveryNotePos>().Where(i => i.HeaderId == 0 && i.Valid).ToListAsync(), 10);
			}
			catch (Exception exc)
			{
				await _logService.WriteLogAsync(exc);
				return null;
			}
		}

		public async Task<int> InsertDeliveryNotePosAsync(DeliveryNotePos deliveryNotePos)
		{
			try
			{
				// Unattached positions skip the settings check and the duplicate check, and get no
				// transfer entry. They are stored locally only.
				if (deliveryNotePos.HeaderId == 0)
				{
					deliveryNotePos.CreatedLocal = DateTime.Now;
					deliveryNotePos.CreateGarrilixUserId = _garrilixStaffId;
					deliveryNotePos.CreateUserId = _garrilixStaffId;
					await _dbService.InsertDbEntry(deliveryNotePos);
					return deliveryNotePos.Id;
				}
				else if(await _locationTrackingService.TrackingSettingsAreValid())
				{
					// A positive incoming GarrilixId or Id that already exists in the table makes
					// the method return 0 without writing. Non-positive ids never match.
					var dbObject = await _dbService.AttemptAndRetry(() =>
							database.Table<DeliveryNotePos>().Where(i => (i.GarrilixId == deliveryNotePos.GarrilixId && deliveryNotePos.GarrilixId > 0)
								|| (i.Id == deliveryNotePos.Id && deliveryNotePos.Id > 0)).FirstOrDefaultAsync(), 10);
					if (dbObject != null)
						return 0;

					deliveryNotePos.CreatedLocal = DateTime.Now;
					deliveryNotePos.CreateGarrilixUserId = _garrilixStaffId;
					deliveryNotePos.CreateUserId = _garrilixStaffId;
					await _dbService.InsertDbEntry(deliveryNotePos);
					var transIn = new TransferStack
					{
						Type = TransferStackType.InsertDeliveryNotePosition,
						InDate = DateTime.Now,
						ObjectId = deliveryNotePos.Id,
						ObjectNumber = deliveryNotePos.OrderId.ToString(),
						GarrilixStaffId = App.garrilixStaffId,
						ClientId = deliveryNotePos.ClientId,
					};
					await _transferStackDataService.InsertTransferStackItemAsync(transIn);
					// Returns the Id read back from the object after InsertDbEntry, the same value
					// the transfer entry used.
					return deliveryNotePos.Id;
				}
				else
					return 0;
			}
			catch (Exception exc)
			{
				await _logService.WriteLogAsync(exc);
				return 0;
			}
		}

		/// <summary>
		/// Sets no CreatedLocal, performs no checks and queues no transfer entry. The Id is
		/// returned even when the insert threw, so it may be whatever the object held before.
		/// </summary>
		public int InsertDeliveryNotePos(DeliveryNotePos deliveryNotePos)
		{
			try
			{
				deliveryNotePos.CreateUserId = _garrilixStaffId;
				deliveryNotePos.CreateGarrilixUserId = _garrilixStaffId;
				db.Insert(deliveryNotePos);
			}
			catch (Exception exc)
			{
				_logService.WriteLog(exc);
			}
			return deliveryNotePos.Id;
		}

		/// <summary>
		/// Unlike UpdateDeliveryNoteAsync, this records no staff location and does not refresh
		/// recently used items.
		/// </summary>
		public async Task<bool> UpdateDeliveryNotePosAsync(DeliveryNotePos deliveryNotePos)
		{
			try
			{
				if (await _locationTrackingService.TrackingSettingsAreValid())
				{
					deliveryNotePos.ModTimeLocal = DateTime.Now;
					deliveryNotePos.ModUserId = _garrilixStaffId;
					await _dbService.UpdateDbEntry(deliveryNotePos);
					var transUp = new TransferStack
					{
						Type = TransferStackType.UpdateDeliveryNotePosition,
						InDate = DateTime.Now,
						ObjectId = deliveryNotePos.Id,
						ObjectNumber = deliveryNotePos.OrderId.ToString(),
						GarrilixStaffId = App.garrilixStaffId,
						ClientId = deliveryNotePos.ClientId,
					};
					await _transferStackDataService.InsertTransferStackItemAsync(transUp);

					return true;
				}
				else
					return false;
			}
			catch (Exception exc)
			{
				await _logService.WriteLogAsync(exc);
				return false;
			}
		}

		/// <summary>
		/// Writes the object as is, without stamping ModTimeLocal or ModUserId and without a
		/// transfer entry. The Id is returned whether or not the update succeeded.
		/// </summary>
		public int UpdateDeliveryNotePos(DeliveryNotePos deliveryNotePos)
		{
			try
			{
				db.Update(deliveryNotePos);
			}
			catch (Exception exc)
			{
				_logService.WriteLog(exc);
			}
			return deliveryNotePos.Id;
		}
	}
}
