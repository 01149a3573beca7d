/*
 * Sends one queued staff local setting to the server and, when the post succeeds, removes the
 * queue entry and stores the returned GarrilixId on the local row. Transfer loads the row by the
 * queue item's ObjectId and copies it into a model with PrepareStaffLocalSettingModel. It posts
 * the model and checks the reply; on success it deletes the stack item first and then writes the
 * id through StaffLocalSettingSetGarrilixId. Failures and exceptions are only logged, never
 * rethrown, and the caller learns the outcome from the returned TransferResult.
 */
namespace NortaTro.Services.Data.Transfer
{
using System;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models;
using NortaTro.Services.Database;
using NortaTro.Services.HttpRequest;
using Xamarin.Essentials;

/// <summary>
/// Built with the HTTP and transfer-stack services; _dbService and _logService come from
/// BaseDataService through the base constructor.
/// </summary>
public class TransferStaffLocalSetting : BaseDataService
{
    public TransferStaffLocalSetting(LogService logService, IDbService dbService, IHttpRequestService httpRequestService, TransferStackDataService transferStackDataService)
    : base(logService, dbService)
    {
        this._httpRequestService = httpRequestService;
        this._transferStackDataService = transferStackDataService;
    }

    private IHttpRequestService _httpRequestService { get; }
    private TransferStackDataService _transferStackDataService { get; }

    /// <summary>
    /// Always returns a new TransferResult. Success is set only on the success path, and
    /// ErrorString is copied from the server reply whenever a post was made.
    /// </summary>
    public async Task<TransferResult> Transfer(TransferStackModel item)
    {
        var transferResult = new TransferResult();
        try
        {
            // A null result means the row no longer exists; that case is logged and the queue
            // entry is kept.
            var staffLocalSettingEntity = await this._dbService.GetItemByLocalIdAsync<StaffLocalSetting>(item.ObjectId);
            if (staffLocalSettingEntity != null)
            {
                // The local id is kept aside and the entity's Id zeroed, then the saved id is put
                // back on the outgoing model, and on the entity before it is written back below.
                int saveId = staffLocalSettingEntity.Id;
                staffLocalSettingEntity.Id = 0;
                var xResult = new TransferResult();
                var staffLocalSetting = this.PrepareStaffLocalSettingModel(staffLocalSettingEntity);
                if (staffLocalSetting != null)
                {
                    staffLocalSetting.Id = saveId;
                    xResult = await this._httpRequestService.PostData(staffLocalSetting, "/api/StaffLocalSettings");
                    transferResult.ErrorString = xResult.ErrorString;
                    // A reply that reports success but still carries error text counts as a
                    // failure. A GarrilixId of 0 is accepted here.
                    if (xResult.Success && string.IsNullOrEmpty(xResult.ErrorString))
                    {
                        await this._transferStackDataService.DeleteTransferStackItem(item);
                        staffLocalSettingEntity.Id = saveId;
                        await this.StaffLocalSettingSetGarrilixId(staffLocalSettingEntity, xResult.GarrilixId);
                        transferResult.Success = true;
                        transferResult.GarrilixId = xResult.GarrilixId;
                    }
                    else
                    {
                        // On failure the queue entry is left in place and the entity is not
                        // written back.
                        await this._logService.WriteLogAsync(xResult.ErrorString, $"xResult.Success = {xResult.Success.ToString()}");
                    }
                }
            }
            else
            {
                await this._logService.WriteLogAsync("Übertragung nicht erfolgreich", $"Id {item.ObjectId.ToString()} not found");
            }
        }
        catch (Exception e)
        {
            // Any exception is logged and swallowed, so Success stays false unless it was already
            // set.
            await this._logService.WriteLogAsync(e);
        }

        return transferResult;
    }


    /// <summary>
    /// A field-for-field copy in which Id is the entity's current Id. Transfer has zeroed it by
    /// then and overwrites it with the saved local id.
    /// </summary>
    private StaffLocalSettingModel PrepareStaffLocalSettingModel(StaffLocalSetting item)
    {
        var settingModel = new StaffLocalSettingModel
        {
            Id = item.Id,
            ClientId = item.ClientId,
            Created = item.Created,
            CreateUserId = item.CreateUserId,
            Data = item.Data,
            Deleted = item.Deleted,
            Key1 = item.Key1,
            GarrilixId = item.GarrilixId,
            GarrilixStaffId = item.GarrilixStaffId,
            ModTime = item.ModTime,
            ModUserId = item.ModUserId,
            StaffId = item.StaffId,
            Valid = item.Valid,
            Visible = item.Visible
        };

        return settingModel;
    }

    /// <summary>
    /// Update errors are logged and swallowed, so Transfer still reports success even if the new id
    /// was not stored locally.
    /// </summary>
    private async Task StaffLocalSettingSetGarrilixId(StaffLocalSetting staffLocalSetting, int garrilixId)
    {
        try
        {
            staffLocalSetting.GarrilixId = garrilixId;
            await _dbService.UpdateDbEntry(staffLocalSetting);
        }
        catch (Exception e)
        {
            await _logService.WriteLogAsync(e);
        }
    }
}
}
