/*
 * Asks a connector server to render delivery notes, proofs of performance and documentation as PDF
 * reports, then downloads each PDF into a local folder. CreatePdfOnServer works through one
 * transfer-stack item: it loads the entity, converts it to its model and calls CreateNewPdf.
 * CreateNewPdf resolves the local id and the server-side GarrilixId, awaiting SyncRequested first
 * when related stack entries are pending, and then calls GetPdfReportUrl. GetPdfReportUrl uploads
 * any signature file, posts a ReportModel to the report API, builds the download URL, writes the
 * PDF to disk and can create an activity. Most failures are logged and returned in result objects
 * rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Helpers;
using NortaTro.Models;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;
using NortaTro.Services.Dialog;
using NortaTro.Services.HttpRequest;
using NortaTro.ViewModels.Base;
using Newtonsoft.Json;

namespace NortaTro.Services.Data.Transfer
{
    /// <summary>
    /// Its constructor hands the log and database services to BaseDataService; the methods below
    /// reach them as _logService and _dbService.
    /// </summary>
    public class TransferCreatePdf : BaseDataService
    {
        IHttpRequestService _httpRequestService { get; }
        IDialogService _dialogService { get; }
        TransferStackDataService _transferStackDataService { get; }

        public TransferCreatePdf(LogService logService, IDbService dbService, IHttpRequestService httpRequestService, IDialogService dialogService, TransferStackDataService transferStackDataService)
            : base(logService, dbService)
        {
            _httpRequestService = httpRequestService;
            _transferStackDataService = transferStackDataService;
            _dialogService = dialogService;
        }

        /// <summary>
        /// The handler returns a Task, so the raiser can await it; CreateNewPdf passes itself as
        /// sender and null as the event args.
        /// </summary>
        public delegate Task AsyncEventHandler(object sender, EventArgs e);
       
        /// <summary>
        /// Raised by CreateNewPdf before it re-reads an entity; awaiting it lets the subscriber's
        /// work finish before the GarrilixId is read from the database again.
        /// </summary>
        public event AsyncEventHandler SyncRequested;


        /// <summary>
        /// CreatePdfOnServer
        /// </summary>
        public async Task CreatePdfOnServer(TransferStackModel item, BaseDocumentType documentType)
        {
            // Any exception is logged and swallowed, so the transfer-stack item is not deleted and
            // stays on the stack.
            try
            {
                // If no branch fills these two values, ErrorMessage is left at its default and
                // path stays empty. File.Exists("") is false, so an unknown type or a missing
                // entity reaches the log call below.
                DocumentFileModel documentFile = new DocumentFileModel();
                string path = string.Empty;

                if (documentType == BaseDocumentType.DeliveryNote)
                {
                    // item.ObjectId holds the local id of the document, not its GarrilixId.
                    DeliveryNote delNote = await _dbService.GetItemByLocalIdAsync<DeliveryNote>(item.ObjectId);
                    if (delNote != null)
                    {
                        DeliveryNoteModel delNoteModel = await new DeliveryNoteModel().ConvertFromEntity(delNote);
                        // The order is looked up by its server id because the report path is built
                        // from both the note's and the order's document numbers.
                        Order order = await _dbService.GetItemByGarrilixIdAsync<Order>(delNote.GarrilixOrderId);
                        if (order != null && delNoteModel != null)
                        {
                            // This path is only used to check, after CreateNewPdf, that the PDF
                            // really landed on disk.
                            path = ReportHelper.GetFullReportPath(delNote.DocumentNumber, order.DocumentNumber, documentType);

                            // automCreation is true, so no alert dialogs appear during this
                            // background run; an activity is still requested.
                            documentFile = await CreateNewPdf<DeliveryNoteModel>(delNoteModel, true, true);
                        }
                    }
                }
                else if (documentType == BaseDocumentType.ProofOfPerformance)
                {
                    ProofOfPerformance pop = await _dbService.GetItemByLocalIdAsync<ProofOfPerformance>(item.ObjectId);
                    if (pop != null)
                    {
                        ProofOfPerformanceModel popModel = await new ProofOfPerformanceModel().ConvertFromEntity(pop);
                        Order order = await _dbService.GetItemByGarrilixIdAsync<Order>(pop.GarrilixOrderId);
                        if (order != null)
                        {
                            path = ReportHelper.GetFullReportPath(pop.DocumentNumber, order.DocumentNumber, documentType);

                            documentFile = await CreateNewPdf<ProofOfPerformanceModel>(popModel, true, true);
                        }
                    }

                }

                // Both conditions must hold before the stack item is removed: an empty error
                // message and an existing file at the expected path.
                if (string.IsNullOrEmpty(documentFile.ErrorMessage) && File.Exists(path))
                {
                    await _transferStackDataService.DeleteTransferStackItem(item);
                    return;
                }

                // The log entry notes the document type and local id, so a failed item can be
                // traced while it remains on the stack.
                await _logService.WriteLogAsync(documentFile.ErrorMessage, $"BaseDocumentType: {documentType} - BaseDocumentId: {item.ObjectId}", Enums.LogLevel.Info);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// CreateNewPdf
        /// </summary>
        public async Task<DocumentFileModel> CreateNewPdf<T>(T documentObj, bool createActivity, bool automCreation = false, bool isEmailAttachment = false) where T : IModelForActivity
        {
            // A garrilixId of 0 means the document has no known server id yet; id is the local
            // database id.
            int garrilixId = 0;
            int id = 0;
            BaseDocumentType type = default(BaseDocumentType);

            // This object is returned in every case, including after exceptions; callers only see
            // the fields filled before a failure.
            DocumentFileModel documentFile = new DocumentFileModel();

            try
            {

                // The types of all pending stack entries are read once, so each branch can check
                // whether unsent changes to its document kind exist.
                List<TransferStackType> stackTypes = (await _transferStackDataService.GetTransferStackData()).Select(i => i.Type).ToList();

                if (documentObj is DeliveryNoteModel)
                {
                    var dm = documentObj as DeliveryNoteModel;
                    garrilixId = dm.GarrilixId;
                    id = dm.Id;
                    type = BaseDocumentType.DeliveryNote;

                    // Pending inserts or updates for delivery notes or their positions mean the
                    // server copy may be missing or stale. A sync is requested, then the entity is
                    // re-read so its newly assigned GarrilixId is used.
                    if (stackTypes.Contains(TransferStackType.InsertDeliveryNote) || stackTypes.Contains(TransferStackType.InsertDeliveryNotePosition) ||
                        stackTypes.Contains(TransferStackType.UpdateDeliveryNote) || stackTypes.Contains(TransferStackType.UpdateDeliveryNotePosition))
                    {
                        await SyncRequested?.Invoke(this, null);

                        DeliveryNote item = await _dbService.GetItemByLocalIdAsync<DeliveryNote>(id);
                        if (item != null)
                        {
                            garrilixId = item.GarrilixId;
                        }
                    }

                    // This fallback covers a model carrying 0 when no sync was needed. For
                    // example, a model GarrilixId of 0 with a stored row holding 512 yields 512.
                    if (garrilixId == 0)
                    {
                        DeliveryNote item = await _dbService.GetItemByLocalIdAsync<DeliveryNote>(id);
                        if (item != null)
                        {
                            garrilixId = item.GarrilixId;
                        }
                    }
                }
                else if (documentObj is ProofOfPerformanceModel)
                {
                    var pm = documentObj as ProofOfPerformanceModel;
                    garrilixId = pm.GarrilixId;
                    id = pm.Id;
                    type = BaseDocumentType.ProofOfPerformance;

                    // This is the same rule as for delivery notes, widened to checklist
                    // assignments of the proof of performance.
                    if (stackTypes.Contains(TransferStackType.InsertProofOfPerformance) || stackTypes.Contains(TransferStackType.UpdateProofOfPerformance) ||
                        stackTypes.Contains(TransferStackType.InsertProofOfPerformancePosition) || stackTypes.Contains(TransferStackType.UpdateProofOfPerformancePosition) ||
                        stackTypes.Contains(TransferStackType.InsertProofOfPerformanceChecklistAssign) || stackTypes.Contains(TransferStackType.UpdateProofOfPerformanceChecklistAssign))
                    {
                        await SyncRequested?.Invoke(this, null);

                        ProofOfPerformance item = await _dbService.GetItemByLocalIdAsync<ProofOfPerformance>(id);
                        if (item != null)
                        {
                            garrilixId = item.GarrilixId;
                        }
                    }

                    if (garrilixId == 0)
                    {
                        ProofOfPerformance item = await _dbService.GetItemByLocalIdAsync<ProofOfPerformance>(id);
                        if (item != null)
                        {
                            garrilixId = item.GarrilixId;
                        }
                    }
                }
                else if (documentObj is DocuListModel)
                {
                    var d = documentObj as DocuListModel;
                    garrilixId = d.GarrilixId;
                    id = d.Id;
                    type = BaseDocumentType.Documentation;

                    // For documentation, pending deletes of the document, its assignments or its
                    // files also trigger a sync.
                    if (stackTypes.Contains(TransferStackType.InsertDocu) || stackTypes.Contains(TransferStackType.InsertDocuAddressAssign) || stackTypes.Contains(TransferStackType.InsertDocuAttributeAssign) ||
                        stackTypes.Contains(TransferStackType.InsertDocuFile) || stackTypes.Contains(TransferStackType.UpdateDocu) || stackTypes.Contains(TransferStackType.UpdateDocuAddressAssign) ||
                        stackTypes.Contains(TransferStackType.UpdateDocuFile) || stackTypes.Contains(TransferStackType.DeleteDocu) || stackTypes.Contains(TransferStackType.DeleteDocuAddressAssign) ||
                        stackTypes.Contains(TransferStackType.DeleteDocuAttributeAssign) || stackTypes.Contains(TransferStackType.DeleteDocuFile))
                    {
                        await SyncRequested?.Invoke(this, null);

                        Docu item = await _dbService.GetItemByLocalIdAsync<Docu>(id);
                        if (item != null)
                        {
                            garrilixId = item.GarrilixId;
                        }
                    }

                    if (garrilixId == 0)
                    {
                        Docu item = await _dbService.GetItemByLocalIdAsync<Docu>(id);
                        if (item != null)
                        {
                            garrilixId = item.GarrilixId;
                        }
                    }
                }

                // Both ids must be positive; otherwise the document is treated as not yet on the
                // server and no report is requested.
                if (id > 0 && garrilixId > 0)
                {
                    TransferResult transferResult = await GetPdfReportUrl(id, garrilixId, type, createActivity, isEmailAttachment);

                    // Filename receives the download URL, not the local path. The local path comes
                    // back in transferResult.FileName and is only tested below.
                    documentFile.Filename = transferResult.PdfUrl;
                    documentFile.GarrilixFileName = transferResult.DocumentReportName;
                    documentFile.DocumentReportSize = transferResult.DocumentReportSize;
                    documentFile.ErrorMessage = transferResult.ErrorString;

                    // ClientId and the ids are set only when the report succeeded and a local file
                    // name was returned.
                    if (transferResult.Success)
                    {
                        if (!string.IsNullOrEmpty(transferResult.FileName))
                        {
                            documentFile.ClientId = _clientId;
                            documentFile.DocuId = id;
                            documentFile.GarrilixDocuId = garrilixId;
                        }
                    }
                    else if (!automCreation)
                    {
                        // Alerts appear only for interactive calls; automatic runs rely on the
                        // returned ErrorMessage instead.
                        await _dialogService.ShowAlertAsync("PDF konnte nicht erstellt werden.", "PDF erstellen", "OK");
                    }
                }
                else
                {
                    if (!automCreation)
                    {
                        // This alert covers the case where the local or server id could not be
                        // resolved.
                        await _dialogService.ShowAlertAsync("Beleg konnte nicht übertragen werden.", "PDF erstellen", "OK");
                    }
                }
            }
            catch (Exception ex)
            {
                // After an exception, documentFile keeps whatever was set before it.
                await _logService.WriteLogAsync(ex);
            }

            return documentFile;
        }

        /// <summary>
        /// GetPdfReportUrl
        /// </summary>
        public async Task<TransferResult> GetPdfReportUrl(int id, int garrilixId, BaseDocumentType type, bool createActivity, bool isMailAttachment)
        {
            // The finally block logs the elapsed time on every exit, including the early return
            // after a failed signature upload.
            DateTime startTime = DateTime.Now;
            var result = new TransferResult();
            Order order = null;

            try
            {
                if (id > 0)
                {
                    // A mail attachment is requested as a non-temporary file; every other report
                    // is flagged as temporary.
                    ReportModel model = new ReportModel { IsTempFile = !isMailAttachment, IsMailAttachment = isMailAttachment};

                    model.BaseDocumentType = type;

                    Docu docu = null;
                    DeliveryNote delNote = null;
                    ProofOfPerformance pop = null;

                    // If the entity is not found, the model keeps its default ClientId. The server
                    // call below is then skipped, and the result comes back with Success false and
                    // no error string.
                    if (type == BaseDocumentType.DeliveryNote)
                    {
                        delNote = await _dbService.GetItemByLocalIdAsync<DeliveryNote>(id);

                        if (delNote != null)
                        {
                            model.ClientId = delNote.ClientId;
                            // Each document type uses a fixed report template name, which is sent
                            // to the server in ReportName.
                            model.ReportName = "ClientDeliveryNote.trdp";
                            model.DocumentGarrilixId = garrilixId;
                            model.OrderGarrilixId = delNote.GarrilixOrderId;
                            model.FileName = ReportHelper.GetReportFileName(delNote.DocumentNumber, type);
                            // This is the local signature name based on the local id; for delivery
                            // notes and proofs it is later swapped for the server-side name.
                            model.SignatureFilePath = SignatureFileNameHelper.GetLocalSignatureFileName(delNote.Id, type);
                            model.DocumentNumber = delNote.DocumentNumber;
                        }
                    }
                    else if (type == BaseDocumentType.ProofOfPerformance)
                    {
                        pop = await _dbService.GetItemByLocalIdAsync<ProofOfPerformance>(id);

                        if (pop != null)
                        {
                            model.ClientId = pop.ClientId;
                            model.ReportName = "ClientProofOfPerformance.trdp";
                            model.DocumentGarrilixId = garrilixId;
                            model.OrderGarrilixId = pop.GarrilixOrderId;
                            model.FileName = ReportHelper.GetReportFileName(pop.DocumentNumber, type);
                            model.SignatureFilePath = SignatureFileNameHelper.GetLocalSignatureFileName(pop.Id, type);
                            model.DocumentNumber = pop.DocumentNumber;
                        }
                    }
                    else if (type == BaseDocumentType.Documentation)
                    {
                        docu = await _dbService.GetItemByLocalIdAsync<Docu>(id);

                        if (docu != null)
                        {
                            // Documentation loads its order here because its report file name is
                            // built from both the docu and the order.
                            order = await _dbService.GetItemByGarrilixIdAsync<Order>(docu.GarrilixOrderId);

                            model.ClientId = docu.ClientId;
                            model.ReportName = "ClientDocu.trdp";
                            model.DocumentGarrilixId = garrilixId; // GarrilixDocuId
                            model.OrderGarrilixId = docu.GarrilixOrderId;
                            model.FileName = ReportHelper.GetReportFileName(string.Empty, type, docu, order);
                            // Documentation has no signature. With an empty name, the combined
                            // signature path is the folder itself, which File.Exists reports as
                            // false.
                            model.SignatureFilePath = "";
                            model.DocumentNumber = docu.Number;
                        }
                    }

                    string localDocumentFilePath = string.Empty;

                    // For delivery notes and proofs, the order is loaded here via the
                    // OrderGarrilixId just set on the model.
                    if (order == null)
                    {
                        order = await _dbService.GetItemByGarrilixIdAsync<Order>(model.OrderGarrilixId);
                    }

                    // A missing order is only logged; the local path is then built with a null
                    // order number.
                    if (order == null)
                    {
                        await _logService.WriteLogAsync("Auftrag konnte nicht geladen werden: " + model.OrderGarrilixId, "");
                    }

                    localDocumentFilePath = ReportHelper.GetLocalReportFilePath(model.DocumentNumber, order?.DocumentNumber, type);

                    string localSignatureFileName = Path.Combine(localDocumentFilePath, model.SignatureFilePath);

                    FileUploadResult signatureResult = null;

                    // The signature is first looked for directly in the document folder. If it is
                    // absent there, a subfolder named after the document number is tried, e.g.
                    // dir/sig.png then dir/<DocumentNumber>/sig.png.
                    if (File.Exists(localSignatureFileName))
                    {
                        signatureResult = await TransferSignatureFile(_clientId, localSignatureFileName, model.BaseDocumentType, garrilixId);
                    }
                    else
                    {
                        string movedSignatureFileName = Path.Combine(Path.GetDirectoryName(localSignatureFileName), model.DocumentNumber, Path.GetFileName(localSignatureFileName));

                        if (File.Exists(movedSignatureFileName))
                        {
                            signatureResult = await TransferSignatureFile(_clientId, movedSignatureFileName, model.BaseDocumentType, garrilixId);
                        }
                    }

                    // A failed upload aborts the report, with a fallback message when the upload
                    // gave none; a missing signature file (null result) does not.
                    if (signatureResult != null && !signatureResult.Success)
                    {
                        result.ErrorString = signatureResult.ErrorMessage ?? "Unterschrift konnte nicht übertragen werden.";
                        await _logService.WriteLogAsync(result.ErrorString, localSignatureFileName);
                        return result;
                    }

                    // ClientId stays 0 when no entity was loaded, so no report request is sent in
                    // that case.
                    if (model.ClientId > 0)
                    {                       
                        // The server is told the signature's server-side name, derived from the
                        // document's GarrilixId, matching the name PostSignatureFile uploaded it
                        // under.
                        if (model.BaseDocumentType == BaseDocumentType.DeliveryNote)
                        {
                            model.SignatureFilePath = SignatureFileNameHelper.GetGarrilixSignatureFileName(model.DocumentGarrilixId, type);
                        }
                        else if (model.BaseDocumentType == BaseDocumentType.ProofOfPerformance)
                        {
                            model.SignatureFilePath = SignatureFileNameHelper.GetGarrilixSignatureFileName(model.DocumentGarrilixId, type);
                        }

                        TransferResult transferResult = await PostDocuReportUrl(model);

                        string documentReportUrl = transferResult.DocumentReportUrl;
                        string serverFilename = transferResult.DocumentReportName;

                        // An empty report URL means the server call failed; the error is logged
                        // and handed back unchanged.
                        if (!string.IsNullOrEmpty(documentReportUrl))
                        {
                            // The URL path starts at the first case-insensitive "content" in the
                            // returned path. For example, a server path ending in
                            // \Content\Reports\a.pdf becomes <connector>/Content/Reports/a.pdf
                            // once backslashes are turned into slashes.
                            int contentIndex = documentReportUrl.ToLower().IndexOf("content");
                            string pdfUrlPath = transferResult.DocumentReportUrl.Substring(contentIndex, documentReportUrl.Length - contentIndex);
                            string baseAddress = _httpRequestService.GarrilixConnectorUrl;
                            pdfUrlPath = pdfUrlPath.Replace('\\', '/');

                            result.PdfUrl = baseAddress + "/" + pdfUrlPath;
                            result.DocumentReportSize = transferResult.DocumentReportSize;
                            result.DocumentReportName = transferResult.DocumentReportName;

                            // This is the local destination of the downloaded PDF; the error-free
                            // result reports it in FileName.
                            string path = ReportHelper.GetFullReportPath(model.DocumentNumber, order?.DocumentNumber, type, docu, order);
                          
                            // Directory.CreateDirectory also creates any missing parent folders,
                            // so the write below finds its folder.
                            if (!Directory.Exists(localDocumentFilePath))
                            {
                                Directory.CreateDirectory(localDocumentFilePath);
                            }
                          
                            // The downloaded stream is copied to disk and then disposed by the
                            // using block. IO errors from CopyStream are rethrown and land in this
                            // method's catch.
                            using (Stream pdfStream = DownloadPdfStream(result.PdfUrl))
                            {                          
                                await CopyStream(pdfStream, path);                           
                            }

                            // The activity service is resolved only when needed, and each activity
                            // receives the entity that matches the document type.
                            if (createActivity)
                            {
                                var activityDataService = ViewModelLocator.Resolve<ActivityDataService>();

                                if (model.BaseDocumentType == BaseDocumentType.DeliveryNote)
                                {
                                    await activityDataService.CreateActivity(model.DocumentGarrilixId, result.PdfUrl, delNote, serverFilename);
                                }
                                else if (model.BaseDocumentType == BaseDocumentType.ProofOfPerformance)
                                {
                                    await activityDataService.CreateActivity(model.DocumentGarrilixId, result.PdfUrl, pop, serverFilename);
                                }
                                else if (model.BaseDocumentType == BaseDocumentType.Documentation)
                                {
                                    await activityDataService.CreateActivity(model.DocumentGarrilixId, result.PdfUrl, docu, serverFilename);
                                }
                            }

                            // Success is set only after the PDF has been written locally.
                            result.FileName = path;
                            result.ErrorString = string.Empty;
                            result.Success = true;
                        }
                        else
                        {
                            await _logService.WriteLogAsync(transferResult.ErrorString, serverFilename);
                            result.ErrorString = transferResult.ErrorString;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
            finally
            {
                await _logService.WriteLogAsync("Duration", "", Enums.LogLevel.Debug, DateTime.Now - startTime);
            }

            return result;
        }

        /// <summary>
        /// A thin wrapper around PostSignatureFile. An exception here, for example from an invalid
        /// path in FileInfo, yields Success false with no ErrorMessage, so GetPdfReportUrl falls
        /// back to its generic message.
        /// </summary>
        public async Task<FileUploadResult> TransferSignatureFile(int clientId, string file, BaseDocumentType documentType, int documentGarrilixId)
        {
            try
            {
                FileInfo fileInfo = new FileInfo(file);

                var result = await PostSignatureFile(clientId, fileInfo, documentType, documentGarrilixId);

                return result;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                return new FileUploadResult { Success = false };
            }
        }

        /// <summary>
        /// Uploads one file as multipart form data to the connector's file-upload API using a
        /// bearer token.
        /// </summary>
        private async Task<FileUploadResult> PostSignatureFile(int clientId, FileInfo fileInfo, BaseDocumentType documentType, int documentGarrilixId)
        {
            FileUploadResult uploadResult = new FileUploadResult();

            try
            {
                string baseAddress = _httpRequestService.GarrilixConnectorUrl;

                string accessToken = await _httpRequestService.GetAccessToken();

                HttpClient httpClient = new HttpClient();
                httpClient.BaseAddress = new Uri(baseAddress);
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                MultipartFormDataContent form = new MultipartFormDataContent();

                FileInfo file = fileInfo;

                string apiUrl = "/api/FileUpload";
               
                string fileParameterName;

                // Delivery notes and proofs are uploaded under their server-side signature name;
                // any other type uses the local file name with special characters removed.
                if (documentType == BaseDocumentType.DeliveryNote)
                {
                    fileParameterName = SignatureFileNameHelper.GetGarrilixSignatureFileName(documentGarrilixId, documentType);
                }
                else if (documentType == BaseDocumentType.ProofOfPerformance)
                {
                    fileParameterName = SignatureFileNameHelper.GetGarrilixSignatureFileName(documentGarrilixId, documentType);
                }
                else
                {
                    fileParameterName = StringHelper.RemoveSpecialCharacters(file.Name);
                }

                // The file goes in the form field "FileParam", and fileParameterName becomes the
                // uploaded file name.
                form.Add(new StreamContent(file.OpenRead()), "FileParam", fileParameterName);

                // This sets the allowed TLS versions for the whole process, not only for this
                // client.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                HttpResponseMessage response = await httpClient.PostAsync(apiUrl, form);

                // Only HTTP 200 counts as delivered; any other status produces an error message
                // that includes the status code.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var result = JsonConvert.DeserializeObject<FileUploadResult>(await response.Content.ReadAsStringAsync());

                    // The server can report a failure inside a 200 response, so the body's
                    // ErrorMessage is checked as well.
                    if (!string.IsNullOrEmpty(result.ErrorMessage))
                    {
                        uploadResult.Success = false;
                        uploadResult.ErrorMessage = result.ErrorMessage;
                    }
                    else
                    {
                        uploadResult.FileName = result.FileName;
                        uploadResult.Success = true;
                        // The server's LocalFilePath is kept as ServerFilePath for the caller.
                        uploadResult.ServerFilePath = result.LocalFilePath;
                    }
                }
                else
                {
                    uploadResult.Success = false;
                    uploadResult.ErrorMessage = "Dateiübertragung nicht erfolgreich \n" + response.StatusCode;
                }

                httpClient.Dispose();
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }

            return uploadResult;
        }

        /// <summary>
        /// FileMode.Create overwrites an existing file at destPath, and the copy runs
        /// synchronously. IO failures show an alert and are rethrown to the caller.
        /// </summary>
        public async Task CopyStream(Stream stream, string destPath)
        {
            try
            {
                using (var fileStream = new FileStream(destPath, FileMode.Create, FileAccess.Write))
                {
                    stream.CopyTo(fileStream);
                }
            }
            catch (IOException) // General IO exception
            {
                await _dialogService.ShowAlertAsync("Datei kann nicht lokal gespeichert werden. Evt. wird die Datei von einem anderen Prozess verwendet.", "Fehler", "OK");
                throw;
            }

        }

        /// <summary>
        /// Opens a readable stream on the URL with WebClient; the caller owns and disposes it. On
        /// an error the exception is logged and null is returned.
        /// </summary>
        private Stream DownloadPdfStream(string URL)
        {
            try
            {
                WebClient webClient = new WebClient();

                Uri uri = new Uri(URL);

                Stream fStream = webClient.OpenRead(uri);

                return fStream;
            }
            catch (Exception ex)
            {
                _logService.WriteLog(ex);
                
                return null;
            }

        }

        /// <summary>
        /// Sends the report request as JSON and reads a ReportModel back. Success is true only for
        /// HTTP 200 with an empty ErrorMessage, in which case the URL, size and server report name
        /// are filled.
        /// </summary>
        private async Task<TransferResult> PostDocuReportUrl(ReportModel model)
        {
            TransferResult transferResult = new TransferResult();
            transferResult.Success = false;

            DateTime startTime = DateTime.Now;

            try
            {
                string baseAddress = _httpRequestService.GarrilixConnectorUrl;

                // Passing true to HttpClient means the handler is disposed together with the
                // client when the using block ends.
                HttpClientHandler handler = new HttpClientHandler();

                using (HttpClient httpClient = new HttpClient(handler, true))
                {
                    httpClient.BaseAddress = new Uri(baseAddress);

                    string accessToken = await _httpRequestService.GetAccessToken();

                    // With an empty token, no request is sent. Success stays false and ErrorString
                    // stays unset, so the caller sees an empty report URL.
                    if (accessToken != string.Empty)
                    {
                        httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                        string apiUrl = "/api/apireport";

                        string connectorObj = JsonConvert.SerializeObject(model);

                        ByteArrayContent byteContent = new ByteArrayContent(Encoding.UTF8.GetBytes(connectorObj));
                        byteContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");


                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                        HttpResponseMessage response = await httpClient.PostAsync(apiUrl, byteContent);

                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            // The reply reuses the ReportModel shape, with UrlPath, PdfFileSize
                            // and DestReportName filled by the server.
                            var result = JsonConvert.DeserializeObject<ReportModel>(await response.Content.ReadAsStringAsync());

                            if (string.IsNullOrEmpty(result.ErrorMessage))
                            {
                                transferResult.DocumentReportUrl = result.UrlPath;
                                transferResult.DocumentReportSize = result.PdfFileSize;
                                transferResult.DocumentReportName = result.DestReportName;
                                transferResult.Success = true;
                                transferResult.ErrorString = result.ErrorMessage;
                            }
                            else
                            {
                                transferResult.ErrorString = result.ErrorMessage;
                                await _logService.WriteLogAsync(result.ErrorMessage, null);
                            }
                        }
                        else
                        {
                            transferResult.ErrorString = "Übertragung nicht erfolgreich \n" + response.StatusCode;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
            finally
            {
                // The elapsed time is logged at Debug level on every exit, including after an
                // exception.
                await _logService.WriteLogAsync("Duration", "", Enums.LogLevel.Debug, DateTime.Now - startTime);
            }

            return transferResult;
        }
    }
}
