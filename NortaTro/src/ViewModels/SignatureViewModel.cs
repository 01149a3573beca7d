/*
 * Lets a user sign a proof of performance or a delivery note and stores the result.
 * InitializeAsync receives the document, works out the signature's file path from it, and either
 * shows an existing signature file or enables the pad. On save, the view model takes the PNG drawn
 * on the pad and converts it to JPEG. It writes that JPEG to the path, stores it with the signer's
 * name and time on the matching database record, syncs, and then navigates to the list of that
 * document type. GetSignatureFilePath depends on _documentToSign and _documentType, so
 * InitializeAsync must run before a save.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using NortaTro.Enums;
using NortaTro.Helpers;
using NortaTro.Models;
using NortaTro.Services;
using NortaTro.Services.Data;
using NortaTro.Services.Dialog;
using NortaTro.Services.HttpRequest;
using NortaTro.Services.Message;
using SkiaSharp;
using Xamarin.Forms;

namespace NortaTro.ViewModels
{
    /// <summary>
    /// Signing a proof of performance or a delivery note: the signer writes his name and signs on
    /// the pad. The signature is kept as JPEG in the report folder of the document (it goes to the
    /// server with the PDF); a proof is marked signed, after which it can no longer be edited. A
    /// document that is signed already shows its signature instead of the pad.
    /// </summary>
    public class SignatureViewModel : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// Holds the navigation data cast to TransferModelBase, and is null when that data is of
        /// any other type. GetSignatureFilePath returns an empty string while this is null.
        /// </summary>
        private TransferModelBase _documentToSign;
        /// <summary>
        /// Every document that is not a DeliveryNoteModel counts as a proof of performance, and
        /// that includes null.
        /// </summary>
        private BaseDocumentType _documentType;
        private bool _signaturePadIsEnabled = true;
        private string _signName;
        private Image _signImage;

        /// <summary>
        /// These services are get-only properties, assigned once in the constructor.
        /// </summary>
        private ProofOfPerformanceDataService _proofOfPerformanceDataService { get; }
        private DeliveryNoteDataService _deliveryNoteDataService { get; }
        private SyncDataService _syncDataService { get; }
        #endregion

        #region Properties
        /// <summary>
        /// Set by the signature pad: the drawn signature as PNG, or null when nothing is drawn.
        /// </summary>
        public Func<Task<byte[]>> SignatureFromStream { get; set; }

        public bool SignaturePadIsEnabled
        {
            get => _signaturePadIsEnabled;
            set
            {
                if (_signaturePadIsEnabled != value)
                {
                    _signaturePadIsEnabled = value;
                    OnPropertyChanged("SignaturePadIsEnabled");
                }
            }
        }

        /// <summary>
        /// Name of the person who signs.
        /// </summary>
        public string SignName
        {
            get => _signName;
            set
            {
                if (_signName != value)
                {
                    _signName = value;
                    OnPropertyChanged("SignName");
                }
            }
        }

        /// <summary>
        /// The stored signature of a proof that is signed already.
        /// </summary>
        public Image SignImage
        {
            get => _signImage;
            set
            {
                _signImage = value;
                OnPropertyChanged("SignImage");
            }
        }

        /// <summary>
        /// Every read of this property builds a new Command around the save method.
        /// </summary>
        public ICommand SaveSignatureButtonClicked => new Command(async () => await ExecuteSaveSignatureButtonClicked());
        #endregion

        public SignatureViewModel(IDialogService dialogService, INavigationService navigationService, IHttpRequestService httpRequestService,
            IMessageService messageService, LogService logService, ProofOfPerformanceDataService proofOfPerformanceDataService, SyncDataService syncDataService,
            DeliveryNoteDataService deliveryNoteDataService)
            : base(dialogService, navigationService, httpRequestService, messageService, logService)
        {
            _proofOfPerformanceDataService = proofOfPerformanceDataService;
            _syncDataService = syncDataService;
            _deliveryNoteDataService = deliveryNoteDataService;
        }

        /// <summary>
        /// navigationData is the proof of performance or the delivery note to sign.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            await base.InitializeAsync(navigationData);
            _documentToSign = navigationData as TransferModelBase;
            // The type has to be set before GetSignatureFilePath runs, because the type decides
            // both the folder and the file name.
            _documentType = navigationData is DeliveryNoteModel ? BaseDocumentType.DeliveryNote : BaseDocumentType.ProofOfPerformance;
            // The name field starts out empty on each navigation to this screen.
            SignName = string.Empty;

            var signaturePath = GetSignatureFilePath();
            // The existence of the file alone decides whether the document counts as signed. With
            // no document the path is empty, and File.Exists then gives false.
            if (_documentToSign != null && File.Exists(signaturePath))
            {
                SignImage = new Image { Source = ImageSource.FromFile(signaturePath) };
                // Turning off the pad stops a second signature from being drawn over a stored one.
                SignaturePadIsEnabled = false;
            }
            else
            {
                SignImage = null;
                // Without a document there is nothing to sign, so the pad stays off.
                SignaturePadIsEnabled = _documentToSign != null;
            }
        }

        /// <summary>
        /// PP_ or DN_local_{staff}_{local id}_Signature.jpg in the report folder of the document's order.
        /// </summary>
        private string GetSignatureFilePath()
        {
            if (_documentToSign == null)
            {
                return string.Empty;
            }
            // The order number comes from whichever of the two model types the document is. A null
            // or empty number falls back to the app's active order.
            var documentOrderNumber = (_documentToSign as ProofOfPerformanceModel)?.OrderNumber ?? (_documentToSign as DeliveryNoteModel)?.OrderNumber;
            var orderNumber = string.IsNullOrEmpty(documentOrderNumber) ? App.activeOrderNumber : documentOrderNumber;
            var folder = ReportHelper.GetLocalReportFilePath(_documentToSign.DocumentNumber, orderNumber, _documentType);
            return Path.Combine(folder, SignatureFileNameHelper.GetLocalSignatureFileName(_documentToSign.Id, _documentType));
        }

        private async Task ExecuteSaveSignatureButtonClicked()
        {
            try
            {
                // A pad that has not set this delegate is handled the same way as an empty pad.
                var png = SignatureFromStream == null ? null : await SignatureFromStream();
                if (png == null)
                {
                    await _dialogService.ShowAlertAsync("Bitte unterschreiben.", "Unterschrift", "OK");
                    return;
                }
                // The busy flag is set only after the empty-pad check, so the alert path never
                // leaves the screen marked as busy.
                IsBusy = true;

                var jpeg = ConvertToJpeg(png);
                var signaturePath = GetSignatureFilePath();
                // CreateDirectory does nothing when the report folder exists already. It lets the
                // first signature of an order create the folder.
                Directory.CreateDirectory(Path.GetDirectoryName(signaturePath));
                // An existing signature file at this path is overwritten.
                File.WriteAllBytes(signaturePath, jpeg);

                if (_documentType == BaseDocumentType.DeliveryNote)
                {
                    // The record is reloaded by Id. When no record is found, the update is
                    // skipped, but the file stays written and the sync still runs.
                    var deliveryNote = await _deliveryNoteDataService.GetDeliveryNoteById(_documentToSign.Id);
                    if (deliveryNote != null)
                    {
                        deliveryNote.SignDate = DateTime.Now;
                        deliveryNote.Signatory = SignName;
                        deliveryNote.Signature = jpeg;
                        await _deliveryNoteDataService.UpdateDeliveryNoteAsync(deliveryNote);
                    }
                }
                // The proof record is only loaded for proofs. For a delivery note this stays null,
                // so the block below is skipped.
                var proofOfPerformance = _documentType != BaseDocumentType.ProofOfPerformance ? null : await _proofOfPerformanceDataService.GetProofOfPerformanceByIdAsync(_documentToSign.Id);
                if (proofOfPerformance != null)
                {
                    proofOfPerformance.IsSigned = true;
                    proofOfPerformance.State = 1;
                    proofOfPerformance.SignDate = DateTime.Now;
                    proofOfPerformance.Signatory = SignName;
                    proofOfPerformance.Signature = jpeg;
                    await _proofOfPerformanceDataService.UpdateProofOfPerformanceAsync(proofOfPerformance);
                }
                // The sync runs for both document types and after either update.
                await _syncDataService.SyncToGarrilixMobile();
                IsBusy = false;
                // The list loads again and shows the document signed.
                if (_documentType == BaseDocumentType.DeliveryNote)
                    await _navigationService.NavigateToAsync<MaterialRecordViewModel>();
                else
                    await _navigationService.NavigateToAsync<ProofOfPerformanceViewModel>();
            }
            catch (Exception ex)
            {
                // Any exception from converting, writing, updating, syncing or navigating lands
                // here. Clearing the busy flag keeps the screen usable after the alert.
                IsBusy = false;
                await _logService.WriteLogAsync(ex);
                await _dialogService.ShowAlertAsync("Fehler beim Speichern der Unterschrift", "Fehler", "OK");
            }
        }

        /// <summary>
        /// The pad's PNG (transparent) as JPEG on white.
        /// </summary>
        private static byte[] ConvertToJpeg(byte[] png)
        {
            // JPEG has no alpha channel, so the pad's transparent PNG is drawn onto a surface of
            // the same size.
            using (var bitmap = SKBitmap.Decode(png))
            using (var surface = SKSurface.Create(new SKImageInfo(bitmap.Width, bitmap.Height)))
            {
                // Clearing the surface to white first makes the transparent pixels come out white.
                surface.Canvas.Clear(SKColors.White);
                surface.Canvas.DrawBitmap(bitmap, 0, 0);
                using (var image = surface.Snapshot())
                using (var data = image.Encode(SKEncodedImageFormat.Jpeg, 90))
                {
                    // The JPEG is encoded at quality 90, and the bytes are copied out before the
                    // image and data are disposed.
                    return data.ToArray();
                }
            }
        }
    }
}
