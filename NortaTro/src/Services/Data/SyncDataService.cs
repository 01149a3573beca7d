/*
 * Pushes queued local changes, held as transfer stack entries, to the server in one pass and
 * reports a combined result. SyncToGarrilixMobile is started directly or by two events wired in
 * the constructor, and a static busy flag on App lets only one pass run at a time. Each pass can
 * first save staff local settings, then reads the stack and moves the PDF creation entries to the
 * end. It then hands each entry, in order, to the transfer helper for its type. The outcome is
 * folded into one TransferResult, and the call's duration is logged.
 */
using NortaTro.Enums;
using NortaTro.Models;
using NortaTro.Services.Dialog;
using NortaTro.Services.HttpRequest;
using NortaTro.Services.Data.Transfer;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using NortaTro.Services.Database;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace NortaTro.Services.Data
{
    public partial class SyncDataService : BaseDataService
    {
        /// <summary>
        /// Raised by OnLogoutRequested with this service as sender and empty event args.
        /// </summary>
        public event EventHandler LogoutRequest;

        /// <summary>
        /// These get-only properties can be set only in the constructor, so the dependencies stay
        /// fixed for the life of the service.
        /// </summary>
        private IHttpRequestService _httpRequestService { get; }
        private IDialogService _dialogService { get; }
        private StaffDataService _staffDataService { get; }
        private SettingDataService _settingsDataService { get; }
        private TransferStackDataService _transferStackDataService { get; }
        private StaffLocalSettingDataService _staffLocalSettingDataService { get; }
        /// <summary>
        /// Transfer helpers: the switch in SyncToGarrilixMobile picks one of them by stack entry
        /// type, and some helpers serve several types through different methods.
        /// </summary>
        private TransferDeliveryNote _transferDeliveryNote { get; }
        private TransferProofOfPerformance _transferProofOfPerformance { get; }
        private TransferWage _transferWage { get; }
        private TransferAppointment _transferAppointment { get; }
        private TransferStaffLocation _transferStaffLocation { get; }
        private TransferEmail _transferEmail { get; }
        private TransferStaffLocalSetting _transferStaffLocalSetting { get; }
        private TransferDocu _transferDocu { get; }
        private TransferStaff _transferStaff { get; }
        private TransferOrder _transferOrder { get; }
        private TransferOrderPartialGroup _transferOrderPartialGroup { get; }
        private TransferActivity _transferActivity { get; }
        private TransferCreatePdf _transferCreatePdf { get; }

        /// <summary>
        /// Data services. _emailDataService is also one of the two event sources that trigger a
        /// push.
        /// </summary>
        private DocuDataService _docuDataService { get; }
        private ProofOfPerformanceDataService _proofOfPerformanceDataService { get; }
        private OrderDataService _orderDataService { get; }
        private WageAccountDataService _wageAccountDataService { get; }
        private DeliveryNoteDataService _delNoteDataService { get; }
        private EmailDataService _emailDataService { get; }
        /// <summary>
        /// Passes the log and database services to the base class and stores the rest. It then
        /// subscribes to the two sync events, so each instance adds its own handlers to those
        /// services.
        /// </summary>
        public SyncDataService(LogService logService, IDbService dbService, IHttpRequestService httpRequestService, IDialogService dialogService, StaffDataService staffDataService, SettingDataService settingDataService, TransferStackDataService transferStackDataService, StaffLocalSettingDataService staffLocalSettingDataService, TransferDeliveryNote transferDeliveryNote, TransferProofOfPerformance transferProofOfPerformance, TransferWage transferWage, TransferAppointment transferAppointment, TransferStaffLocation transferStaffLocation, TransferEmail transferEmail, TransferStaffLocalSetting transferStaffLocalSetting, TransferDocu transferDocu, TransferStaff transferStaff, TransferOrder transferOrder, TransferOrderPartialGroup transferOrderPartialGroup, TransferActivity transferActivity, TransferCreatePdf transferCreatePdf, DocuDataService docuDataService, ProofOfPerformanceDataService proofOfPerformanceDataService, OrderDataService orderDataService, WageAccountDataService wageAccountDataService, DeliveryNoteDataService deliveryNoteDataService, EmailDataService emailDataService)
            : base(logService, dbService)
        {
            _httpRequestService = httpRequestService;
            _staffDataService = staffDataService;
            _settingsDataService = settingDataService;
            _transferStackDataService = transferStackDataService;
            _staffLocalSettingDataService = staffLocalSettingDataService;
            _transferDeliveryNote = transferDeliveryNote;
            _transferProofOfPerformance = transferProofOfPerformance;
            _transferWage = transferWage;
            _transferAppointment = transferAppointment;
            _transferStaffLocation = transferStaffLocation;
            _transferEmail = transferEmail;
            _transferStaffLocalSetting = transferStaffLocalSetting;
            _transferDocu = transferDocu;
            _transferStaff = transferStaff;
            _transferOrder = transferOrder;
            _transferOrderPartialGroup = transferOrderPartialGroup;
            _transferActivity = transferActivity;
            _transferCreatePdf = transferCreatePdf;
            _dialogService = dialogService;
            _docuDataService = docuDataService;
            _proofOfPerformanceDataService = proofOfPerformanceDataService;
            _orderDataService = orderDataService;
            _wageAccountDataService = wageAccountDataService;
            _delNoteDataService = deliveryNoteDataService;
            _emailDataService = emailDataService;

            // Both events start a full push. Because of the busy flag, a request that arrives
            // while a push is running is dropped and not queued. These handlers are async void
            // lambdas, so an exception thrown outside the try block in SyncToGarrilixMobile is not
            // observed by the event source.
            _transferCreatePdf.SyncRequested += async (s, e) => { await SyncToGarrilixMobile(); };
            _emailDataService.SyncRequested += async (s, e) => { await SyncToGarrilixMobile(); };
        }

        /// <summary>
        /// The null-conditional call makes this a no-op when nothing has subscribed to
        /// LogoutRequest.
        /// </summary>
        void OnLogoutRequested()
        {
            LogoutRequest?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Synct Push von Änderungen
        /// </summary>
        public async Task<TransferResult> SyncToGarrilixMobile([CallerFilePath] string fileName = "", [CallerMemberName] string caller = "", bool saveStaffLocalSettings = true)
        {
            // The start time is taken before the busy check, so the duration logged at the end
            // also covers calls that did nothing. The caller file path and member name parameters
            // are filled in at each call site and are used only for the debug log entry.
            DateTime startTime = DateTime.Now;
            // Stays 0 when a pass is already running, or when an exception occurs before the stack
            // has been read and counted.
            int stackDataCount = 0;

            // When a pass is already running, this fresh instance is returned untouched, without
            // its Success being set by this method.
            TransferResult transferResult = new TransferResult();

            await _logService.WriteLogAsync("Caller: " + caller, LogService.GenerateClassname(fileName), LogLevel.Debug);

            // App.SyncToIsBusy is shared across the app. While it is set, a call skips all work
            // and only writes the two log entries.
            if (!App.SyncToIsBusy)
            {
                try
                {
                    // The flag is set inside the try block, so the finally block clears it again
                    // even when a step throws.
                    App.SyncToIsBusy = true;

                    //
                    // Setting LocalSetting
                    //
                    if (saveStaffLocalSettings)
                    {
                        // Runs before the stack is read. Callers pass false to skip this step.
                        await _staffLocalSettingDataService.SaveStaffLocalSettings();
                    }

                    //
                    // TransferData holen
                    //
                    List<TransferStackModel> stackData = await _transferStackDataService.GetTransferStackData();
                    // This query is deferred, but it was built over the original list object, so
                    // replacing stackData on the next line does not change what it yields when
                    // AddRange runs it.
                    var delNoteData = stackData.Where(i => i.Type == TransferStackType.CreatePdfToDelNote || i.Type == TransferStackType.CreatePdfToPoP);
                    // Keeps every entry that is not PDF creation, in its original order.
                    stackData = new List<TransferStackModel>(stackData.Where(i => i.Type != TransferStackType.CreatePdfToDelNote && i.Type != TransferStackType.CreatePdfToPoP));
                    // Moves the PDF entries to the end with their relative order kept. For
                    // example, [PdfDelNote A, InsertDeliveryNote B, UpdateDocu C, PdfPoP D]
                    // becomes [B, C, A, D], so PDF creation runs after all other entries of the
                    // same pass.
                    stackData.AddRange(delNoteData);
                    stackDataCount = stackData.Count;
                    // An empty stack counts as success, and no transfer helper is called.
                    if (stackData.Count == 0)
                    {
                        transferResult.Success = true;
                    }
                    else
                    {
                        // Entries are processed in order and the first failed result returned by a
                        // handler is kept, so a later success does not hide it. A failed entry does
                        // not stop the loop; only an exception does, and it ends the pass for all
                        // remaining entries.
                        transferResult.Success = true;
                        foreach (TransferStackModel stack in stackData)
                        {
                            // The result from before this entry is kept aside. For example, if
                            // entry 1 returns Success false and entry 2 returns a success,
                            // transferResult first becomes entry 2's result and is then set back
                            // to entry 1's failed one.
                            TransferResult previousResult = transferResult;
                            // An entry whose type matches no case is passed over without any
                            // action, and the running result is left as it was.
                            switch (stack.Type)
                            {
                                //
                                // DeliveryNote
                                //
                                case TransferStackType.InsertDeliveryNote:
                                case TransferStackType.UpdateDeliveryNote:
                                    transferResult = await _transferDeliveryNote.Transfer(stack);
                                    break;
                                //
                                // DeliveryNote Position
                                //
                                case TransferStackType.InsertDeliveryNotePosition:
                                case TransferStackType.UpdateDeliveryNotePosition:
                                    transferResult = await _transferDeliveryNote.TransferPosition(stack);
                                    break;
                                //
                                // PoP
                                //
                                case TransferStackType.InsertProofOfPerformance:
                                case TransferStackType.UpdateProofOfPerformance:
                                    transferResult = await _transferProofOfPerformance.Transfer(stack);
                                    break;
                                //
                                // PoP Position
                                //
                                case TransferStackType.InsertProofOfPerformancePosition:
                                case TransferStackType.UpdateProofOfPerformancePosition:
                                    transferResult = await _transferProofOfPerformance.TransferPosition(stack);
                                    break;
                                //
                                // Wage
                                //
                                case TransferStackType.InsertWage:
                                case TransferStackType.UpdateWage:
                                    transferResult = await _transferWage.Transfer(stack);
                                    break;
                                //
                                // Appointment
                                //
                                case TransferStackType.UpdateAppointment:
                                    transferResult = await _transferAppointment.Transfer(stack);
                                    break;
                                //
                                // Appointment Staff Assign
                                //
                                case TransferStackType.UpdateAppointmentStaffAssign:
                                    transferResult = await _transferAppointment.TransferAppointmentStaffAssign(stack);
                                    break;
                                //
                                // Checklist Assign
                                //
                                case TransferStackType.InsertProofOfPerformanceChecklistAssign:
                                case TransferStackType.UpdateProofOfPerformanceChecklistAssign:
                                    transferResult = await _transferProofOfPerformance.TransferChecklistAssign(stack);
                                    break;
                                //
                                // Activity
                                //
                                case TransferStackType.InsertActivity:
                                    transferResult = await _transferActivity.Transfer(stack);
                                    break;
                                //
                                // Staff
                                //
                                case TransferStackType.UpdateStaff:
                                    transferResult = await _transferStaff.Transfer(stack);
                                    break;
                                //
                                // StaffLocation
                                //
                                case TransferStackType.InsertStaffLocation:
                                    transferResult = await _transferStaffLocation.Transfer(stack);
                                    break;
                                //
                                // Email
                                //
                                case TransferStackType.SendEmail:
                                    transferResult = await _transferEmail.Transfer(stack);
                                    break;
                                //
                                // StaffLocalSetting
                                //
                                case TransferStackType.InsertStaffLocalSetting:
                                case TransferStackType.UpdateStaffLocalSetting:
                                    transferResult = await _transferStaffLocalSetting.Transfer(stack);
                                    break;
                                //
                                // Docu
                                //
                                case TransferStackType.InsertDocu:
                                case TransferStackType.UpdateDocu:
                                    transferResult = await _transferDocu.Transfer(stack);
                                    break;
                                case TransferStackType.DeleteDocu:
                                    // Cases from here on await the helper but discard its result.
                                    // A failed delete, assign, file, PDF or partial group transfer
                                    // therefore does not set the pass to failed; only an exception
                                    // thrown by these calls does.
                                    await _transferDocu.Transfer(stack, true);
                                    break;
                                //
                                // Order Member Assign
                                //
                                case TransferStackType.InsertOrderMemberAssign:
                                case TransferStackType.UpdateOrderMemberAssign:
                                    // Insert and update share one call, and the delete case below
                                    // passes true to the same method.
                                    await _transferOrder.TransferOrderMemberAssign(stack);
                                    break;
                                case TransferStackType.DeleteOrderMemberAssign:
                                    await _transferOrder.TransferOrderMemberAssign(stack, true);
                                    break;
                                //
                                // Docu Address Assign
                                //
                                case TransferStackType.DeleteDocuAddressAssign:
                                    // Delete comes first here, but the order of case labels has no
                                    // effect. The true argument selects the delete path of the
                                    // same method that handles insert and update.
                                    await _transferDocu.TransferDocuAddressAssign(stack, true);
                                    break;
                                case TransferStackType.UpdateDocuAddressAssign:
                                case TransferStackType.InsertDocuAddressAssign:
                                    await _transferDocu.TransferDocuAddressAssign(stack);
                                    break;
                                //
                                // File
                                //
                                case TransferStackType.InsertFile:
                                case TransferStackType.UpdateFile:
                                    // Insert and update of a file share one call, which has no
                                    // delete variant in this switch.
                                    await _transferDocu.TransferFile(stack);
                                    break;
                                //
                                // DocuFile
                                //
                                case TransferStackType.InsertDocuFile:
                                case TransferStackType.UpdateDocuFile:
                                    // DeleteDocuFile below uses the same method with true.
                                    await _transferDocu.TransferDocuFile(stack);
                                    break;
                                case TransferStackType.DeleteDocuFile:
                                    await _transferDocu.TransferDocuFile(stack, true);
                                    break;
                                //
                                // DocuAttributeAssign
                                //
                                case TransferStackType.InsertDocuAttributeAssign:
                                    // Only insert and delete exist for attribute assigns. The
                                    // delete case passes true to the same method.
                                    await _transferDocu.TransferDocuAttributeAssign(stack);
                                    break;
                                case TransferStackType.DeleteDocuAttributeAssign:
                                    await _transferDocu.TransferDocuAttributeAssign(stack, true);
                                    break;
                                //
                                // Create Docu (Pdf)
                                //
                                case TransferStackType.CreatePdfToDelNote:
                                    // Both PDF cases call one method and differ only in the
                                    // document type passed. Because of the reordering above, they
                                    // run last.
                                    await _transferCreatePdf.CreatePdfOnServer(stack, BaseDocumentType.DeliveryNote);
                                    break;
                                case TransferStackType.CreatePdfToPoP:
                                    await _transferCreatePdf.CreatePdfOnServer(stack, BaseDocumentType.ProofOfPerformance);
                                    break;
                                //
                                // DocuChecklistAssign
                                //
                                case TransferStackType.InsertDocuChecklistAssign:
                                case TransferStackType.UpdateDocuChecklistAssign:
                                    // Insert and update share one call. No delete case for
                                    // checklist assigns appears in this switch.
                                    await _transferDocu.TransferDocuChecklistAssign(stack);
                                    break;
                                //
                                // Order PartialGroup
                                //
                                case TransferStackType.InsertOrderPartialGroup:
                                case TransferStackType.UpdateOrderPartialGroup:
                                    // Partial groups and their positions, below, use two methods
                                    // of the same helper.
                                    await _transferOrderPartialGroup.Transfer(stack);
                                    break;
                                //
                                // Order PartialGroupPosition
                                //
                                case TransferStackType.InsertOrderPartialGroupPosition:
                                case TransferStackType.UpdateOrderPartialGroupPosition:
                                    await _transferOrderPartialGroup.TransferPosition(stack);
                                    break;
                                //
                                // Order
                                //
                                case TransferStackType.InsertOrder:
                                    // InsertOrder entries are matched but sent nowhere, so nothing
                                    // is done for them and the result is unchanged.
                                    break;
                            }
                            // Because of the null-conditional, a previous result that is null
                            // counts as not failed.
                            if (previousResult?.Success == false)
                            {
                                transferResult = previousResult;
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    // An exception ends the whole pass. Entries not yet reached are not attempted
                    // in this call.
                    await _logService.WriteLogAsync(ex);
                    transferResult.Success = false;
                    // Joins the message with the full text of the inner exception. With no inner
                    // exception the string ends in a bare newline, for example "Timeout\n". The
                    // object changed here may be the result returned by the last handler.
                    transferResult.ErrorString = ex.Message + "\n" + ex.InnerException?.ToString();
                }
                finally
                {
                    // Clears the flag so the next call, from either event or a direct caller, can
                    // run a pass.
                    App.SyncToIsBusy = false;
                }
            }
            // Logs the entry count and elapsed time. For a skipped call the count is 0 and the
            // time covers only the first log write.
            await _logService.WriteLogAsync("Duration", "stackDataCount: " + stackDataCount, LogLevel.Debug, DateTime.Now - startTime);
            // Returns the result of the first failed entry, the exception outcome, or the last
            // assigned result when nothing failed.
            return transferResult;
        }


    }
}
