/*
 * Reads and writes the single application settings row (Id 1) and individual MajorSetting rows by
 * SettingId, and uploads a local backup file to a remote API. Every database read goes through the
 * db service's AttemptAndRetry with a count of 10, and every method catches its own exceptions,
 * logs them and returns a fallback: null, an empty string, 0 or an unsuccessful result.
 * InitializeSetting creates the settings row, and GetSettingAsync, GetDBGuid and
 * UpdateSettingsSetBackupData then read or change it. TransferBackup hands the file to
 * PostBackupFile, which posts it as multipart form data with a bearer token.
 */
using NortaTro.Data.Entities;
using NortaTro.Helpers;
using NortaTro.Models;
using NortaTro.Services.Database;
using NortaTro.Services.HttpRequest;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace NortaTro.Services.Data
{
    /// <summary>
    /// Uses the log and db services kept by BaseDataService, plus an HTTP request service that
    /// supplies the upload base URL and access token.
    /// </summary>
    public class SettingDataService : BaseDataService
    {

        #region properties

        /// <summary>
        /// app Http Request Service
        /// </summary>
        private IHttpRequestService _httpRequestService { get; }

        #endregion

        #region constructor

        /// <summary>
        /// app settings Data Service
        /// </summary>
        /// <param name="logService">log Service Interface</param>
        /// <param name="dbService">db Service Interface</param>
        /// <param name="httpRequestService">http RequestService Interface</param>
        public SettingDataService(LogService logService, IDbService dbService, IHttpRequestService httpRequestService) : base(logService, dbService)
        {
            _httpRequestService = httpRequestService;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Returns the stored database GUID, or an empty string when the settings row is missing or
        /// the read throws.
        /// </summary>
        public async Task<string> GetDBGuid()
        {
            // Starts empty so that both the missing-row case and the exception case return
            // string.Empty.
            string guid = string.Empty;
            try
            {
                Setting setting = await _dbService.AttemptAndRetry<Setting>(() =>
                {
                    return database.Table<Setting>().Where(i => i.Id == 1).FirstOrDefaultAsync();
                }, 10);
                if (setting != null) 
                {
                    guid = setting.DatabaseGUID;
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, GetCurrentClassFilePath(), GetCurrentMethod());
            }
            return guid;
        }

        /// <summary>
        /// Returns the settings row with Id 1, or null when no such row exists or the read fails
        /// after logging.
        /// </summary>
        public async Task<Setting> GetSettingAsync()
        {
            try
            {
                return await _dbService.AttemptAndRetry<Setting>(() =>
                {
                    return database.Table<Setting>()
                                   .Where(i => i.Id == 1)
                                   .FirstOrDefaultAsync();
                }, 10);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, GetCurrentClassFilePath(), GetCurrentMethod());
                return null;
            }
        }

        /// <summary>
        /// Inserts a new settings row with a fresh GUID and version "2.1" and sets no Id itself, so
        /// whether the row gets Id 1 depends on how the db service and table assign keys.
        /// </summary>
        public async Task InitializeSetting()
        {
            try
            {
                Setting setting = new Setting
                {
                    DatabaseGUID = Guid.NewGuid().ToString(),
                    DatabaseVersion = "2.1"
                };

                await _dbService.InsertDbEntry(setting);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, GetCurrentClassFilePath(), GetCurrentMethod());
            }
        }

        /// <summary>
        /// Reads the MajorSetting with SettingId 1 and returns its string Value, or an empty string
        /// when the row is absent or an error is logged.
        /// </summary>
        public async Task<string> GetSerialNumberAsync()
        {
            try
            {
                MajorSetting serialNumberSetting = await _dbService.AttemptAndRetry<MajorSetting>(() =>
                {
                    return database.Table<MajorSetting>()
                           .Where(i => i.SettingId == 1)
                           .FirstOrDefaultAsync();
                }, 10);
                if (serialNumberSetting != null)
                {
                    return serialNumberSetting.Value;
                }
                else
                {
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, GetCurrentClassFilePath(), GetCurrentMethod());
                return string.Empty;
            }
        }
        /// <summary>
        /// Reads the MajorSetting with SettingId 2 and returns its numeric nValue rather than the
        /// string Value.
        /// </summary>
        public async Task<double> GetServerDbVersionAsync()
        {
            try
            {
                MajorSetting serverDbVersionSetting = await _dbService.AttemptAndRetry<MajorSetting>(() =>
                {
                    return database.Table<MajorSetting>()
                           .Where(i => i.SettingId == 2)
                           .FirstOrDefaultAsync();
                }, 10);

                if (serverDbVersionSetting != null)
                {
                    return serverDbVersionSetting.nValue;
                }
                else
                {
                    // Zero is the fallback both here and in the catch, so callers cannot tell a
                    // missing row from a stored value of 0.
                    return 0;
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, GetCurrentClassFilePath(), GetCurrentMethod());
                return 0;
            }
        }

        /// <summary>
        /// Reads the MajorSetting with SettingId 6 and returns its string Value, with the same
        /// empty-string fallbacks as the serial number lookup.
        /// </summary>
        public async Task<string> GetLicenseNameAsync()
        {
            try
            {
                MajorSetting licenseNameSetting = await _dbService.AttemptAndRetry<MajorSetting>(() =>
                {
                    return database.Table<MajorSetting>()
                           .Where(i => i.SettingId == 6)
                           .FirstOrDefaultAsync();
                }, 10);
                if (licenseNameSetting != null)
                {
                    return licenseNameSetting.Value;
                }
                else
                {
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, GetCurrentClassFilePath(), GetCurrentMethod());
                return string.Empty;
            }
        }

        /// <summary>
        /// update backup date values on settings table
        /// </summary>
        /// <param name="backupPath">local backup file Path</param>
        /// <returns>Task</returns>
        public async Task UpdateSettingsSetBackupData(string backupPath, DateTime? saveDate = null, DateTime? transferDate = null)
        {
            try
            {
                Setting setting = await _dbService.AttemptAndRetry<Setting>(() =>
                {
                    return database.Table<Setting>()
                                   .Where(i => i.Id == 1)
                                   .FirstOrDefaultAsync();
                }, 10);
                // When there is no settings row nothing is written, and the method returns without
                // error.
                if (setting != null)
                {
                    // Each field is overwritten only when its argument is supplied; for example,
                    // passing only saveDate leaves the stored path and transfer date unchanged.
                    if (!string.IsNullOrEmpty(backupPath)) { setting.DatabaseBackupPath = backupPath; }
                    // Convert.ToDateTime takes the nullable argument as an object and returns the
                    // DateTime it holds, since null was ruled out on this line.
                    if (saveDate != null) { setting.DatabaseSaveDate = Convert.ToDateTime(saveDate); }
                    if (transferDate != null) { setting.DatabaseTransferDate = Convert.ToDateTime(transferDate); }

                    // The whole entity is written back, including any fields that were not
                    // changed.
                    await _dbService.UpdateDbEntry(setting);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, GetCurrentClassFilePath(), GetCurrentMethod());
            }
        }

        /// <summary>
        /// Passes only the Success flag of the upload result back to the caller, leaving out the
        /// error message, file name and path.
        /// </summary>
        public async Task<FileUploadResult> TransferBackup(string companyNumber, string backupPath)
        {
            FileUploadResult result = new FileUploadResult();

            try
            {
                // Creating the FileInfo does not check that the file exists; a missing file shows
                // up later, when PostBackupFile opens it.
                FileInfo fileInfo = new FileInfo(backupPath);
                var response = await PostBackupFile(companyNumber, fileInfo, backupPath);
                if (response.Success == true)
                {
                    result.Success = true;
                }
                else
                {
                    result.Success = false;
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, GetCurrentClassFilePath(), GetCurrentMethod());
            }
            // When an exception is caught, result keeps its default field values.
            return result;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Builds an authenticated client, posts the file as multipart form data and turns the
        /// reply into a FileUploadResult. Success is set to true only for an HTTP 200 reply whose
        /// JSON body has an empty ErrorMessage.
        /// </summary>
        private async Task<FileUploadResult> PostBackupFile(string companyNumber, FileInfo fileInfo, string backupPath)
        {
            FileUploadResult uploadResult = new FileUploadResult();
            try
            {

                string BaseAddress = _httpRequestService.GarrilixConnectorUrl;
                HttpClientHandler httpClientHandler = new HttpClientHandler();
                // The token is fetched before the client is built and is sent as a Bearer
                // Authorization header on this request.
                string accessToken = await _httpRequestService.GetAccessToken();
                HttpClient httpClient = new HttpClient();
                httpClient.BaseAddress = new Uri(BaseAddress);
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                MultipartFormDataContent formData = new MultipartFormDataContent();
                FileInfo file = fileInfo;
                string webApiUrl = "/api/ApiBackupUpload";
                // Only the form-data file name has special characters removed; the file is still
                // read from its original path.
                string fileName = StringHelper.RemoveSpecialCharacters(file.Name);
                // The file is streamed under the form field name "FileParam".
                formData.Add(new StreamContent(file.OpenRead()), "FileParam", fileName);
                // Sets TLS 1.2 through ServicePointManager, a process-wide setting that stays in
                // effect for later connections as well.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                HttpResponseMessage response = await httpClient.PostAsync(webApiUrl, formData);

                // Only status 200 counts as an answer; any other status, including other 2xx
                // codes, takes the failure branch.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    FileUploadResult result = JsonConvert.DeserializeObject<FileUploadResult>(await response.Content.ReadAsStringAsync());
                    // A 200 reply can still report failure in its JSON; in that case only
                    // ErrorMessage is copied and Success keeps its default value.
                    if (string.IsNullOrEmpty(result.ErrorMessage))
                    {
                        uploadResult.LocalFilePath = result.LocalFilePath;
                        uploadResult.FileName = result.FileName;
                        uploadResult.Success = true;
                    }
                    else
                    {
                        uploadResult.ErrorMessage = result.ErrorMessage;
                    }
                }
                else
                {
                    uploadResult.Success = false;
                    // The failure message is a fixed German text followed by a line break and the
                    // status code name, for example NotFound.
                    uploadResult.ErrorMessage = "Dateiübertragung nicht erfolgreich \n" + response.StatusCode.ToString();
                }
                // Because this line is inside the try, the client is not disposed when an earlier
                // step throws.
                httpClient.Dispose();
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, GetCurrentClassFilePath(), GetCurrentMethod());
            }
            // After a logged exception, this returns a new FileUploadResult with no error message
            // set.
            return uploadResult;
        }

        #endregion
    }
}
