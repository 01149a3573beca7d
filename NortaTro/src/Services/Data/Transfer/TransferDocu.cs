/*
 * Pushes locally stored documents and their dependent records (file uploads, file metadata,
 * attribute, checklist and address assignments) to a remote API, one transfer-stack entry at a
 * time. Each Transfer method loads the record named by the stack item's ObjectId, maps it to a
 * model and posts it. On an accepted response it stores any server id it needs locally and removes
 * the stack item; otherwise the item stays queued for a later pass. Dependent records need their
 * parent Docu's GarrilixId, so Transfer must succeed for a Docu first, and afterwards it copies
 * the new id into pending child documents, files and assignments. Failures are caught and logged
 * inside each method rather than rethrown, so callers learn of them only through the returned
 * result.
 */
using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Helpers;
using NortaTro.Models;
using NortaTro.Services.Database;
using NortaTro.Services.Dialog;
using NortaTro.Services.HttpRequest;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace NortaTro.Services.Data.Transfer
{
    /// <summary>
    /// Keeps no per-transfer state of its own: everything it reads and writes goes through the
    /// database service, the transfer stack and the HTTP service, so the order in which stack items
    /// are processed is what links one transfer to the next.
    /// </summary>
    public class TransferDocu : BaseDataService
    {
        /// <summary>
        /// Used to remove a stack entry once its record has been accepted; an entry that is not
        /// removed is picked up again on the next transfer pass.
        /// </summary>
        private TransferStackDataService _transferStackDataService { get; }
        /// <summary>
        /// Supplies JSON posting through PostData, the connector base URL and the bearer access
        /// token used by the multipart file upload.
        /// </summary>
        private IHttpRequestService _httpRequestService { get; }
        /// <summary>
        /// Used only by PostFile, to tell the user that a file upload failed because the connector
        /// address is plain HTTP.
        /// </summary>
        private IDialogService _dialogService { get; }

        /// <summary>
        /// The log and database services go to the base class, which provides the _logService,
        /// _dbService and database members that every method below relies on.
        /// </summary>
        public TransferDocu(LogService logService, IDbService dbService, TransferStackDataService transferStackDataService,
            IHttpRequestService httpRequestService, IDialogService dialogService)
        : base(logService, dbService)
        {
            _transferStackDataService = transferStackDataService;
            _httpRequestService = httpRequestService;
            _dialogService = dialogService;
        }

        /// <summary>
        /// Sends one local Docu to /api/docu. Success is true only when the server reports success,
        /// a positive GarrilixId and no error text. If the Docu row no longer exists, the stack
        /// item is dropped and a default result is returned. isDelete only sets the model's
        /// IsDelete flag, so deletions go through the same endpoint and the same id bookkeeping as
        /// inserts.
        /// </summary>
        public async Task<TransferResult> Transfer(TransferStackModel item, bool isDelete = false)
        {
            var transferResult = new TransferResult();
            try
            {
                // ObjectId of the stack item is the local primary key of the Docu; like every
                // query in this class, the lookup goes through AttemptAndRetry with a count of 10.
                var docu = await _dbService.AttemptAndRetry(() =>
                    database.Table<Docu>().FirstOrDefaultAsync(i => i.Id == item.ObjectId), 10);
                if (docu != null)
                {
                    var xResult = new TransferResult();
                    var docuModel = new DocuModel();
                    // Keeps the local primary key so the follow-up updates after a successful post
                    // can find the rows that point at this document.
                    var saveId = docu.Id;

                    // Fields named Garrilix on the entity hold server-side ids, so state, type and
                    // order are sent as the server's ids rather than as local keys.
                    docuModel.ClientId = docu.ClientId;
                    docuModel.GarrilixId = docu.GarrilixId;
                    docuModel.Number = docu.Number;
                    docuModel.DocuNumber = docu.DocuNumber;
                    docuModel.Subject = docu.Subject;
                    docuModel.Text = docu.Text;
                    docuModel.Info = docu.Info;
                    docuModel.HeaderText = docu.HeaderText;
                    docuModel.FooterText = docu.FooterText;
                    docuModel.Location = docu.Location;
                    docuModel.DocuStateId = docu.GarrilixDocuStateId;
                    docuModel.DocuTypeId = docu.GarrilixDocuTypeId;
                    docuModel.Prio = docu.Prio;
                    docuModel.DocuDate = docu.DocuDate;
                    docuModel.DocuTime = docu.DocuTime;
                    docuModel.OrderId = docu.GarrilixOrderId;
                    // A child document can go out only after its parent has a server id. For
                    // example, with ParentId 5 and GarrilixParentId 0, the method returns failure
                    // without posting and keeps the stack item. The item succeeds on a later pass,
                    // once UpdateOpenSubDocus has filled in the parent's id.
                    if (docu.ParentId != null)
                        if (docu.GarrilixParentId == 0)
                        {
                            transferResult.Success = false;
                            await _logService.WriteLogAsync(
                                $"ParentId = {docu.ParentId}, GarrilixParentId = {docu.GarrilixParentId}",
                                "transferResult.Success = false", LogLevel.Error);
                            return transferResult;
                        }
                    // Runs for every document, including documents without a local parent, in
                    // which case whatever GarrilixParentId holds is sent.
                    docuModel.ParentId = docu.GarrilixParentId;

                    // Translates the local StaffId into that staff row's GarrilixId; when no staff
                    // row matches, the model's StaffId keeps its default value.
                    var docuStaff = await _dbService.AttemptAndRetry(() =>
                        database.Table<Staff>().FirstOrDefaultAsync(i => i.Id == docu.StaffId), 10);
                    if (docuStaff != null) docuModel.StaffId = docuStaff.GarrilixId;

                    docuModel.NewPage = docu.NewPage;
                    docuModel.Valid = docu.Valid;
                    docuModel.Visible = docu.Visible;
                    docuModel.Deleted = docu.Deleted;
                    docuModel.GarrilixId = docu.GarrilixId;
                    // The local Id travels with the model next to GarrilixId. Elsewhere in this
                    // class a GarrilixId of 0 marks a record that has not yet reached the server.
                    docuModel.Id = docu.Id;
                    if (isDelete)
                        docuModel.IsDelete = true;
                    else
                        docuModel.IsDelete = false;
                    // Both creator-related model fields take the same value, the record's
                    // GarrilixCreateUserId.
                    docuModel.GarrilixStaffId = docu.GarrilixCreateUserId;
                    docuModel.CreateUserId = docu.GarrilixCreateUserId;
                    // PostData returns a TransferResult carrying the server's success flag, any
                    // error text and the GarrilixId assigned to the document.
                    xResult = await _httpRequestService.PostData<DocuModel>(docuModel, "/api/docu");
                    // The server's error text is passed to the caller on both the success and the
                    // failure path.
                    transferResult.ErrorString = xResult.ErrorString;
                    if (xResult.Success
                        && xResult.GarrilixId > 0
                        && string.IsNullOrEmpty(xResult.ErrorString))
                    {
                        // The local Docu gets its server id first, then its dependents are
                        // updated, and the stack item is deleted last. Each follow-up method
                        // catches and logs its own exceptions, so one failing step does not stop
                        // the others, and the stack item is removed even if some dependents were
                        // not updated.
                        await UpdateDocuSetGarrilixId(docu, xResult.GarrilixId);
                        transferResult.Success = true;
                        transferResult.GarrilixId = xResult.GarrilixId;

                        // Gives child documents of this document their GarrilixParentId, which is
                        // what lets their own Transfer pass the parent check above.
                        await UpdateOpenSubDocus(saveId, xResult.GarrilixId);
                        await UpdateOpenDocuFiles(saveId, xResult.GarrilixId);
                        await UpdateOpenDocuMemberAssigns(saveId, xResult.GarrilixId);
                        await UpdateDocuAttributeAssigns(saveId, xResult.GarrilixId);
                        await UpdateDocuChecklistAssigns(saveId, xResult.GarrilixId);
                        await ProofOfPerformanceDocuChecklistAssignSetDocuGarrilixId(saveId, xResult.GarrilixId);

                        // Removal happens only on this path; any earlier return, failure or
                        // exception leaves the item queued.
                        await _transferStackDataService.DeleteTransferStackItem(item);
                    }
                    else
                    {
                        // On failure the log entry carries the server's error text and its success
                        // flag, and the stack item is kept for a retry.
                        transferResult.Success = false;
                        await _logService.WriteLogAsync(xResult.ErrorString,
                            "xResult.Success = " + xResult.Success, LogLevel.Error);
                    }
                }
                else
                {
                    // delete TransferStackItem
                    await _transferStackDataService.DeleteTransferStackItem(item);
                }
            }
            catch (Exception ex)
            {
                // Any exception is only logged: the stack item stays and the partly filled result
                // is returned without Success being set to true here.
                await _logService.WriteLogAsync(ex);
            }

            return transferResult;
        }

        /// <summary>
        /// Writes the server id onto the same Docu instance read in Transfer and saves that
        /// instance back.
        /// </summary>
        private async Task UpdateDocuSetGarrilixId(Docu docu, int garrilixId)
        {
            try
            {
                docu.GarrilixId = garrilixId;
                await _dbService.UpdateDbEntry(docu);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Selects children whose ParentId is the local id and whose GarrilixParentId differs from
        /// the new server id, so rows already carrying it are skipped. Example: parent with local
        /// id 12 receives server id 340, and a child with ParentId 12 and GarrilixParentId 0 is
        /// updated to 340.
        /// </summary>
        private async Task UpdateOpenSubDocus(int docuId, int garrilixId)
        {
            try
            {
                var openSubDocus = await _dbService.AttemptAndRetry(() =>
                    database.Table<Docu>().Where(i => i.ParentId == docuId && i.GarrilixParentId != garrilixId).ToListAsync(), 10);
                foreach (var subDocu in openSubDocus)
                {
                    subDocu.GarrilixParentId = garrilixId;
                    await _dbService.UpdateDbEntry(subDocu);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Refreshes GarrilixDocuId on every DocuFile that still has a pending InsertFile or
        /// InsertDocuFile stack entry, copying the current GarrilixId of each file's own Docu. The
        /// work is not limited to the document identified by the parameters, and files whose Docu
        /// has no server id yet receive 0.
        /// </summary>
        private async Task UpdateOpenDocuFiles(int saveId, int garrilixId)
        {
            try
            {
                // get docufiles
                var docuFileList = await _dbService.AttemptAndRetry(() =>
                    database.Table<TransferStack>().Where(i => i.Type == TransferStackType.InsertFile).ToListAsync(), 10);

                // For InsertFile entries the ObjectId is the local id of a DocuFile; each entry
                // costs one DocuFile lookup and one Docu lookup.
                foreach (var item in docuFileList)
                {
                    var docuFile = await _dbService.AttemptAndRetry(() =>
                        database.Table<DocuFile>().Where(i => i.Id == item.ObjectId).FirstOrDefaultAsync(), 10);
                    // A missing file row or document row is only logged; the stack entry is
                    // neither changed nor removed here.
                    if (docuFile != null)
                    {
                        var docu = await _dbService.AttemptAndRetry(() =>
                            database.Table<Docu>().FirstOrDefaultAsync(i => i.Id == docuFile.DocuId), 10);
                        if (docu != null)
                        {
                            docuFile.GarrilixDocuId = docu.GarrilixId;
                            await _dbService.UpdateDbEntry(docuFile);
                        }
                        else
                        {
                            await _logService.WriteLogAsync("docu == null",
                                $"{"DocuId"} = {docuFile.DocuId}", LogLevel.Error);
                        }
                    }
                    else
                    {
                        await _logService.WriteLogAsync("docuFile == null",
                            $"{"ObjectId"} = {item.ObjectId}", LogLevel.Error);
                    }
                }

                // Repeats the same refresh for InsertDocuFile entries, which TransferDocuFile
                // handles and which also need GarrilixDocuId to be filled in.
                var openDocuFileList = await _dbService.AttemptAndRetry(() =>
                    database.Table<TransferStack>().Where(i => i.Type == TransferStackType.InsertDocuFile).ToListAsync(), 10);

                foreach (var openDocuFile in openDocuFileList)
                {
                    var docuFile = await _dbService.AttemptAndRetry(() =>
                        database.Table<DocuFile>().Where(i => i.Id == openDocuFile.ObjectId).FirstOrDefaultAsync(), 10);
                    if (docuFile != null)
                    {
                        var docu = await _dbService.AttemptAndRetry(() =>
                            database.Table<Docu>().FirstOrDefaultAsync(i => i.Id == docuFile.DocuId), 10);
                        if (docu != null)
                        {
                            docuFile.GarrilixDocuId = docu.GarrilixId;
                            await _dbService.UpdateDbEntry(docuFile);
                        }
                        else
                        {
                            await _logService.WriteLogAsync("docu == null",
                                $"{"DocuId"} = {docuFile.DocuId}", LogLevel.Error);
                        }
                    }
                    else
                    {
                        await _logService.WriteLogAsync("docuFile == null",
                            $"{"ObjectId"} = {openDocuFile.ObjectId}", LogLevel.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Updates only address assignments that both have a pending InsertDocuAddressAssign entry
        /// and belong to the given local document. Each stack entry gets its own query, matched on
        /// the assignment Id and the DocuId.
        /// </summary>
        private async Task UpdateOpenDocuMemberAssigns(int docuId, int garrilixDocuId)
        {
            try
            {
                var docuAddressAssignList = await _dbService.AttemptAndRetry(() =>
                    database.Table<TransferStack>().Where(i => i.Type == TransferStackType.InsertDocuAddressAssign).ToListAsync(), 10);

                foreach (var openDocuAddressAssign in docuAddressAssignList)
                {
                    var docuAddressAssignments = await _dbService.AttemptAndRetry(() =>
                        database.Table<DocuAddressAssign>().Where(i => i.Id == openDocuAddressAssign.ObjectId && i.DocuId == docuId).ToListAsync(), 10);

                    // When an entry's assignment belongs to another document or no longer exists,
                    // the query returns an empty list and nothing is written for it.
                    if (docuAddressAssignments.Count > 0)
                    {
                        foreach (var daa in docuAddressAssignments)
                        {
                            daa.GarrilixDocuId = garrilixDocuId;
                            await _dbService.UpdateDbEntry(daa);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Unlike the address assignments, every attribute assignment of the local document is
        /// updated, whether or not it still waits in the transfer stack.
        /// </summary>
        private async Task UpdateDocuAttributeAssigns(int docuLocalId, int garrilixDocuId)
        {
            try
            {
                var attributeAssigns = await _dbService.AttemptAndRetry(() =>
                    database.Table<DocuAttributeAssign>().Where(i => i.DocuId == docuLocalId).ToListAsync(), 10);
                foreach (var assign in attributeAssigns)
                {
                    assign.GarrilixDocuId = garrilixDocuId;
                    await _dbService.UpdateDbEntry(assign);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Same approach for checklist assignments; on this entity the server document id lives in
        /// the field DocuGarrilixId.
        /// </summary>
        private async Task UpdateDocuChecklistAssigns(int docuLocalId, int garrilixDocuId)
        {
            try
            {
                var checklistAssigns = await _dbService.AttemptAndRetry(() =>
                    database.Table<DocuChecklistAssign>().Where(i => i.DocuId == docuLocalId).ToListAsync(), 10);
                foreach (var assign in checklistAssigns)
                {
                    assign.DocuGarrilixId = garrilixDocuId;
                    await _dbService.UpdateDbEntry(assign);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Public, unlike the other follow-up updates, and matched on DocuLocalId. It gives the
        /// performance-proof assignments of the document its server id.
        /// </summary>
        public async Task ProofOfPerformanceDocuChecklistAssignSetDocuGarrilixId(int docuLocalId, int garrilixId)
        {
            try
            {
                var popDocuAssigns = await _dbService.AttemptAndRetry(() =>
                    database.Table<ProofOfPerformanceDocuAssign>().Where(i => i.DocuLocalId == docuLocalId).ToListAsync(), 10);
                foreach (var assign in popDocuAssigns)
                {
                    assign.DocuGarrilixId = garrilixId;
                    await _dbService.UpdateDbEntry(assign);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Uploads the file content of one DocuFile. ObjectId names the DocuFile, and the result
        /// comes from PostFile. A missing DocuFile returns an error message with the item kept. A
        /// missing Docu is thrown into the catch and logged.
        /// </summary>
        public async Task<FileUploadResult> TransferFile(TransferStackModel item)
        {
            var result = new FileUploadResult();
            try
            {
                var docuFile = await _dbService.GetItemByLocalIdAsync<DocuFile>(item.ObjectId);
                if (docuFile == null)
                {
                    result.ErrorMessage = "File not found, item.ObjectId = " + item.ObjectId;
                    return result;
                }

                var docu = await _dbService.GetItemByLocalIdAsync<Docu>(docuFile.DocuId);
                if (docu == null)
                {
                    result.ErrorMessage = $"docu not found - DocuId = {docuFile.DocuId}";
                    result.Success = false;
                    // The throw goes straight to the catch below, so the message is logged and the
                    // result is returned with ErrorMessage and Success false.
                    throw new Exception(result.ErrorMessage);
                }

                // A document without a server id is not uploaded yet, because that id is part of
                // the upload name. The untouched result is returned and the stack item stays
                // queued until Transfer has succeeded for the Docu.
                if (docu.GarrilixId == 0) return result;

                var orderId = docu.GarrilixOrderId;

                // A path that no longer exists on disk is logged with the error level. The stack
                // item is kept, so every later pass repeats this check.
                if (!File.Exists(docuFile.Filename))
                {
                    result.Success = false;
                    result.ErrorMessage = $"Datei nicht {docuFile.Filename} gefunden.";
                    await _logService.WriteLogAsync("TransferFile1", result.ErrorMessage, LogLevel.Error);
                }
                else
                {
                    var fileInfo = new FileInfo(docuFile.Filename);
                    var fileName = fileInfo.Name;

                    // The cleaned name is the same one PostFile puts into the upload name; it is
                    // stored only when the upload fails.
                    var modFileName = StringHelper.RemoveSpecialCharacters(fileName);

                    // PostFile builds its own result object, which replaces the one created at the
                    // start of this method.
                    result = await PostFile(item.ClientId, fileInfo, orderId, docu.GarrilixId, docu.DocuTypeId);

                    // Counts as uploaded only when all four hold: success flag, empty error
                    // message, and non-empty LocalFilePath and FileName from the server.
                    if (result.Success && string.IsNullOrEmpty(result.ErrorMessage) && !string.IsNullOrEmpty(result.LocalFilePath) && !string.IsNullOrEmpty(result.FileName))
                    {
                        await _logService.WriteLogAsync("TransferFile Success", result.FileName.ToString(), LogLevel.Info);
                        // The server's file name becomes GarrilixFileName, which TransferDocuFile
                        // requires to be non-empty before it posts the file metadata.
                        await UpdateDocuFile(docuFile, result.FileName);
                        await _transferStackDataService.DeleteTransferStackItem(item);
                    }
                    else
                    {
                        // On failure GarrilixFileName is set to the locally cleaned name, so
                        // TransferDocuFile's non-empty check can pass for this file. The
                        // InsertFile stack item stays, so the upload itself is attempted again
                        // later.
                        await _logService.WriteLogAsync("TransferFile", result.ErrorMessage, LogLevel.Error);

                        // FileName kann zweimal zum Server gehen
                        await UpdateDocuFile(docuFile, modFileName);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including the one thrown for a missing Docu, end here; the item
                // stays queued and the current result is returned.
                await _logService.WriteLogAsync(ex);
            }

            return result;
        }

        /// <summary>
        /// Sends the file as multipart form data to /api/DocuFileUpload on the connector URL with a
        /// bearer token, then turns the JSON reply into a fresh FileUploadResult. Any exception
        /// leaves that result with Success unset and no message.
        /// </summary>
        private async Task<FileUploadResult> PostFile(int clientId, FileInfo fileInfo,
            int garrilixOrderId, int garrilixDocuId, int docuTypeId)
        {
            var uploadResult = new FileUploadResult();

            try
            {
                // The connector URL must be an absolute address; otherwise the Uri constructor
                // below throws and the upload ends in the catch.
                var baseAddress = _httpRequestService.GarrilixConnectorUrl;

                var handler = new HttpClientHandler();

                // A token is requested for every upload and sent as the Bearer authorization
                // header of a client created just for this request.
                var accessToken = await _httpRequestService.GetAccessToken();
                var httpClient = new HttpClient();
                httpClient.BaseAddress = new Uri(baseAddress);

                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                httpClient.DefaultRequestHeaders.Authorization
                    = new AuthenticationHeaderValue("Bearer", accessToken);

                // The using declaration disposes the form, and the file stream inside it, when the
                // try block is left, whether normally or by an exception.
                using var form = new MultipartFormDataContent();

                const string url = "/api/DocuFileUpload";
                var fileName = StringHelper.RemoveSpecialCharacters(fileInfo.Name);
                // Builds the upload name as client, order, document and cleaned file name joined
                // by underscores. Example: client 3, order 77 and document 512 give "3_77_512_"
                // followed by the cleaned name.
                var fileParam = clientId + "_" + garrilixOrderId + "_" + garrilixDocuId + "_" + fileName;

                // The file is streamed from disk under the form field "FileParam", with the built
                // upload name as the part's file name.
                form.Add(new StreamContent(fileInfo.OpenRead()), "FileParam", fileParam);
                // ServicePointManager.SecurityProtocol is a process-wide static setting, so this
                // assignment applies to every later connection in the process, not only this
                // upload.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
                var httpResponse = await httpClient.PostAsync(url, form);

                // Only status 200 counts as delivered; any other status, including other 2xx
                // codes, becomes a failure whose message ends with the status code.
                if (httpResponse.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var respStr = await httpResponse.Content.ReadAsStringAsync();
                    // The server's own success flag is not copied: success is decided only by
                    // whether the returned ErrorMessage is empty.
                    var uploadResultResponse = JsonConvert.DeserializeObject<FileUploadResult>(respStr);
                    if (string.IsNullOrEmpty(uploadResultResponse.ErrorMessage))
                    {
                        uploadResult.LocalFilePath = uploadResultResponse.LocalFilePath;
                        uploadResult.FileName = uploadResultResponse.FileName;
                        uploadResult.Success = true;
                    }
                    else
                    {
                        uploadResult.ErrorMessage = uploadResultResponse.ErrorMessage;
                        uploadResult.Success = false;
                    }
                }
                else
                {
                    uploadResult.Success = false;
                    uploadResult.ErrorMessage = "Dateiübertragung nicht erfolgreich \n" + httpResponse.StatusCode;
                }

                httpClient.Dispose();
            }
            catch (Exception ex)
            {
                // Plain-HTTP blocking is recognised only through the exception text. Every
                // exception is logged, and the empty result created at the start is returned.
                if (ex.ToString().Contains("Cleartext HTTP"))
                {
                    // garrilix connector url without Https!
                    await _dialogService.ShowAlertAsync("Dateitransfer über HTTP nicht möglich.", "Dateiübertragung", "OK");
                }
                
                await _logService.WriteLogAsync(ex);
            }

            return uploadResult;
        }

        /// <summary>
        /// Sets the server-side file name on the given DocuFile instance and saves it; exceptions
        /// are logged, not passed to the caller.
        /// </summary>
        private async Task UpdateDocuFile(DocuFile docuFile, string fileName)
        {
            try
            {
                docuFile.GarrilixFileName = fileName;
                await _dbService.UpdateDbEntry(docuFile);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Posts the metadata of one DocuFile to /api/DocuFiles. It needs a GarrilixFileName from
        /// TransferFile and a resolvable GarrilixDocuId; without either it throws into the catch
        /// and the item stays queued. Unlike Transfer, a missing DocuFile leaves the stack item in
        /// place and returns a default result.
        /// </summary>
        public async Task<TransferResult> TransferDocuFile(TransferStackModel item, bool isDelete = false)
        {
            var transferResult = new TransferResult();
            try
            {
                var docuFile = await _dbService.GetItemByLocalIdAsync<DocuFile>(item.ObjectId);

                if (docuFile != null)
                {
                    var xResult = new TransferResult();

                    if (string.IsNullOrEmpty(docuFile.GarrilixFileName))
                    {
                        transferResult.ErrorString =
                            $"docuFile.GarrilixFileName ist leer - DocuId = {docuFile.DocuId}";
                        transferResult.Success = false;
                        throw new Exception(transferResult.ErrorString);
                    }

                    var docuFileModel = new DocuFileModel();

                    docuFileModel.Id = docuFile.Id;
                    docuFileModel.ClientId = docuFile.ClientId;
                    docuFileModel.GarrilixId = docuFile.GarrilixId;
                    docuFileModel.DocuId = docuFile.DocuId;
                    docuFileModel.GarrilixDocuId = docuFile.GarrilixDocuId;
                    // The staff id comes from the static App.garrilixStaffId rather than from the
                    // file row.
                    docuFileModel.GarrilixStaffId = App.garrilixStaffId;
                    docuFileModel.Subject = docuFile.Subject;
                    docuFileModel.FileName = docuFile.GarrilixFileName;
                    docuFileModel.Type = docuFile.Type;
                    docuFileModel.FileType = docuFile.FileType;
                    docuFileModel.Valid = docuFile.Valid;
                    docuFileModel.Visible = docuFile.Visible;
                    // Resolves a GarrilixDocuId that UpdateOpenDocuFiles did not fill. The value
                    // comes from the Docu and is saved, so later passes skip this lookup; a Docu
                    // without a server id aborts the transfer.
                    if (docuFileModel.GarrilixDocuId == 0)
                    {
                        var docu = await _dbService.GetItemByLocalIdAsync<Docu>(docuFileModel.DocuId);
                        if (docu != null && docu.GarrilixId > 0)
                        {
                            docuFileModel.GarrilixDocuId = docu.GarrilixId;
                            docuFile.GarrilixDocuId = docu.GarrilixId;
                            await _dbService.UpdateDbEntry(docuFile);
                        }
                        else
                        {
                            transferResult.ErrorString =
                                $"GarrilixDocuId = 0 - DocuId = {docuFile.DocuId}";
                            transferResult.Success = false;
                            throw new Exception(transferResult.ErrorString);
                        }
                    }

                    if (isDelete)
                        docuFileModel.IsDelete = true;
                    else
                        docuFileModel.IsDelete = false;


                    xResult = await _httpRequestService.PostData<DocuFileModel>(docuFileModel, "/api/DocuFiles");
                    transferResult.ErrorString = xResult.ErrorString;
                    // As with documents, acceptance needs success, no error text and a positive
                    // server id.
                    if (xResult.Success
                        && xResult.GarrilixId > 0
                        && string.IsNullOrEmpty(xResult.ErrorString))
                    {
                        // The server id is saved on the DocuFile before the stack item is removed.
                        await UpdateDocuFileSetGarrilixId(docuFile, xResult.GarrilixId);
                        await _transferStackDataService.DeleteTransferStackItem(item);
                        transferResult.Success = true;
                        transferResult.GarrilixId = xResult.GarrilixId;
                    }
                    else
                    {
                        transferResult.Success = false;
                        await _logService.WriteLogAsync(xResult.ErrorString,
                            "xResult.Success = " + xResult.Success, LogLevel.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }

            return transferResult;
        }

        private async Task UpdateDocuFileSetGarrilixId(DocuFile docuFile, int garrilixId)
        {
            try
            {
                docuFile.GarrilixId = garrilixId;
                await _dbService.UpdateDbEntry(docuFile);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Sends one attribute assignment. For deletions the local row is already gone, so the
        /// record is rebuilt from the XML snapshot in ObjectDescription. An empty snapshot returns
        /// Success true without posting and without removing the stack item.
        /// </summary>
        public async Task<TransferResult> TransferDocuAttributeAssign(TransferStackModel item, bool isDelete = false)
        {
            var transferResult = new TransferResult();
            try
            {
                var attributeAssign = new DocuAttributeAssign();

                if (isDelete)
                {
                    // wenn zuerst das Docu in Offline-DB gelöscht wurde, ist isDelete = true
                    if (string.IsNullOrEmpty(item.ObjectDescription))
                    {
                        await _logService.WriteLogAsync("Delete", "ObjectDescription is empty", LogLevel.Info);
                        transferResult.Success = true;
                        return transferResult;
                    }

                    var xmlserializer = new System.Xml.Serialization.XmlSerializer(typeof(DocuAttributeAssign));
                    using (var stringReader = new StringReader(item.ObjectDescription))
                    {
                        // The using block disposes the reader as soon as the snapshot has been
                        // deserialized.
                        attributeAssign = (DocuAttributeAssign) xmlserializer.Deserialize(stringReader);
                    }
                }
                else
                {
                    // For inserts and updates the row is read from the database; a missing row
                    // skips the post and returns a default result with the stack item kept.
                    attributeAssign = await _dbService.GetItemByLocalIdAsync<DocuAttributeAssign>(item.ObjectId);
                }

                if (attributeAssign != null)
                {
                    // A zero GarrilixDocuId is resolved from the Docu and saved. This also applies
                    // to a deserialized delete snapshot. If the Docu is missing or has no server
                    // id, the transfer aborts into the catch.
                    if (attributeAssign.GarrilixDocuId == 0)
                    {
                        var docu = await _dbService.GetItemByLocalIdAsync<Docu>(attributeAssign.DocuId);
                        if (docu != null && docu.GarrilixId > 0)
                        {
                            attributeAssign.GarrilixDocuId = docu.GarrilixId;
                            await _dbService.UpdateDbEntry(attributeAssign);
                        }
                        else
                        {
                            transferResult.ErrorString =
                                $"GarrilixDocuId = 0 - DocuId = {attributeAssign.DocuId}";
                            transferResult.Success = false;
                            throw new Exception(transferResult.ErrorString);
                        }
                    }

                    var xResult = new TransferResult();

                    // GarrilixStaffId comes from _garrilixStaffId, which is not declared in this
                    // class.
                    var model = new DocuAttributeAssignModel
                    {
                        ClientId = attributeAssign.ClientId,
                        DocuAttributeId = attributeAssign.DocuAttributeId,
                        GarrilixDocuAttributeId = attributeAssign.GarrilixDocuAttributeId,
                        DocuId = attributeAssign.DocuId,
                        Id = attributeAssign.Id,
                        GarrilixDocuId = attributeAssign.GarrilixDocuId,
                        GarrilixId = attributeAssign.GarrilixId,
                        GarrilixStaffId = _garrilixStaffId
                    };
                    if (isDelete)
                        model.IsDeleteRecord = true;
                    else
                        model.IsDeleteRecord = false;
                    xResult = await _httpRequestService.PostData<DocuAttributeAssignModel>(model, "/api/DocuAttributeAssigns");
                    transferResult.ErrorString = xResult.ErrorString;
                    // Unlike documents and files, a positive server id is not required, and the
                    // returned GarrilixId is not stored locally; it is only passed back in the
                    // result.
                    if (xResult.Success && string.IsNullOrEmpty(xResult.ErrorString))
                    {
                        await _transferStackDataService.DeleteTransferStackItem(item);
                        transferResult.Success = true;
                        transferResult.GarrilixId = xResult.GarrilixId;
                    }
                    else
                    {
                        transferResult.Success = false;
                        await _logService.WriteLogAsync(xResult.ErrorString,
                            "xResult.Success = " + xResult.Success, LogLevel.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }

            return transferResult;
        }

        /// <summary>
        /// Sends one checklist assignment. There is no delete path: the record is always read from
        /// the database by ObjectId, and a missing row returns a default result with the item kept.
        /// </summary>
        public async Task<TransferResult> TransferDocuChecklistAssign(TransferStackModel item)
        {
            var transferResult = new TransferResult();
            try
            {
                var checklistAssign = await _dbService.GetItemByLocalIdAsync<DocuChecklistAssign>(item.ObjectId);

                if (checklistAssign != null)
                {
                    // A zero DocuGarrilixId is resolved from the Docu and saved first; without a
                    // Docu that has a server id, the method throws into the catch.
                    if (checklistAssign.DocuGarrilixId == 0)
                    {
                        var docu = await _dbService.GetItemByLocalIdAsync<Docu>(checklistAssign.DocuId);
                        if (docu != null && docu.GarrilixId > 0)
                        {
                            checklistAssign.DocuGarrilixId = docu.GarrilixId;
                            await _dbService.UpdateDbEntry(checklistAssign);
                        }
                        else
                        {
                            transferResult.ErrorString =
                                $"GarrilixDocuId = 0 - DocuId = {checklistAssign.DocuId}";
                            transferResult.Success = false;
                            throw new Exception(transferResult.ErrorString);
                        }
                    }

                    var xResult = new TransferResult();

                    // Both the local ids and the Garrilix ids of checklist, document and field are
                    // sent, together with the stored value in character and binary form.
                    var model = new DocuChecklistAssignModel
                    {
                        ChecklistId = checklistAssign.ChecklistId,
                        ChecklistGarrilixId = checklistAssign.ChecklistGarrilixId,
                        ClientId = checklistAssign.ClientId,
                        DocuId = checklistAssign.DocuId,
                        DocuGarrilixId = checklistAssign.DocuGarrilixId,
                        FieldId = checklistAssign.FieldId,
                        FieldGarrilixId = checklistAssign.FieldGarrilixId,
                        Fieldname = checklistAssign.Fieldname,
                        Id = checklistAssign.Id,
                        ValueBinary = checklistAssign.ValueBinary,
                        ValueBinaryType = checklistAssign.ValueBinaryType,
                        ValueCharacter = checklistAssign.ValueCharacter,
                        GarrilixStaffId = App.garrilixStaffId,
                        GarrilixId = checklistAssign.GarrilixId,
                    };
                    xResult = await _httpRequestService.PostData<DocuChecklistAssignModel>(model, "/api/DocuChecklistAssign");
                    transferResult.ErrorString = xResult.ErrorString;
                    // Requires a positive server id. That id is saved on the local assignment
                    // before the stack item is deleted, so later updates post with the known
                    // GarrilixId.
                    if (xResult.Success
                        && string.IsNullOrEmpty(xResult.ErrorString)
                        && xResult.GarrilixId > 0)
                    {
                        checklistAssign.GarrilixId = xResult.GarrilixId;
                        await _dbService.UpdateDbEntry(checklistAssign);
                        await _transferStackDataService.DeleteTransferStackItem(item);
                        transferResult.Success = true;
                        transferResult.GarrilixId = xResult.GarrilixId;
                    }
                    else
                    {
                        transferResult.Success = false;
                        await _logService.WriteLogAsync(xResult.ErrorString,
                            "xResult.Success = " + xResult.Success, LogLevel.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }

            return transferResult;
        }

        /// <summary>
        /// Sends one address assignment. On deletion the record is rebuilt from the XML snapshot in
        /// ObjectDescription without an emptiness check, so a null or empty snapshot makes
        /// deserialization throw, and the exception is logged.
        /// </summary>
        public async Task<TransferResult> TransferDocuAddressAssign(TransferStackModel item, bool isDelete = false)
        {
            var transferResult = new TransferResult();
            try
            {
                var assign = new DocuAddressAssign();

                if (isDelete)
                {
                    // wenn zuerst das Docu in Offline-DB gelöscht wurde, ist isDelete = true
                    var xmlserializer = new System.Xml.Serialization.XmlSerializer(typeof(DocuAddressAssign));
                    var stringReader = new StringReader(item.ObjectDescription);
                    assign = (DocuAddressAssign)xmlserializer.Deserialize(stringReader);
                }
                else
                {
                    assign = await _dbService.GetItemByLocalIdAsync<DocuAddressAssign>(item.ObjectId);
                }

                if (assign != null)
                {
                    var xResult = new TransferResult();

                    // The model is filled before GarrilixDocuId is resolved, so the resolution
                    // below updates both the model and the entity. A MemberTypeId of 0 or less is
                    // sent as null, while 4 is sent as 4.
                    var model = new DocuAddressAssignModel
                    {
                        Id = assign.Id,
                        GarrilixId = assign.GarrilixId,
                        ClientId = assign.ClientId,
                        GarrilixAddressId = assign.GarrilixAddressId,
                        GarrilixDocuId = assign.GarrilixDocuId,
                        GarrilixStaffId = _garrilixStaffId,
                        MemberFunction = assign.MemberFunction,
                        MemberTypeId = (assign.MemberTypeId > 0) ? assign.MemberTypeId: null,
                        EmailList = assign.EmailList,
                        Member = assign.Member,
                        Invited = assign.Invited,
                        Description = assign.Description,
                        Info = assign.Info,
                        GarrilixPreferedEmailComObjectId = assign.GarrilixPreferedEmailComObjectId,
                        GarrilixPreferedPhoneComObjectId = assign.GarrilixPreferedPhoneComObjectId
                    };

                    // Unlike the other assignment types, a found Docu's GarrilixId is copied even
                    // when it is 0; the check that follows is what stops the transfer.
                    if(assign.GarrilixDocuId == 0)
                    {
                        var docu = await _dbService.GetItemByLocalIdAsync<Docu>(assign.DocuId);
                        if(docu != null)
                        {
                            model.GarrilixDocuId = docu.GarrilixId;
                            assign.GarrilixDocuId = docu.GarrilixId;
                            await _dbService.UpdateDbEntry(assign);
                        }
                    }

                    // Decides on the value after any resolution. Example: a Docu that exists but
                    // has never been transferred leaves 0 here and the method throws into the
                    // catch.
                    if(assign.GarrilixDocuId == 0)
                    {
                        transferResult.ErrorString =
                            $"GarrilixDocuId = 0 - DocuId = {assign.DocuId}";
                        transferResult.Success = false;
                        throw new Exception(transferResult.ErrorString);
                    }

                    if (isDelete)
                        model.IsDeleteRecord = true;
                    else
                        model.IsDeleteRecord = false;

                    xResult = await _httpRequestService.PostData<DocuAddressAssignModel>(model, "/api/DocuAddressAssigns");
                    transferResult.ErrorString = xResult.ErrorString;
                    // As with attribute assignments, no positive server id is required, and the
                    // returned id is only passed back to the caller.
                    if (xResult.Success
                        && string.IsNullOrEmpty(xResult.ErrorString))
                    {
                        await _transferStackDataService.DeleteTransferStackItem(item);
                        transferResult.Success = true;
                        transferResult.GarrilixId = xResult.GarrilixId;
                    }
                    else
                    {
                        transferResult.Success = false;
                        await _logService.WriteLogAsync(xResult.ErrorString,
                            "xResult.Success = " + xResult.Success, LogLevel.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }

            return transferResult;
        }

        /// <summary>
        /// Works in the opposite direction to UpdateOpenSubDocus: it derives local ParentId values
        /// from server parent ids. The full table is loaded once and matched in memory. Example: a
        /// document with GarrilixParentId 340 gets ParentId 12 when the local document 12 has
        /// GarrilixId 340.
        /// </summary>
        public async Task UpdateDocuParentIds()
        {
            try
            {
                var allDocus = await _dbService.GetDbTable<Docu>();

                var allOpenDocus = await _dbService.AttemptAndRetry(() =>
                    database.Table<Docu>().Where(p => p.GarrilixParentId != null).ToListAsync(), 10);
                foreach (var item in allOpenDocus)
                {
                    // When several local documents share the parent's GarrilixId, the first one in
                    // the loaded list is used; documents with no match keep their current
                    // ParentId.
                    var parentDocu = allDocus.Where(p => p.GarrilixId == item.GarrilixParentId).FirstOrDefault();
                    if (parentDocu != null)
                        await UpdateDocuSetParentId(item.ClientId, item.Id, parentDocu.Id);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Re-reads the document by local id rather than reusing an object already loaded, then
        /// saves only the new ParentId; a missing row is ignored.
        /// </summary>
        public async Task UpdateDocuSetParentId(int clientId, int docuId, int parentId)
        {
            try
            {
                var docu = await _dbService.GetItemByLocalIdAsync<Docu>(docuId);
                if (docu != null)
                {
                    docu.ParentId = parentId;
                    await _dbService.UpdateDbEntry(docu);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Fills AddressId on address assignments that still have 0 there, by finding the local
        /// Address with the same GarrilixAddressId. Assignments whose address is not in the local
        /// database stay at 0 and are tried again on the next call.
        /// </summary>
        public async Task UpdateDocuAddressAssigns()
        {
            try
            {
                var allOpenDocus = await _dbService.AttemptAndRetry(() =>
                    database.Table<DocuAddressAssign>().Where(p => p.AddressId == 0).ToListAsync(), 10);
                foreach (var item in allOpenDocus)
                {
                    var address = await _dbService.GetItemByGarrilixIdAsync<Address>(item.GarrilixAddressId);
                    if (address != null)
                        await UpdateDocuAddressAssignmentSetAddressId(item.Id, address.Id);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Re-reads the assignment by its local id before setting AddressId, so a row deleted in
        /// the meantime is skipped rather than written back.
        /// </summary>
        private async Task UpdateDocuAddressAssignmentSetAddressId(int daaId, int addressId)
        {
            try
            {
                var daa = await _dbService.GetItemByLocalIdAsync<DocuAddressAssign>(daaId);
                if (daa != null)
                {
                    daa.AddressId = addressId;
                    await _dbService.UpdateDbEntry(daa);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }
    }
}
