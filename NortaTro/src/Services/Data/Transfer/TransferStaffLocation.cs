/*
 * Posts one queued staff location record to the server, stores the returned GarrilixId on the
 * local row, removes the queue entry and then deletes the local row itself. Transfer builds the
 * model while the entity's Id is temporarily 0, so the server receives Id 0. A reply only counts
 * when it reports success, has empty error text and carries a positive GarrilixId. The id update
 * runs before the queue entry and the row are deleted, and failures and exceptions are only
 * logged.
 */
namespace NortaTro.Services.Data.Transfer
{
using System;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models;

/// <summary>
/// Depends on BaseDataService for _dbService and _logService, and on injected HTTP and
/// transfer-stack services.
/// </summary>
public class TransferStaffLocation : BaseDataService
{
    public TransferStaffLocation(LogService logService, NortaTro.Services.Database.IDbService dbService, NortaTro.Services.HttpRequest.IHttpRequestService httpRequestService, TransferStackDataService transferStackDataService)
        : base(logService, dbService)
    {
        this._httpRequestService = httpRequestService;
        this._transferStackDataService = transferStackDataService;
    }

    private NortaTro.Services.HttpRequest.IHttpRequestService _httpRequestService { get; }
    private TransferStackDataService _transferStackDataService { get; }

    /// <summary>
    /// Returns a TransferResult whose Success is true only after the server accepted the record and
    /// all three local steps ran without throwing.
    /// </summary>
    public async Task<TransferResult> Transfer(TransferStackModel item)
    {
        var transferResult = new TransferResult();
        try
        {
            var staffLocationEntity = await this._dbService.GetItemByLocalIdAsync<StaffLocation>(item.ObjectId);
            if(staffLocationEntity != null)
            {
                int saveId = staffLocationEntity.Id;
                // Zeroing before the copy is what makes the posted model carry Id 0 instead of the
                // local id.
                staffLocationEntity.Id = 0;
                var staffLocation = this.PrepareStaffLocationModel(staffLocationEntity);
                // The row itself keeps its local id, so the update and the delete below find it.
                staffLocationEntity.Id = saveId;
                var xResult = await this._httpRequestService.PostData(staffLocation, "/api/StaffLocation");
                transferResult.ErrorString = xResult.ErrorString;
                // A successful reply without a positive id is treated as a failure, so the queue
                // entry and the local row both stay.
                if (xResult.Success && string.IsNullOrEmpty(xResult.ErrorString) && xResult.GarrilixId > 0)
                {
                    await this.SetStaffLocationGarrilixId(staffLocationEntity, xResult.GarrilixId);
                    await this._transferStackDataService.DeleteTransferStackItem(item);
                    // An exception in this delete or the one before leaves Success false, even
                    // though the server already accepted the record.
                    await this._dbService.DeleteDbEntry(staffLocationEntity);
                    transferResult.Success = true;
                    transferResult.GarrilixId = xResult.GarrilixId;
                }
                else
                {
                    // The local id is logged so the failed row can be identified.
                    await this._logService.WriteLogAsync(xResult.ErrorString, $"xResult.Success = {xResult.Success.ToString()}" + $"saveId: {saveId.ToString()}");
                }
            }
            else
            {
                await this._logService.WriteLogAsync("Übertragung nicht erfolgreich", $"Id {item.ObjectId.ToString()} not found");
            }
        }
        catch (Exception e)
        {
            await this._logService.WriteLogAsync(e);
        }

        return transferResult;
    }


    /// <summary>
    /// A plain copy. Id is whatever the entity holds at the time, which is 0 when called from
    /// Transfer.
    /// </summary>
    private StaffLocationModel PrepareStaffLocationModel(StaffLocation item)
    {
        var locationModel = new StaffLocationModel
        {
            ClientId = item.ClientId,
            CreateUserId = item.CreateUserId,
            DbGuid = item.DbGuid,
            DeviceName = item.DeviceName,
            DeviceType = item.DeviceType,
            EventDate = item.EventDate,
            Id = item.Id,
            Info = item.Info,
            GarrilixId = item.GarrilixId,
            GarrilixRecordId = item.GarrilixRecordId,
            GarrilixStaffId = item.GarrilixStaffId,
            Latitude = item.Latitude,
            LocalRecordId = item.LocalRecordId,
            Longitude = item.Longitude,
            StaffId = item.StaffId,
            Type = item.Type,
            TypeSub = item.TypeSub
        };

        return locationModel;
    }

    /// <summary>
    /// Public, so it can be called from outside Transfer. Errors are logged and swallowed, so
    /// Transfer goes on to delete the queue entry and the row even if this update failed.
    /// </summary>
    public async Task SetStaffLocationGarrilixId(StaffLocation staffLocation, int garrilixId)
    {
        try
        {
            staffLocation.GarrilixId = garrilixId;
            await _dbService.UpdateDbEntry(staffLocation);
        }
        catch (Exception e)
        {
            await _logService.WriteLogAsync(e);
        }
    }
}
}
