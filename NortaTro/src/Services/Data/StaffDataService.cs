/*
 * Reads and updates locally stored Staff rows and fetches a staff list from a remote connector
 * over HTTP. Each lookup wraps a query on the base class's connection in
 * _dbService.AttemptAndRetry with an argument of 10. Each lookup catches exceptions, logs them
 * through _logService and returns a fallback value, except SetStaffRfId, which does not catch
 * errors from its own lookup. An update saves the row first and then queues a TransferStack record
 * through TransferStackDataService. Remote staff are read with a bearer token from
 * IHttpRequestService and deserialized into StaffModel objects.
 */
using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Models;
using NortaTro.Services.Database;
using NortaTro.Services.HttpRequest;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace NortaTro.Services.Data
{
    /// <summary>
    /// Single-row lookups return the first match, so duplicate keys go unnoticed. List lookups
    /// differ on failure: most return null, but GetAllStaffs and GetGarrilixMobileStaffs return an
    /// empty list.
    /// </summary>
    public class StaffDataService : BaseDataService
    {
        /// <summary>
        /// Receives one UpdateStaff entry for every update that was saved successfully.
        /// </summary>
        private readonly TransferStackDataService _transferStackDataService;
        /// <summary>
        /// Used only to obtain the access token for the connector request.
        /// </summary>
        private readonly IHttpRequestService _httpRequestService;

        public StaffDataService(IDbService dbService,
            LogService logService,
            TransferStackDataService transferStackDataService,
            IHttpRequestService httpRequestService) : base(logService, dbService)
        {
            _transferStackDataService = transferStackDataService;
            _httpRequestService = httpRequestService;
        }

        public async Task<Staff> GetStaffByIdAsync(int staffId)
        {
            try
            {
                // The same pattern appears in the other async lookups: the query lambda is handed
                // to AttemptAndRetry with 10, and the first matching row or null is returned.
                return await _dbService.AttemptAndRetry(() =>
                { return database.Table<Staff>().Where(i => i.Id == staffId).FirstOrDefaultAsync(); }, 10);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                // A null result here can mean either that no row matched or that the query failed;
                // the log is the only way to tell them apart.
                return null;
            }
        }

        public async Task<Staff> GetStaffByGarrilixIdAsync(int garrilixStaffId)
        {
            try
            {
                return await _dbService.AttemptAndRetry(() =>
                {
                    return database.Table<Staff>().Where(i => i.GarrilixId == garrilixStaffId).FirstOrDefaultAsync();
                }, 10);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                return null;
            }
        }

        /// <summary>
        /// Synchronous counterpart of GetStaffByGarrilixIdAsync. It queries through the db
        /// connection directly and does not go through AttemptAndRetry.
        /// </summary>
        public Staff GetStaffByGarrilixId(int garrilixStaffId)
        {
            try
            {
                return db.Table<Staff>().Where(i => i.GarrilixId == garrilixStaffId).FirstOrDefault();
            }
            catch (Exception e)
            {
                _logService.WriteLog(e);
                return null;
            }
        }

        public async Task<Staff> GetStaffByNumberAsync(string staffNumber)
        {
            try
            {
                // Number is a string compared for exact equality, so a number that differs only in
                // case or whitespace does not match.
                return await _dbService.AttemptAndRetry(() => { return database.Table<Staff>().Where(i => i.Number == staffNumber).FirstOrDefaultAsync(); }, 10);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                return null;
            }
        }

        public async Task<Staff> GetStaffByRfidAsync(string rfid)
        {
            try
            {
                return await _dbService.AttemptAndRetry(() => { return database.Table<Staff>().Where(i => i.RfId == rfid).FirstOrDefaultAsync(); }, 10);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                return null;
            }
        }

        public async Task<List<Staff>> GetStaffWithoutRfidAsync()
        {
            try
            {
                // Rows whose RfId is null and rows whose RfId is an empty string both count as
                // having no RFID.
                return await _dbService.AttemptAndRetry(() => { return database.Table<Staff>().Where(i => (i.RfId == null || i.RfId == string.Empty)).ToListAsync(); }, 10);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                return null;
            }
        }

        public async Task<Staff> GetStaffByGarrilixAddressIdAsync(int garrilixAddressId)
        {
            try
            {
                // The key being matched is the Staff.AddressId column, compared against the
                // garrilixAddressId argument.
                return await _dbService.AttemptAndRetry(() => { return database.Table<Staff>().Where(i => i.AddressId == garrilixAddressId).FirstOrDefaultAsync(); }, 10);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                return null;
            }
        }

        public async Task<List<Staff>> GetAllStaffs()
        {
            var result = new List<Staff>();

            try
            {
                // Only rows that are both Valid and Visible are returned. If the query throws, the
                // list created above is returned empty instead of null.
                result = await _dbService.AttemptAndRetry(() => { return database.Table<Staff>().Where(i => i.Valid && i.Visible).ToListAsync(); }, 10);

            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e);
            }
            return result;
        }

        public async Task<int?> GetStaffIdFromGarrilixStaffIdAsync(int garrilixStaffId)
        {
            int? staffId = null;
            try
            {
                var staff = await _dbService.AttemptAndRetry(() => { return database.Table<Staff>().Where(i => i.GarrilixId == garrilixStaffId).FirstOrDefaultAsync(); }, 10);

                // Maps the GarrilixId key to the local Id; yields null when no row matches or when
                // the query throws.
                staffId = staff?.Id;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
            return staffId;
        }

        public async Task UpdateStaffAsync(Staff staff)
        {
            try
            {
                // Stamps the change with the current user's GarrilixId and local time before
                // saving.
                staff.ModUserId = _garrilixStaffId;
                staff.ModTimeLocal = DateTime.Now;
                // The row is saved before anything is queued. If UpdateDbEntry throws, the catch
                // below logs the error and no transfer entry is created.
                await _dbService.UpdateDbEntry(staff);

                // ObjectId and StaffId both carry the local Id, while GarrilixId carries the
                // staff's GarrilixId.
                var transferItem = new TransferStack
                {
                    Type = TransferStackType.UpdateStaff,
                    InDate = DateTime.Now,
                    ObjectId = staff.Id,
                    GarrilixId = staff.GarrilixId,
                    GarrilixStaffId = _garrilixStaffId,
                    StaffId = staff.Id,
                    ClientId = staff.ClientId
                };

                // The transfer entry is queued only after the save has succeeded. Its failure is
                // logged but does not undo the saved row.
                await _transferStackDataService.InsertTransferStackItemAsync(transferItem);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Exceptions from this lookup are not caught here and reach the caller. An unknown
        /// garrilixStaffId is a silent no-op.
        /// </summary>
        public async Task SetStaffRfId(int garrilixStaffId, string rfid)
        {
            var staff = await _dbService.AttemptAndRetry(() => { return database.Table<Staff>().Where(i => i.GarrilixId == garrilixStaffId).FirstOrDefaultAsync(); }, 10);

            if (staff != null)
            {
                staff.RfId = rfid;
                // Errors raised by the update itself are logged inside UpdateStaffAsync and do not
                // reach this method's caller.
                await UpdateStaffAsync(staff);
            }
        }

        public async Task<List<Staff>> GetStaffsAsync(List<int> staffTypeGarrilixIds = null)
        {
            try
            {
                // Passing no list returns every Staff row, with no Valid or Visible filtering.
                if (staffTypeGarrilixIds == null)
                {
                    return await _dbService.AttemptAndRetry(() => { return database.Table<Staff>().ToListAsync(); }, 10);
                }
                else
                {
                    // Rows with a null StaffTypeId are excluded before the cast. For example, the
                    // list {3, 5} returns staff whose StaffTypeId is 3 or 5, and an empty list
                    // matches no rows.
                    return await _dbService.AttemptAndRetry(() => { return database.Table<Staff>().Where(i => i.StaffTypeId != null && staffTypeGarrilixIds.Contains((int)i.StaffTypeId)).ToListAsync(); }, 10);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                return null;
            }
        }

        public async Task<List<Staff>> GetMultipleStaffsById(List<int> garrilixStaffIds)
        {
            try
            {
                // Matching is on GarrilixId, not on the local Id.
                return await _dbService.AttemptAndRetry(() => { return database.Table<Staff>().Where(i => garrilixStaffIds.Contains(i.GarrilixId)).ToListAsync(); }, 10);
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e);
                return null;
            }
        }

        public async Task<List<StaffModel>> GetGarrilixMobileStaffs(int clientId, string garrilixConnectorUrl)
        {
            var result = new List<StaffModel>();

            try
            {
                // Passing true to the HttpClient constructor makes the client dispose this handler
                // when the using block ends.
                HttpClientHandler clientHandler = new HttpClientHandler();
                using (HttpClient httpClient = new HttpClient(clientHandler, true))
                {
                    // An invalid garrilixConnectorUrl makes the Uri constructor throw. The catch
                    // below logs that and the method returns the empty list.
                    httpClient.BaseAddress = new Uri(garrilixConnectorUrl);
                    var accessToken = await _httpRequestService.GetAccessToken();

                    // When the token comes back empty, no request is sent and the method returns
                    // the empty list.
                    if (accessToken != string.Empty)
                    {
                        httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                        // This assignment changes ServicePointManager.SecurityProtocol, which is
                        // process-wide, so it affects every later connection in the process and
                        // not only this request.
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                        var response = await httpClient.GetAsync("/api/StaffForLogin?clientId=" + clientId.ToString());

                        // Only status 200 is deserialized. Any other status, including other 2xx
                        // codes, falls through to the empty list.
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            var content = await response.Content.ReadAsStringAsync();
                            // The JSON body is expected to be an array of StaffModel objects. A
                            // malformed body throws, and that error is logged by the catch below.
                            return JsonConvert.DeserializeObject<List<StaffModel>>(content);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e);
            }

            return result;
        }

        private Staff GetStaffById(int clientId, int staffId)
        {
            Staff staff = null;

            try
            {
                // Only staffId is used to match the row, on the synchronous db connection. Any
                // exception is logged and the method returns null.
                staff = db.Table<Staff>().Where(i => i.Id == staffId).FirstOrDefault();
            }
            catch (Exception e)
            {
                _logService.WriteLog(e);
            }

            return staff;
        }
    }
}
