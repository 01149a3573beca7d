/*
 * Loads a stored documentation image for editing and writes the edited result back over the
 * original file. InitializeAsync takes a DocuFileModel from navigation, reloads the record by Id
 * and builds a fresh model from it. It then copies the image file to a "temp_"-prefixed file
 * beside the original and exposes the original through Image. When the editor saves, SavingCommand
 * runs OnImageSavingAsync, and CopyStream writes the edited stream to the temp path, then
 * compresses or copies it onto the original and deletes the temp file. On success the file record
 * is updated through DocuDataService, and the view model navigates to DocuMediaFilesViewModel with
 * _docuFile.
 */
using NortaTro.Data.Entities;
using NortaTro.Models;
using NortaTro.Services;
using NortaTro.Services.Data;
using NortaTro.Services.Dialog;
using NortaTro.Services.HttpRequest;
using NortaTro.Services.ImageCompression;
using NortaTro.Services.Message;
using Syncfusion.SfImageEditor.XForms;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NortaTro.ViewModels
{
    public class EditImageViewModel : ViewModelBase
    {
        /// <summary>
        /// These three values are copied from the App's active order during InitializeAsync and
        /// only serve to build the ActiveOrder text.
        /// </summary>
        private string orderIdString;
        private string orderName;
        private string orderNumber;

        /// <summary>
        /// Set by InitializeAsync through PrepareDocuFileModel. It is passed to
        /// UpdateDocuFileSetImage on save and used as navigation data when leaving; it stays null
        /// if initialization ends before it is set.
        /// </summary>
        public DocuFileModel _docuFile { get; set; }
        /// <summary>
        /// Full path of the original image, taken from the record's FileName; CopyStream writes the
        /// final edited image here.
        /// </summary>
        private string _filePath;
        /// <summary>
        /// Same directory and file name as _filePath, with "temp_" in front of the name, e.g.
        /// photos/a.jpg becomes photos/temp_a.jpg.
        /// </summary>
        public string _tempFilePath { get; set; }

        private string _activOrder;

        /// <summary>
        /// Used by CopyStream only when the written temp file is larger than
        /// App.CompressionThreshold.
        /// </summary>
        public IImageCompressionService _imageCompressionService;

        public EditImageViewModel(IDialogService dialogService,
            INavigationService navigationService,
            IHttpRequestService httpRequestService,
            IMessageService messageService,
            LogService logService,
            DocuDataService docuDataService,
            IImageCompressionService imageCompressionService)
            : base(dialogService,
                  navigationService,
                  httpRequestService,
                  messageService,
                  logService)
        {
            _imageCompressionService = imageCompressionService;
            _docuDataService = docuDataService;
        }

        /// <summary>
        /// Reads the file record and its parent documentation, and stores the updated file record
        /// after a successful save.
        /// </summary>
        private DocuDataService _docuDataService { get; }

        public ICommand SavingCommand
        {
            get
            {
                // A new Command is built on each read; its can-execute check returns false while
                // IsBusy is set, which OnImageSavingAsync holds for the duration of the write.
                return new Command(async (object obj) => await OnImageSavingAsync(obj), (obj) => !IsBusy);
            }
        }

        public string ActiveOrder
        {
            get
            {
                return _activOrder;
            }
            set
            {
                if (_activOrder != value)
                {
                    _activOrder = value;
                    OnPropertyChanged("ActiveOrder");
                }
            }
        }

        /// <summary>
        /// Expects the editor's ImageSavingEventArgs, whose Stream holds the edited image. The
        /// record is updated only when CopyStream reports success, and the stream is closed whether
        /// the copy succeeds or fails.
        /// </summary>
        private async Task OnImageSavingAsync(object obj)
        {
            IsBusy = true;

            System.IO.Stream Stream = (obj as ImageSavingEventArgs).Stream;

            try
            {
                // CopyStream catches its own errors, logs them, alerts the user and returns false,
                // so a failed write skips the record update.
                if (await CopyStream(Stream))
                {
                    await _docuDataService.UpdateDocuFileSetImage(_docuFile);
                }
            }
            catch (Exception exp)
            {
                await _logService.WriteLogAsync(exp, "C:\\TFS_Projects\\GarrilixMobilApp\\NortaTro\\ViewModels\\EditImageViewModel.cs", "OnImageSavingAsync");
            }
            finally
            {
                // Closing in finally releases the editor's stream even when the update throws.
                Stream.Close();

                IsBusy = false;
            }

            // Runs after both success and failure, so the user always leaves the editor once a
            // save attempt has finished.
            await _navigationService.NavigateToAsync<DocuMediaFilesViewModel>(_docuFile);
        }

        /// <summary>
        /// Writes the stream to the temp path, then produces the final file at _filePath from it.
        /// Returns true when every step completes; any exception is logged and alerted, and the
        /// method returns false, which can leave the temp file behind.
        /// </summary>
        public async Task<bool> CopyStream(Stream stream)
        {
            try
            {
                // FileMode.Create truncates the copy made in InitializeAsync, so the temp file
                // holds only the edited bytes.
                using (var fileStream = new FileStream(_tempFilePath, FileMode.Create, FileAccess.Write))
                {
                    await stream.CopyToAsync(fileStream);
                }

                // The length is read after the using block has disposed the FileStream, so every
                // written byte is counted.
                var fileLength = (new FileInfo(_tempFilePath))?.Length;

                // Only sizes strictly above the threshold are compressed; a file of exactly the
                // threshold size is copied unchanged.
                if (fileLength > App.CompressionThreshold)
                {
                    await _imageCompressionService.SaveCompressedImage(
                        _tempFilePath,
                        _filePath,
                        _logService);
                }
                else
                {
                    // The overwrite flag lets the edited image replace the existing original.
                    File.Copy(
                        _tempFilePath, 
                        _filePath,
                        true);
                }

                // The temp file is removed only after the original has been rewritten.
                File.Delete(_tempFilePath);

                return true;
            }
            catch (Exception exp)
            {
                await _logService.WriteLogAsync(exp, "C:\\TFS_Projects\\GarrilixMobilApp\\NortaTro\\ViewModels\\EditImageViewModel.cs", "CopyStream");

                await _dialogService.ShowAlertAsync("Änderungen konnten nicht gespeichert werden", "Fehler beim Speichern", "OK");

                return false;
            }
        }

        /// <summary>
        /// Fills the order and staff header texts, then loads the image only when navigationData is
        /// a DocuFileModel with a positive Id. Each failure path shows an alert or logs, then calls
        /// BackButtonPressed; any unexpected exception is logged by the outer catch.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            try
            {
                IsBusy = true;

                await base.InitializeAsync(navigationData);

                orderIdString = App.activeOrderId;
                orderName = App.activeOrderName;
                orderNumber = App.activeOrderNumber;

                // An empty active order id means no order is selected, and the fallback text is
                // shown instead.
                if (orderIdString != string.Empty)
                {
                    ActiveOrder = orderNumber + ": " + orderName;
                }
                else
                {
                    ActiveOrder = "kein aktiver Auftrag ausgewählt";
                }

                // Staff number and name, joined by a single space, fill the base class Name.
                Name = App.staffNumber + " " + App.staffName;

                if (navigationData is DocuFileModel)
                {
                    var docuFileItem = (DocuFileModel)navigationData;

                    // An Id of zero or below skips loading, leaving Image and _docuFile unset.
                    if (docuFileItem.Id > 0)
                    {
                        var id = docuFileItem.Id;

                        var docuFile = await _docuDataService.GetDocuFileById(id);

                        if (docuFile != null)
                        {
                            // Stored fields come from the database record, while both order ids
                            // are taken from the navigation item.
                            _docuFile = PrepareDocuFileModel(docuFile, docuFileItem.OrderId, docuFileItem.GarrilixOrderId);

                            // The parent documentation is fetched only to confirm that it exists.
                            var docu = await _docuDataService.GetDocuById(_docuFile.DocuId);

                            if (docu == null)
                            {
                                 await _dialogService.ShowAlertAsync("Übergeordnete Dokumentation konnte nicht gefunden werden.", "Fehler", "OK");

                                 IsBusy = false;

                                 BackButtonPressed();
                            }

                            // The record's FileName is used directly as the full file path.
                            _filePath = _docuFile.FileName;

                            if (File.Exists(_filePath))
                            {
                                var fileName = Path.GetFileName(_filePath);
                                var tempName = "temp_" + fileName;

                                _tempFilePath = _filePath.Replace(fileName, tempName);

                                try
                                {
                                    // Overwriting replaces any temp file left over from an
                                    // earlier, unfinished edit.
                                    File.Copy(_filePath, _tempFilePath, true);
                                }
                                catch (UnauthorizedAccessException ex)
                                {
                                    await _dialogService.ShowAlertAsync("Dateizugriff verweigert.", "Fehler", "OK");

                                    await _logService.WriteLogAsync(ex, "C:\\TFS_Projects\\GarrilixMobilApp\\NortaTro\\ViewModels\\EditImageViewModel.cs", "InitializeAsync");

                                    IsBusy = false;

                                    BackButtonPressed();
                                }
                                catch (PathTooLongException ex)
                                {
                                    await _dialogService.ShowAlertAsync("Dateipfad zu lang.", "Fehler", "OK");

                                    await _logService.WriteLogAsync(ex, "C:\\TFS_Projects\\GarrilixMobilApp\\NortaTro\\ViewModels\\EditImageViewModel.cs", "InitializeAsync");

                                    IsBusy = false;

                                    BackButtonPressed();
                                }
                                catch (DirectoryNotFoundException ex)
                                {
                                    await _dialogService.ShowAlertAsync("Dateipfad konnte nicht gefunden werden.", "Fehler", "OK");

                                    await _logService.WriteLogAsync(ex, "C:\\TFS_Projects\\GarrilixMobilApp\\NortaTro\\ViewModels\\EditImageViewModel.cs", "InitializeAsync");

                                    IsBusy = false;

                                    BackButtonPressed();
                                }
                                catch (System.IO.FileNotFoundException ex)
                                {
                                    await _dialogService.ShowAlertAsync("Datei konnte nicht gefunden werden.", "Fehler", "OK");

                                    await _logService.WriteLogAsync(ex, "C:\\TFS_Projects\\GarrilixMobilApp\\NortaTro\\ViewModels\\EditImageViewModel.cs", "InitializeAsync");

                                    IsBusy = false;

                                    BackButtonPressed();
                                }
                                catch (Exception ex)
                                {
                                    await _dialogService.ShowAlertAsync("Fehler beim temporären Kopieren der Datei.", "Fehler", "OK");

                                    await _logService.WriteLogAsync(ex, "C:\\TFS_Projects\\GarrilixMobilApp\\NortaTro\\ViewModels\\EditImageViewModel.cs", "InitializeAsync");

                                    IsBusy = false;

                                    BackButtonPressed();
                                }
                                
                                // On UWP the image is served from a MemoryStream filled with the
                                // file's bytes; other platforms load it by path. The factory reads
                                // the file again each time the source requests a stream.
                                if (Device.RuntimePlatform == "UWP")
                                {
                                    Image = ImageSource.FromStream(() =>
                                    {
                                        return new MemoryStream(File.ReadAllBytes(_filePath));
                                    });
                                }
                                else
                                {
                                    Image = ImageSource.FromFile(_filePath);
                                }
                            }
                            else
                            {
                                // The alert title and message are built from the file's Subject
                                // when the file is missing on disk.
                                await _dialogService.ShowAlertAsync(_docuFile.Subject + " konnte nicht gefunden werden.", _docuFile.Subject + " bearbeiten", "OK");

                                BackButtonPressed();
                            }
                        }
                    }
                }

                // Clears the busy flag on the normal path; the outer catch clears it on the error
                // path.
                IsBusy = false;
            }
            catch (Exception exp)
            {
                IsBusy = false;

                await _logService.WriteLogAsync(exp, "C:\\TFS_Projects\\GarrilixMobilApp\\NortaTro\\ViewModels\\EditImageViewModel.cs", "InitializeAsync");

                BackButtonPressed();
            }
        }

        /// <summary>
        /// Maps the stored entity to a model. Ids, subject and both file names come from the
        /// entity, whose Filename property becomes FileName, and the two order ids come from the
        /// caller.
        /// </summary>
        private DocuFileModel PrepareDocuFileModel(DocuFile docuFile, int orderId, int garrilixOrderId)
        {
            var docuFileModel = new DocuFileModel
            {
                ClientId = docuFile.ClientId,
                Id = docuFile.Id,
                GarrilixId = docuFile.GarrilixId,
                OrderId = orderId,
                GarrilixOrderId = garrilixOrderId,
                DocuId = docuFile.DocuId,
                GarrilixDocuId = docuFile.GarrilixDocuId,
                Subject = docuFile.Subject,
                FileName = docuFile.Filename,
                GarrilixFileName = docuFile.GarrilixFileName,
            };

            return docuFileModel;
        }

        private ImageSource _image;

        /// <summary>
        /// Bound as the image the editor shows. The setter raises PropertyChanged only when a
        /// different source is assigned.
        /// </summary>
        public ImageSource Image
        {
            get
            {
                return _image;
            }
            set
            {
                if (_image != value)
                {
                    _image = value;
                    OnPropertyChanged("Image");
                }
            }
        }

        /// <summary>
        /// Returns to the media file list with _docuFile as navigation data, which is null if this
        /// runs before InitializeAsync has built the model.
        /// </summary>
        public override async Task BackButtonPressed()
        {
            await _navigationService.NavigateToAsync<DocuMediaFilesViewModel>(_docuFile);
        }
    }
}
