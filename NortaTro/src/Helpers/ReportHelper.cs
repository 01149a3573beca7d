/*
 * Builds local storage paths and PDF file names for delivery notes, proofs of performance and
 * documentations, and opens the generated PDFs. Paths nest as local root, client id, order number,
 * then a per-type folder, and documentations get an extra subfolder named after the document
 * number. GetFullReportPath joins the folder from GetLocalReportFilePath with the name from
 * GetReportFileName. CreateAndShowFile has the PDF transfer service create the file and swaps a
 * delivery note's file name for the one the service returns. It then opens the file through
 * OpenPdf if it exists, and otherwise shows an error and writes a log entry.
 */
using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Models;
using NortaTro.Models.Interfaces;
using NortaTro.Services;
using NortaTro.Services.Data;
using NortaTro.Services.Data.Transfer;
using NortaTro.Services.Dialog;
using NortaTro.ViewModels;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NortaTro.Helpers
{
    /// <summary>
	/// Static helper clas for handling reports
	/// </summary>
	internal static class ReportHelper
    {
        public const string DocuReportFileName = "ClientDocu.trdp";
        public const string DelNoteReportFileName = "ClientDeliveryNote.trdp";
        public const string PopReportFileName = "ClientProofOfPerformance.trdp";

        public static string GetFolderPathToOrder(string orderNumber)
        {
            // For example, with client id 7 and order "0001" this gives <local root>/7/0001.
            // IFileHelper must be registered with DependencyService for the lookup to succeed.
            return Path.Combine(DependencyService.Get<IFileHelper>().GetLocalPath(), App.clientId.ToString(), orderNumber);
        }

        public static string GetLocalReportFilePath(string documentNumber, string orderNumber, BaseDocumentType documentType)
        {
            var folderName = string.Empty;
            switch (documentType)
            {
                case BaseDocumentType.DeliveryNote:
                    folderName = "DeliveryNotes";
                    break;
                case BaseDocumentType.ProofOfPerformance:
                    folderName = "ProofsOfPerformance";
                    break;
                case BaseDocumentType.Documentation:
                    folderName = "Documentations";
                    break;
                default:
                    // Unknown types yield an empty folder path, and GetReportFileName also returns
                    // an empty name for them, so GetFullReportPath then returns an empty string.
                    return string.Empty;
            }

            var path = Path.Combine(GetFolderPathToOrder(orderNumber), folderName);

            if (documentType == BaseDocumentType.Documentation)
            {
                // documentNumber must not be null for documentations. Dots become underscores, so
                // "12.3" gives the subfolder "12_3".
                path = Path.Combine(path, documentNumber.Replace('.', '_'));
            }

            return path;
        }

        public static string GetReportFileName(string documentNumber, BaseDocumentType documentType, Docu docu = null, Order docuOrder = null)
        {
            var filename = string.Empty;

            switch (documentType)
            {
                case BaseDocumentType.DeliveryNote:
                    // For example, number 0001 gives Lieferschein_0001.pdf.
                    filename = "Lieferschein_" + documentNumber + ".pdf";
                    break;
                case BaseDocumentType.ProofOfPerformance:
                    filename = documentNumber + ".pdf";
                    break;
                case BaseDocumentType.Documentation:
                    // Without both the Docu and its Order the name stays empty, so Path.Combine in
                    // GetFullReportPath returns just the folder path.
                    if (docu == null || docuOrder == null)
                    {
                        filename = string.Empty;
                        break;
                    }
                    // The pattern is DO_<Created as yyMMdd>_<order number>_<staff id>_<docu number
                    // with underscores>.pdf. A null Created leaves its segment empty, because
                    // string.Format writes null arguments as nothing.
                    filename = string.Format("DO_{0}_{1}_{2}_{3}.pdf", docu.Created?.ToString("yyMMdd"), docuOrder?.DocumentNumber.ToString(), App.garrilixStaffId, docu.Number.Replace('.', '_'));
                    break;
                default:
                    return string.Empty;
            }
            return filename;
        }

        /// <summary>
        /// For example, delivery note 0001 in order 0001_0001 gives
        /// &lt;root&gt;/&lt;client&gt;/0001_0001/DeliveryNotes/Lieferschein_0001.pdf.
        /// </summary>
        public static string GetFullReportPath(string documentNumber, string orderNumber, BaseDocumentType documentType, Docu docu = null, Order docuOrder = null)
        {
            var path = GetLocalReportFilePath(documentNumber, orderNumber, documentType);
            var filename = GetReportFileName(documentNumber, documentType, docu, docuOrder);

            return Path.Combine(path, filename);
        }

        public static async Task OpenPdf(string path, IDialogService _dialogService, INavigationService _navigationService)
        {
            // On iPad, there doesn't seem to be a proper applicaton to open the files with. Only file is cut of at the bottom. Therefore, also offer to display the pdf within Garrilix mobil 
            if (Device.RuntimePlatform == "iOS")
            {
                // The dialog result is compared against these same array entries, so relabelling
                // an option needs no other change. Cancelling or any other result does nothing.
                var optionsList = new[] { "extern öffnen", "in Garrilix mobil öffnen" };

                string result = await _dialogService.ShowChoiceDialog("PDF öffnen", "Abbrechen", null, optionsList);

                if (result == optionsList[0])
                {
                    await Launcher.OpenAsync(new OpenFileRequest
                    {
                        File = new ReadOnlyFile(path)
                    });
                }
                else if (result == optionsList[1])
                {
                    // The file path is passed as the navigation parameter to the in-app PDF view
                    // model.
                    await _navigationService.NavigateToAsync<DocumentPdfViewModel>(path);
                }
            }
            else
            {
                // On every platform other than iOS the file is handed straight to an external app.
                await Launcher.OpenAsync(new OpenFileRequest
                {
                    File = new ReadOnlyFile(path)
                });
            }
        }

        public static async Task CreateAndShowFile<T>(T documentModel, string path, TransferCreatePdf transferCreatePdfService, IDialogService dialogService, INavigationService navigationService, LogService logService) where T : IModelForActivity
        {
            // The returned file object supplies GarrilixFileName for the rename below and Filename
            // for the success check.
            var documentFile = await transferCreatePdfService.CreateNewPdf<T>(documentModel, true, false, false);

            // Since the order can be changed in objektcode, name of Lieferschein might be different from original filename. For Documentation and PoP, there's no way to edit once created.
            if (documentModel is DeliveryNoteModel)
            {
                // Path: C:\..\0001\0001_0001_1098761\Lieferschein_0001.pdf
                var oldFileName = System.IO.Path.GetFileName(path);

                // Keeps the folder and swaps in the service's file name, so
                // ...\Lieferschein_0001.pdf becomes ...\<GarrilixFileName>.
                path = path.Replace(oldFileName, documentFile.GarrilixFileName);
            }

            // Success needs a non-empty Filename from the service and a file at the possibly
            // renamed path. Only then is the model marked UpToDate and the PDF opened.
            if (!string.IsNullOrEmpty(documentFile.Filename) && File.Exists(path))
            {
                documentModel.ActivityState = LocalActivityState.UpToDate;
                await OpenPdf(path, dialogService, navigationService);
            }
            else
            {
                await dialogService.ShowAlertAsync("Fehler beim Erstellen des PDF", "PDF anzeigen", "OK");
                // Both the checked path and the returned Filename are logged, so the entry shows
                // which condition failed.
                await logService.WriteLogAsync("path doesn't exist: " + path,
                                               "documentFile.Filename: " + documentFile.Filename,
                                               LogLevel.Error, timeSpan: null);
            }
        }
    }
}
