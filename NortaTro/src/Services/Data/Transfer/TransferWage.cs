/*
 * Sends one queued wage to the server and then spreads the returned GarrilixId to the local wage
 * row, to the proof-of-performance positions that reference the wage, and to staff location
 * records through LocationTrackingService. Before posting, Transfer fills in the order id from the
 * linked order and, when no amount is given, computes hours from TimeFrom and TimeTo. The queue
 * entry is deleted only after all three follow-up updates. If the wage row is missing, the queue
 * entry is deleted without any log line. Exceptions are logged and end the transfer with Success
 * false.
 */
namespace NortaTro.Services.Data.Transfer
{
using System;
using System.Linq;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models;

/// <summary>
/// Gets its order, transfer-stack, HTTP and location-tracking services by injection; _dbService,
/// _logService and database come from BaseDataService.
/// </summary>
public class TransferWage : BaseDataService
{
    public TransferWage(LogService logService, NortaTro.Services.Database.IDbService dbService, GetOrderDataService getOrderDataService, TransferStackDataService transferStackDataService, NortaTro.Services.HttpRequest.IHttpRequestService httpRequestService, LocationTrackingService locationTrackingService)
    : base(logService, dbService)
    {
        this._getOrderDataService = getOrderDataService;
        this._transferStackDataService = transferStackDataService;
        this._httpRequestService = httpRequestService;
        this._locationTrackingService = locationTrackingService;
    }

    private GetOrderDataService _getOrderDataService { get; }
    private TransferStackDataService _transferStackDataService { get; }
    private NortaTro.Services.HttpRequest.IHttpRequestService _httpRequestService { get; }
    private LocationTrackingService _locationTrackingService { get; }

    /// <summary>
    /// Success requires the reply's Success flag, a positive GarrilixId and empty error text, all
    /// three together.
    /// </summary>
    public async Task<TransferResult> Transfer(TransferStackModel item)
    {
        var transferResult = new TransferResult();
        try
        {
            var wageEntity = await this._dbService.GetItemByLocalIdAsync<Wage>(item.ObjectId);
            if (wageEntity != null)
            {
                // Every field set below is set on this model, which is what gets posted.
                var wage = new WageModel().PrepareWageModel(wageEntity);
                // The order lookup runs only for a positive order id; GetOrderByGarrilixIdAsync
                // returning null would throw here and the whole transfer is logged and abandoned.
                if ((wage.GarrilixOrderId != null) && (wage.GarrilixOrderId > 0))
                {
                    var order = await _getOrderDataService.GetOrderByGarrilixIdAsync((int)wage.GarrilixOrderId);
                    wage.OrderId = order.GarrilixId;
                }

                // The local id is kept so the follow-up updates after the post can find the
                // positions and location records tied to this wage.
                int saveId = wage.Id;
                // The local id travels as text, so a wage with Id 42 is sent with WageIdClient
                // "42".
                wage.WageIdClient = wage.Id.ToString();
                wage.StaffId = wage.GarrilixStaffId;

                // An amount given explicitly is never overwritten. Otherwise hours are computed
                // from the time parts, seconds dropped: 08:15 to 12:45 gives 4.5. A TimeTo earlier
                // than TimeFrom is taken as ending on the next day.
                if (!wage.Amount.HasValue && wage.TimeTo.HasValue && wage.TimeFrom.HasValue)
                {
                    var @from = new TimeSpan(wage.TimeFrom.Value.Hours, wage.TimeFrom.Value.Minutes, 0);
                    var to = new TimeSpan(wage.TimeTo.Value.Hours, wage.TimeTo.Value.Minutes, 0);
                    // Overnight example: from 22:30 to 06:00, to is less than from, so 06:00 + 24h
                    // − 22:30 = 7.5 hours. Equal times give 0.
                    var time = (to < from ? to + TimeSpan.FromDays(1) - from : to - from).TotalHours;
                    // TotalHours is a double, so a 20-minute span becomes 0.333… hours.
                    // Convert.ToDecimal keeps at most 15 significant digits of it.
                    wage.Amount = Convert.ToDecimal(time);
                }

                var xResult = await this._httpRequestService.PostData(wage, "/api/Wages");
                transferResult.ErrorString = xResult.ErrorString;

                if (xResult.Success && xResult.GarrilixId > 0 && (string.IsNullOrEmpty(xResult.ErrorString)))
                {
                    // The wage row, its positions and the location records are updated in this
                    // order before the queue entry is removed. The two helpers here catch their
                    // own errors, so a failure in them does not stop the deletion.
                    await this.WageSetGarrilixId(wageEntity, xResult.GarrilixId);
                    await this.UpdatePoPWagePositions(saveId, xResult.GarrilixId);
                    // The trailing 1 is passed through to SetStaffLocationGarrilixRecordId as
                    // given.
                    await this._locationTrackingService.SetStaffLocationGarrilixRecordId(saveId, xResult.GarrilixId, 1);
                    await this._transferStackDataService.DeleteTransferStackItem(item);
                    transferResult.Success = true;
                    transferResult.GarrilixId = xResult.GarrilixId;
                }
                else
                {
                    // The log carries the local wage id and the server's error text so the failed
                    // wage can be traced.
                    await this._logService.WriteLogAsync(string.Empty, $"xResult.Success = {xResult.Success.ToString()}" + $"\nWageId: {saveId.ToString()}" + $"\nErrorString: {transferResult.ErrorString}");
                }
            }
            else
            {
                // A queue entry whose wage row no longer exists is dropped, leaving Success false.
                await this._transferStackDataService.DeleteTransferStackItem(item);
            }
        }
        catch (Exception e)
        {
            await this._logService.WriteLogAsync(e);
        }

        return transferResult;
    }

    /// <summary>
    /// Besides the id, this stamps SyncDate with the device's local time. Errors are logged and not
    /// rethrown.
    /// </summary>
    private async Task WageSetGarrilixId(Wage wage, int garrilixId)
    {
        try
        {
            wage.GarrilixId = garrilixId;
            wage.SyncDate = DateTime.Now;
            await _dbService.UpdateDbEntry(wage);
        }
        catch (Exception e)
        {
            await _logService.WriteLogAsync(e);
        }
    }

    /// <summary>
    /// Matches positions by the wage's local id and sets GarrilixWageId on each one, updating them
    /// one at a time. An empty list changes nothing, and an error part-way leaves the earlier
    /// positions updated.
    /// </summary>
    public async Task UpdatePoPWagePositions(int wageLocalId, int wageGarrilixId)
    {
        try
        {
            var popPos = await this._dbService.AttemptAndRetry(() => this.database.Table<ProofOfPerformancePos>().Where(i => i.WageId == wageLocalId).ToListAsync());
            foreach (var pos in popPos)
            {
                pos.GarrilixWageId = wageGarrilixId;
                await this._dbService.UpdateDbEntry(pos);
            }
        }
        catch (Exception e)
        {
            await this._logService.WriteLogAsync(e);
        }
    }
}
}
