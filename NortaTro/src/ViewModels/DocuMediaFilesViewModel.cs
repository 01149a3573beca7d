/*
 * Backs a screen that lists the media files attached to one documentation record and lets the user
 * add, open, relabel, rotate, refresh and delete them. InitializeAsync must run first: it takes
 * the docu ids from a DocuFileModel passed as navigation data, loads the docu and its order, and
 * resolves the per-order directory that the save methods copy or compress files into. The save
 * methods write records through DocuDataService and then call RefreshDocuMediaFiles, which
 * rebuilds DocuMediaFiles from the database and adds staff names and local file details. The
 * multi-image import and delete paths also push changes with SyncToGarrilixMobile unless an
 * offline mode is active, and TransferFilesFromServerAsync pulls files down when the device has
 * internet access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Essentials;
using Xamarin.Forms;

using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Models;
using NortaTro.Services.Data;
using NortaTro.Services.Dialog;
using NortaTro.Services.ImageCompression;

using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;

using Polly;
using SkiaSharp;
using Syncfusion.ListView.XForms;
using NortaTro.Helpers;
using System.Collections.ObjectModel;
using NortaTro.Services;
using NortaTro.Services.HttpRequest;
using NortaTro.Services.Message;

namespace NortaTro.ViewModels
{
    public class DocuMediaFilesViewModel : ViewModelBase
    {
        /// <summary>
        /// Local key of the docu being shown. RefreshDocuMediaFiles does nothing while it is not
        /// positive, and every new DocuFile is stamped with it and with _garrilixDocuId.
        /// </summary>
        int _docuId;
        int _garrilixDocuId;
        int _orderId;
        int _garrilixOrderId;

        /// <summary>
        /// Directory for this docu's files, set by InitializeAsync from GetLocalDocuFilesDir once
        /// the order is found. Every save method combines the incoming file name with it, so those
        /// methods depend on it being set first.
        /// </summary>
        public string _localDocumentFilePath { get; set; }

        string orderIdString;
        string orderName;
        string orderNumber;

        DocuDataService _docuDataService { get; }
        StaffDataService _staffDataService { get; }
        SyncDataService _syncDataService { get; }
        GetOrderDataService _getOrderDataService { get; }

        string _localFilePath;

        /// <summary>
        /// Resolved in InitializeAsync, not in the constructor. OnFilePathOpenCommandAsync uses it,
        /// so it is only available after initialization.
        /// </summary>
        public IFileHelper _fileHelper;
        public IImageCompressionService _imageCompressionService;

        /// <summary>
        /// Each of these command properties builds a new Command on every read, so a binding gets a
        /// fresh instance each time it reads the property.
        /// </summary>
        public ICommand EditImageCommand => new Xamarin.Forms.Command(async (obj) => await EditImageAsync(obj));
        public ICommand EditTextCommand => new Xamarin.Forms.Command(async (obj) => await EditTextAsync(obj));
        public ICommand OnImageTappedCommand => new Xamarin.Forms.Command(async (obj) => await OnImageTappedAsync(obj));

        public ICommand OnFilePathOpenCommand => new Xamarin.Forms.Command(() => OnFilePathOpenCommandAsync());

        public ICommand OnTextTappedCommand => new Xamarin.Forms.Command(async (obj) => await OnTextTappedAsync(obj));

        public ICommand TransferFilesFromServerCommand => new Xamarin.Forms.Command(async () => await TransferFilesFromServerAsync());

        public ICommand DeleteDocuFileCommand => new Xamarin.Forms.Command(async (obj) => await OnDeleteDocuFileAsync(obj));

        private Command<ItemSelectionChangedEventArgs> selectionChangedCommand;

        /// <summary>
        /// Navigates to DocuViewModel explicitly rather than popping the navigation stack, so the
        /// back button leads to the docu screen.
        /// </summary>
        public override async Task BackButtonPressed()
        {
            await _navigationService.NavigateToAsync<DocuViewModel>();
        }

        /// <summary>
        /// True only for full internet access. Local-only, constrained, unknown and no-access
        /// states all count as offline here.
        /// </summary>
        bool IsConnected => Connectivity.NetworkAccess == NetworkAccess.Internet;

        public Command<ItemSelectionChangedEventArgs> SelectionChanged
        {
            get => this.selectionChangedCommand;
            set => this.selectionChangedCommand = value;
        }

        public DocuMediaFilesViewModel(IDialogService dialogService,
            INavigationService navigationService,
            IHttpRequestService httpRequestService,
            IMessageService messageService,
            LogService logService,
            IImageCompressionService imageCompressionService
            , DocuDataService docuDataService
            , StaffDataService staffDataService
            , SyncDataService syncDataService
            , GetOrderDataService getOrderDataService
        )
            : base(dialogService, navigationService, httpRequestService, messageService, logService)
        {
            // The local base path is read from the global IFileHelper instance at construction.
            // GetLocalDocuFilesDir queries the same helper when it builds the per-docu directory.
            this._localFilePath = DependencyService.Get<IFileHelper>(DependencyFetchTarget.GlobalInstance).GetLocalPath();
            SelectionChanged = new Command<ItemSelectionChangedEventArgs>(OnSelectionChanged);

            _imageCompressionService = imageCompressionService;

            _docuDataService = docuDataService;
            _staffDataService = staffDataService;
            _syncDataService = syncDataService;
            _getOrderDataService = getOrderDataService;
            TransferIsBusy = false;


        }
        private void OnSelectionChanged(ItemSelectionChangedEventArgs eventArgs)
        {

        }

        private string _activeOrder;
        public string ActiveOrder
        {
            get { return _activeOrder; }
            set
            {
                if (_activeOrder != value)
                {
                    _activeOrder = value;
                    OnPropertyChanged(nameof(ActiveOrder));
                }
            }
        }

        private ObservableCollection<DocuFileModel> _docuMediaFiles;

        /// <summary>
        /// Replaced wholesale by RefreshDocuMediaFiles. The setter raises a change only when a
        /// different collection instance is assigned, so views rebind to the new list and then
        /// observe its Add and Remove calls.
        /// </summary>
        public ObservableCollection<DocuFileModel> DocuMediaFiles
        {
            get { return _docuMediaFiles; }
            set
            {
                if (_docuMediaFiles != value)
                {
                    _docuMediaFiles = value;
                    OnPropertyChanged(nameof(DocuMediaFiles));
                }
            }
        }

        private object _selectedDocuMediaFile;

        public object SelectedDocuMediaFile
        {
            get
            {
                return _selectedDocuMediaFile;
            }
            set
            {
                if (_selectedDocuMediaFile != value)
                {
                    _selectedDocuMediaFile = value;
                    OnPropertyChanged(nameof(SelectedDocuMediaFile));
                }
            }
        }

        string _docuName;
        public string DocuName
        {
            get { return _docuName; }
            set
            {
                if (_docuName != value)
                {
                    _docuName = value;
                    OnPropertyChanged(nameof(DocuName));
                }
            }
        }

        string _filesCount;

        /// <summary>
        /// Text label such as "3 Dateien", written by RefreshDocuMediaFiles from the collection
        /// count.
        /// </summary>
        public string FilesCount
        {
            get { return _filesCount; }
            set
            {
                if (_filesCount != value)
                {
                    _filesCount = value;
                    OnPropertyChanged(nameof(FilesCount));
                }
            }
        }

        bool transferIsBusy;

        /// <summary>
        /// Separate from IsBusy. The multi-image, camera, video and SaveFile paths raise it around
        /// their work, while SaveImageFromLibrary raises only IsBusy.
        /// </summary>
        public bool TransferIsBusy
        {
            get { return transferIsBusy; }
            set
            {
                SetProperty(ref transferIsBusy, value);
            }
        }

        /// <summary>
        /// Reads the DocuFileModel from the ItemsSource of the SfListView passed as the command
        /// parameter and opens the image editor with it. When that ItemsSource is not a
        /// DocuFileModel, nothing happens.
        /// </summary>
        public async Task EditImageAsync(object parameter)
        {
            var tappedItem = parameter as SfListView;

            var tappedItemsSource = tappedItem.ItemsSource as DocuFileModel;

            if (tappedItemsSource != null)
            {
                DocuFileModel tappedDocuFile = tappedItemsSource;

                await _navigationService.NavigateToAsync<EditImageViewModel>(tappedDocuFile);
            }
        }

        /// <summary>
        /// Imports a batch of library images. Each existing path is compressed into the docu
        /// directory and becomes a still-image DocuFile, and all records are saved in one call
        /// after the loop. Missing paths are logged and skipped, so a batch with no valid paths
        /// saves an empty list.
        /// </summary>
        internal async Task SaveMultipleImagesFromLibrary(List<string> imagePaths)
        {
            TransferIsBusy = true;

            List<DocuFile> docuFiles = new List<DocuFile>();

            try
            {
                foreach (var path in imagePaths)
                {
                    if (!File.Exists(path))
                    {
                        await _logService.WriteLogAsync("ungültiger Pfad", path, LogLevel.Error);
                        continue;
                    }

                    FileInfo fileInfo = new FileInfo(path);

                    var destFileName = Path.Combine(_localDocumentFilePath, fileInfo.Name);

                    // Outside UWP, an earlier file with the same name is removed before the
                    // compressed copy is written, so a re-imported image replaces it.
                    if (Device.RuntimePlatform != Device.UWP && File.Exists(destFileName))
                    {
                        File.Delete(destFileName);
                    }

                    await _imageCompressionService.SaveCompressedImage(path, destFileName, _logService);

                    // On UWP the picked source file is removed after compression instead.
                    if (Device.RuntimePlatform == Device.UWP)
                    {
                        File.Delete(path);
                    }

                    var destFileInfo = new FileInfo(destFileName);


                    // FileType 0 marks a still image, which is the only type that later gets the
                    // edit and rotate options. GarrilixFileName stays empty until the server
                    // assigns a name.
                    DocuFile newDocuFile = new DocuFile
                    {
                        Filename = destFileName,
                        GarrilixFileName = string.Empty,
                        ClientId = _clientId,
                        Subject = destFileInfo.Name,
                        DocuId = _docuId,
                        GarrilixDocuId = _garrilixDocuId,

                        Type = 0,
                        FileType = 0,

                        Deleted = false,
                        Visible = true,
                        Valid = true,
                    };
                    docuFiles.Add(newDocuFile);
                }

                // The list is refreshed before the save and again after the optional sync. The
                // sync runs only when no offline mode is active.
                await RefreshDocuMediaFiles();
                await _docuDataService.SaveDocuFiles(docuFiles);

                if (!ConnectionState.AnyOfflineModeIsActive())
                {
                    await _syncDataService.SyncToGarrilixMobile();
                }

                await RefreshDocuMediaFiles();
            }
            catch (Exception ex)
            {
                // A failure inside the loop skips SaveDocuFiles, so none of the batch is recorded,
                // though files compressed so far stay in the directory. The alert and log run for
                // any exception in the block.
                TransferIsBusy = false;
                await _dialogService.ShowAlertAsync("Datei konnte nicht geladen werden.", "Fehlende Zugriffsberechtigung", "OK");
                await _logService.WriteLogAsync(ex);
            }
            TransferIsBusy = false;
        }

        /// <summary>
        /// Same pattern as EditImageAsync, but opens the text editor for the item taken from the
        /// list's ItemsSource.
        /// </summary>
        public async Task EditTextAsync(object parameter)
        {

            var tappedItem = parameter as SfListView;

            var tappedItemsSource = tappedItem.ItemsSource as DocuFileModel;

            if (tappedItemsSource != null)
            {
                DocuFileModel tappedDocuFile = tappedItemsSource;

                await _navigationService.NavigateToAsync<EditDocuFileTextViewModel>(tappedDocuFile);
            }
        }

        /// <summary>
        /// IsBusy stays true across the whole load and is cleared at the end. When navigationData
        /// is not a DocuFileModel, only the active-order text and picker width are set.
        /// </summary>
        public async override Task InitializeAsync(object navigationData)
        {
            IsBusy = true;

            await base.InitializeAsync(navigationData);

            TransferIsBusy = false;

            _fileHelper = DependencyService.Get<IFileHelper>(DependencyFetchTarget.GlobalInstance);

            // Active order values come from static App fields. For example, number "A12" and name
            // "Bau" give ActiveOrder "A12: Bau".
            orderIdString = App.activeOrderId;
            orderName = App.activeOrderName;
            orderNumber = App.activeOrderNumber;

            PickerWidth = App.pickerWidth;

            if (orderIdString != string.Empty)
            {
                ActiveOrder = orderNumber + ": " + orderName;
            }
            else
            {
                ActiveOrder = "kein aktiver Auftrag ausgewählt";
            }


            if (navigationData is DocuFileModel)
            {
                DocuFileModel docuFileModel = (DocuFileModel)navigationData;

                _docuId = docuFileModel.DocuId;
                _garrilixDocuId = docuFileModel.GarrilixDocuId;

                // The docu is loaded by its local id, then its order is found by the server order
                // id stored on the docu.
                DocuModel docu = await _docuDataService.GetDocuModelById(_docuId);

                if (docu != null)
                {
                    Order order = await _getOrderDataService.GetOrderByGarrilixIdAsync(docu.GarrilixOrderId);

                    if (order != null)
                    {
                        _localDocumentFilePath = GetLocalDocuFilesDir(order.DocumentNumber, docu.Number);

                        // The directory is created on first use, so later File.Copy and
                        // compression calls have an existing target.
                        if (!Directory.Exists(_localDocumentFilePath))
                        {
                            Directory.CreateDirectory(_localDocumentFilePath);
                        }
                    }
                    else
                    {
                        // Without the order, _localDocumentFilePath is not resolved here.
                        // Execution continues after GoBackAsync, so DocuName and the ids below are
                        // still assigned and the list is loaded.
                        await _dialogService.ShowAlertAsync("Zugeordneter Auftrag konnte nicht gefunden werden", "Fehler", "OK");
                        await _navigationService.GoBackAsync(false);
                    }

                    DocuName = docu.Number + " - " + docu.Subject;
                    _orderId = docu.OrderId;
                    // This overwrites the GarrilixDocuId taken from the navigation model with the
                    // value stored on the docu record.
                    _garrilixDocuId = docu.GarrilixId;
                    _garrilixOrderId = docu.GarrilixOrderId;

                    await RefreshDocuMediaFiles();
                }
            }

            IsBusy = false;
        }

        /// <summary>
        /// Compresses the captured image into the docu directory under its own file name, records
        /// it as a still image (FileType 0) and reloads the list. Both busy flags are raised for
        /// the duration.
        /// </summary>
        internal async Task SaveImageFromCamera(string path)
        {
            IsBusy = true;
            TransferIsBusy = true;

            FileInfo fileInfo = new FileInfo(path);

            var destFileName = Path.Combine(_localDocumentFilePath, fileInfo.Name);

            await _imageCompressionService.SaveCompressedImage(path, destFileName, _logService);

            var destFileInfo = new FileInfo(destFileName);

            var docuFile = new DocuFile
            {
                Filename = destFileName,
                GarrilixFileName = string.Empty,
                ClientId = _clientId,
                Subject = destFileInfo.Name,
                DocuId = _docuId,
                GarrilixDocuId = _garrilixDocuId,

                Type = 0,
                FileType = 0,

                Deleted = false,
                Visible = true,
                Valid = true,
            };

            await _docuDataService.SaveDocuFile(docuFile);

            await RefreshDocuMediaFiles();

            IsBusy = false;
            TransferIsBusy = false;
        }

        /// <summary>
        /// Single-image import. Any existing file of the same name in the docu directory is deleted
        /// on every platform before compressing, then the record is saved and the list reloaded.
        /// Only IsBusy is raised.
        /// </summary>
        internal async Task SaveImageFromLibrary(string path)
        {
            IsBusy = true;

            FileInfo fileInfo = new FileInfo(path);

            var destFileName = Path.Combine(_localDocumentFilePath, fileInfo.Name);

            if (File.Exists(destFileName))
            {
                File.Delete(destFileName);
            }

            await _imageCompressionService.SaveCompressedImage(path, destFileName, _logService);

            var destFileInfo = new FileInfo(destFileName);


            var docuFile = new DocuFile
            {
                Filename = destFileName,
                GarrilixFileName = string.Empty,
                ClientId = _clientId,
                Subject = destFileInfo.Name,
                DocuId = _docuId,
                GarrilixDocuId = _garrilixDocuId,

                Type = 0,
                FileType = 0,

                Deleted = false,
                Visible = true,
                Valid = true,
            };

            await _docuDataService.SaveDocuFile(docuFile);

            await RefreshDocuMediaFiles();

            IsBusy = false;
        }


        /// <summary>
        /// Opens the image editor with a model that holds only the Id. The id is formatted to text
        /// and parsed, so an int 42 and the string "42" both yield 42, while a non-numeric value
        /// throws FormatException.
        /// </summary>
        internal async Task EditImage(object id)
        {
            int intItemId = int.Parse($"{id}");

            DocuFileModel docuFile = new DocuFileModel();
            docuFile.Id = intItemId;

            await _navigationService.NavigateToAsync<EditImageViewModel>(docuFile);
        }

        /// <summary>
        /// Same id handling as EditImage, but navigates to the text editor.
        /// </summary>
        internal async Task EditText(object id)
        {
            int intItemId = int.Parse($"{id}");

            DocuFileModel docuFile = new DocuFileModel();
            docuFile.Id = intItemId;

            await _navigationService.NavigateToAsync<EditDocuFileTextViewModel>(docuFile);
        }


        /// <summary>
        /// Videos are copied unchanged rather than compressed and are recorded with FileType 2.
        /// File.Copy without overwrite throws if the target name already exists; the finally block
        /// clears both busy flags, and the exception still reaches the caller.
        /// </summary>
        internal async Task SaveVideoFromCamera(string path)
        {
            TransferIsBusy = true;
            IsBusy = true;

            try
            {
                FileInfo fileInfo = new FileInfo(path);

                var destFileName = Path.Combine(_localDocumentFilePath, fileInfo.Name);

                File.Copy(path, destFileName);

                var destFileInfo = new FileInfo(destFileName);

                var docuFile = new DocuFile
                {
                    Filename = destFileName,
                    GarrilixFileName = string.Empty,
                    ClientId = _clientId,
                    Subject = destFileInfo.Name,
                    DocuId = _docuId,
                    GarrilixDocuId = _garrilixDocuId,

                    Type = 0,
                    FileType = 2,

                    Deleted = false,
                    Visible = true,
                    Valid = true,
                };

                await _docuDataService.SaveDocuFile(docuFile);

                await RefreshDocuMediaFiles();
            }
            finally
            {
                IsBusy = false;
                TransferIsBusy = false;
            }

        }
        /// <summary>
        /// Same flow as SaveVideoFromCamera for a picked video: a plain copy, FileType 2, and busy
        /// flags cleared in finally.
        /// </summary>
        internal async Task SaveVideoFromLibrary(string path)
        {
            TransferIsBusy = true;
            IsBusy = true;

            try
            {
                FileInfo fileInfo = new FileInfo(path);

                var destFileName = Path.Combine(_localDocumentFilePath, fileInfo.Name);

                File.Copy(path, destFileName);

                var destFileInfo = new FileInfo(destFileName);

                var docuFile = new DocuFile
                {
                    Filename = destFileName,
                    GarrilixFileName = string.Empty,
                    ClientId = _clientId,
                    Subject = destFileInfo.Name,
                    DocuId = _docuId,
                    GarrilixDocuId = _garrilixDocuId,

                    Type = 0,
                    FileType = 2,

                    Deleted = false,
                    Visible = true,
                    Valid = true,
                };

                await _docuDataService.SaveDocuFile(docuFile);

                await RefreshDocuMediaFiles();
            }
            finally
            {
                IsBusy = false;
                TransferIsBusy = false;
            }
        }
        /// <summary>
        /// Registers a file already at filePath without copying it, so Filename is the given path
        /// itself. A nonzero docuFileId is passed as the record Id, with 0 as the default. A
        /// missing file saves nothing, exceptions are logged and swallowed, and the busy flags are
        /// cleared afterwards in every case.
        /// </summary>
        internal async Task SaveFile(string filePath, int docuFileId = 0)
        {
            TransferIsBusy = true;
            IsBusy = true;

            try
            {
                await _logService.WriteLogAsync("SaveFile before file exists", filePath);

                if (File.Exists(filePath))
                {
                    await _logService.WriteLogAsync("SaveFile exists", filePath);

                    FileInfo fileInfo = new FileInfo(filePath);

                    // FileType follows the extension case-insensitively: "report.PDF" gives 1,
                    // while "plan.docx" and files with any other extension give 4.
                    string ext = fileInfo.Extension;

                    var destFileInfo = new FileInfo(filePath);

                    var docuFile = new DocuFile
                    {
                        Id = docuFileId,

                        Filename = filePath,
                        GarrilixFileName = string.Empty,
                        ClientId = _clientId,
                        Subject = destFileInfo.Name,
                        DocuId = _docuId,
                        GarrilixDocuId = _garrilixDocuId,

                        Type = 0,

                        FileType = ext.ToLower() == ".pdf" ? 1 : 4,

                        Deleted = false,
                        Visible = true,
                        Valid = true,
                    };

                    await _docuDataService.SaveDocuFile(docuFile);

                    await RefreshDocuMediaFiles();

                }

            }
            catch (Exception ex)
            {

                await _logService.WriteLogAsync(ex);
            }

            IsBusy = false;
            TransferIsBusy = false;
        }

        /// <summary>
        /// Rebuilds the list from every media file record of _docuId, mapping each record field by
        /// field into a DocuFileModel. When _docuId is not positive, the method returns and the
        /// current collection and FilesCount stay as they are. Staff lookups are awaited one item
        /// at a time, so the loop's duration grows with the number of files.
        /// </summary>
        public async Task RefreshDocuMediaFiles()
        {
            if (_docuId > 0)
            {
                var docuFiles = await _docuDataService.GetAllDocuMediaFiles(_docuId);

                // get all documents by docuId
                DocuMediaFiles = new ObservableCollection<DocuFileModel>();

                foreach (var item in docuFiles)
                {
                    DocuFileModel docuFileModel = new DocuFileModel();

                    docuFileModel.ClientId = item.ClientId;
                    docuFileModel.Id = item.Id;
                    docuFileModel.GarrilixId = item.GarrilixId;
                    docuFileModel.GarrilixDocuId = item.GarrilixDocuId;
                    docuFileModel.DocuId = item.DocuId;

                    docuFileModel.FileName = item.Filename;
                    docuFileModel.GarrilixFileName = item.GarrilixFileName;
                    docuFileModel.Subject = item.Subject;
                    if (item.ThumbNail != null)
                    {
                        docuFileModel.ThumbNail = item.ThumbNail;
                    }

                    docuFileModel.Type = item.Type;

                    docuFileModel.FileType = item.FileType;

                    // Only still images with a stored path get a DisplayFileName.
                    if (!string.IsNullOrEmpty(docuFileModel.FileName) && docuFileModel.FileType == 0)
                    {
                        docuFileModel.DisplayFileName = docuFileModel.FileName;
                    }

                    // A positive GarrilixId means the record has a server id, and the model gets
                    // the sync-state glyph. Records without one leave SyncStateIcon unset.
                    if (docuFileModel.GarrilixId > 0)
                    {
                        docuFileModel.SyncStateIcon = "\uF00C";
                    }

                    // Server size in bytes divided by 1,000,000 gives megabytes. For example,
                    // 2,500,000 becomes 2.5, which the Info text later shows as "2.500 MB".
                    docuFileModel.FileSize = Convert.ToDouble(item.FileSize) / 1000000;

                    docuFileModel.Created = item.Created;
                    docuFileModel.CreatedUserId = item.CreatedUserId;
                    docuFileModel.ModTime = item.ModTime;
                    docuFileModel.ModUserId = item.ModUserId;


                    // Creator and modifier ids are looked up as Garrilix staff ids. A zero id
                    // leaves the staff reference unset, which the info text then shows as an empty
                    // name.
                    if (docuFileModel.CreatedUserId > 0)
                    {
                        docuFileModel.CreatedStaff = await _staffDataService.GetStaffByGarrilixIdAsync(docuFileModel.CreatedUserId);
                    }

                    if (docuFileModel.ModUserId > 0)
                    {
                        docuFileModel.ModStaff = await _staffDataService.GetStaffByGarrilixIdAsync(docuFileModel.ModUserId);
                    }

                    // if the file exists locally, overwrite file information with local file information
                    if (File.Exists(item.Filename))
                    {
                        FileInfo fileInfo = new FileInfo(item.Filename);

                        docuFileModel.LastModifiedLocal = fileInfo.LastWriteTime;
                        // Local size uses the same divisor, so server and local sizes compare
                        // directly. Files not on disk keep the model's default LastModifiedLocal
                        // and LocalFileSize.
                        docuFileModel.LocalFileSize = Convert.ToDouble(fileInfo.Length) / 1000000;
                    }

                    DocuMediaFiles.Add(docuFileModel);
                }

                // For example, three items give "3 Dateien".
                FilesCount = DocuMediaFiles.Count.ToString() + " Dateien";
            }
        }

        /// <summary>
        /// Builds an action menu for the tapped list item and dispatches on the chosen label. The
        /// event args must be Syncfusion ItemTappedEventArgs whose ItemData is a DocuFileModel, or
        /// the direct casts throw. The dialog title prefers the server file name over the local
        /// path.
        /// </summary>
        async Task OnImageTappedAsync(object eventArgs)
        {
            var tappedArgs = (Syncfusion.ListView.XForms.ItemTappedEventArgs)eventArgs;

            DocuFileModel docuFile = (DocuFileModel)tappedArgs.ItemData;
            List<string> choices = new List<string>();

            choices.Add("Extern öffnen");

            string filename = !string.IsNullOrEmpty(docuFile.GarrilixFileName) ? docuFile.GarrilixFileName : docuFile.FileName;

            // Edit is offered for every still image, even without a local file; rotation
            // additionally needs the file on disk.
            if (docuFile.FileType == 0)
            {
                choices.Add("Bearbeiten");
            }

            // check if we have file locally and if it is an image, then offer rotation option
            if (docuFile.FileType == 0 && File.Exists(docuFile.FileName))
            {
                choices.Add("Drehen...");
            }

            choices.Add("Beschriftung ändern");
            choices.Add("Aktualisieren");
            choices.Add("Info");
            choices.Add("Löschen");

            // Built up front because both Info and the refresh confirmation show it. A missing
            // staff entry yields an empty name through the null-conditional.
            string infoString = "Erstellt von: " + docuFile.CreatedStaff?.Name + "\n" +
                                    "Erstellt am: " + docuFile.Created.ToString() + "\n" +
                                    "zul. geändert von: " + docuFile.ModStaff?.Name + "\n" +
                                    "zul. geändert am: " + docuFile.ModTime.ToString() + " (Server)" + "\n" +
                                    "zul. geändert am: " + docuFile.LastModifiedLocal.ToString() + " (Lokal)" + "\n" +
                                    "Dateigröße: " + Math.Round(docuFile.FileSize, 3).ToString("F3") + " MB (Server)" + "\n" +
                                    "Dateigröße: " + Math.Round(docuFile.LocalFileSize, 3).ToString("F3") + " MB (Lokal)";

            // A cancel or dismissal returns a value that matches no case and falls through to
            // default.
            string selectedChoice = await _dialogService.ShowChoiceDialog(filename, ChoiceDialogCancelButton, null, choices.ToArray());

            switch (selectedChoice)
            {
                case "Bearbeiten":

                    // If the image is not on disk, the user can download the docu's files first.
                    // Declining breaks out without navigating, while accepting continues to the
                    // editor after the download.
                    if (string.IsNullOrEmpty(docuFile.FileName) || !File.Exists(docuFile.FileName))
                    {
                        bool result = await _messageService.ShowMessage("Bearbeiten", "Datei konnte nicht gefunden werden. Dateien vom Server herunterladen?", "OK", "Abbrechen");

                        if (result)
                            await TransferFilesFromServerAsync();
                        else
                            break;
                    }

                    await _navigationService.NavigateToAsync<EditImageViewModel>(docuFile);
                    break;
                case "Extern öffnen":
                    await OpenFile(docuFile.Id);
                    break;
                case "Beschriftung ändern":
                    await OnTextTappedAsync(docuFile.Id);
                    break;
                case "Aktualisieren":
                    // Refresh asks for confirmation with the info text appended, then RefreshFile
                    // re-saves the stored record.
                    if (await _messageService.ShowMessage($"Überschreiben - {filename}", "Möchten Sie die Datei mit der lokal gespeicherten Datei überschreiben?" + "\n\n" + infoString, "OK", "Abbrechen"))
                    {
                        await RefreshFile(docuFile.Id);
                    }
                    break;
                case "Info":
                    await _dialogService.ShowAlertAsync(infoString, $"Info - {filename}", "OK");
                    break;
                case "Löschen":
                    await OnDeleteDocuFileAsync(docuFile);
                    break;
                case "Drehen...":
                    await ShowRotationChoices(docuFile);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Loads the record by local id and hands the stored path to the platform launcher, which
        /// opens it in an external app. IsBusy is cleared before the launcher or alert runs, so the
        /// busy state is off while the external app or dialog is showing.
        /// </summary>
        public async Task OpenFile(int localFileId)
        {
            IsBusy = true;

            var file = await _docuDataService.GetDocuFileById(localFileId);

            if (file != null)
            {
                var pathToFile = file.Filename;

                IsBusy = false;

                if (File.Exists(pathToFile))
                {
                    await Launcher.OpenAsync(new OpenFileRequest
                    {
                        File = new ReadOnlyFile(pathToFile)
                    });
                }
                else
                {
                    await _dialogService.ShowAlertAsync("Datei konnte nicht gefunden werden: " + file.Filename, "Datei öffnen", "OK");
                }

            }
            else
            {
                await _dialogService.ShowAlertAsync("Datei konnte nicht gefunden werden. (Datenbankeintrag leer)", "Datei öffnen", "OK");
                IsBusy = false;
            }
        }

        /// <summary>
        /// Loads the record by local id. When its file exists, the record is passed unchanged back
        /// to SaveDocuFile and the list is reloaded; otherwise the same alerts as OpenFile are
        /// shown.
        /// </summary>
        public async Task RefreshFile(int localFileId)
        {
            IsBusy = true;


            var file = await _docuDataService.GetDocuFileById(localFileId);


            if (file != null)
            {
                var pathToFile = file.Filename;

                IsBusy = false;

                if (File.Exists(pathToFile))
                {
                    await _docuDataService.SaveDocuFile(file);

                    await RefreshDocuMediaFiles();

                }
                else
                {
                    await _dialogService.ShowAlertAsync("Datei konnte nicht gefunden werden: " + file.Filename, "Datei öffnen", "OK");
                }

            }
            else
            {
                await _dialogService.ShowAlertAsync("Datei konnte nicht gefunden werden. (Datenbankeintrag leer)", "Datei öffnen", "OK");
                IsBusy = false;
            }

            IsBusy = false;
        }

        /// <summary>
        /// Returns immediately on every platform other than UWP. On UWP it passes the docu
        /// directory to the file helper's LaunchFolder, and since _fileHelper is set in
        /// InitializeAsync, this needs initialization first.
        /// </summary>
        void OnFilePathOpenCommandAsync()
        {
            if (Device.RuntimePlatform != Device.UWP) return;

            _fileHelper.LaunchFolder(_localDocumentFilePath);
        }

        /// <summary>
        /// Same id parsing as EditText, with IsBusy raised around the navigation.
        /// </summary>
        async Task OnTextTappedAsync(object id)
        {
            IsBusy = true;

            int intItemId = int.Parse($"{id}");

            DocuFileModel docuFile = new DocuFileModel();
            docuFile.Id = intItemId;

            await _navigationService.NavigateToAsync<EditDocuFileTextViewModel>(docuFile);

            IsBusy = false;
        }
        /// <summary>
        /// Without internet access it shows an alert and neither downloads nor refreshes the list.
        /// </summary>
        public async Task TransferFilesFromServerAsync()
        {
            IsBusy = true;

            int clientId = _clientId;
            // A download runs only when all three ids are positive, but the list is refreshed
            // either way.
            int docuId = _docuId;
            int garrilixDocuId = _garrilixDocuId;

            TransferResult transferResult = new TransferResult();

            if (IsConnected)
            {
                if (clientId > 0 && docuId > 0 && garrilixDocuId > 0)
                {
                    await _docuDataService.GetFilesFromServer(_docuId, garrilixDocuId);

                }

                await RefreshDocuMediaFiles();

            }
            else
            {
                await _dialogService.ShowAlertAsync("Keine Internetverbindung. Dateien nicht heruntergeladen. ", "Dateitransfer", "Ok");

            }

            IsBusy = false;
        }

        /// <summary>
        /// Deletes the record by its local id and removes the model from the visible list without a
        /// full reload, then syncs unless an offline mode is active. A parameter that is not a
        /// DocuFileModel only toggles IsBusy.
        /// </summary>
        async Task OnDeleteDocuFileAsync(object parameter)
        {
            IsBusy = true;

            DocuFileModel docuFileModel = parameter as DocuFileModel;


            // delete from database local
            if (docuFileModel != null)
            {
                await _docuDataService.DeleteDocuFile(docuFileModel.Id);

                DocuMediaFiles.Remove(docuFileModel);

                if (!ConnectionState.AnyOfflineModeIsActive())
                {
                    await _syncDataService.SyncToGarrilixMobile();
                }
            }

            IsBusy = false;
        }

        /// <summary>
        /// Builds the path under the helper's local path from clientId, order number,
        /// "Documentation" and the docu number with dots replaced by underscores. For example,
        /// client 7, order "1001" and docu "3.2" give the segments 7, 1001, Documentation, 3_2.
        /// Because the method is static, it reads App.clientId rather than the view model's
        /// _clientId.
        /// </summary>
        public static string GetLocalDocuFilesDir(string orderNumber, string docuNumber)
        {
            var pathToDocuFiles = Path.Combine(App.clientId.ToString(), orderNumber, "Documentation", docuNumber.Replace('.', '_'));

            return Path.Combine(DependencyService.Get<IFileHelper>(DependencyFetchTarget.GlobalInstance).GetLocalPath(), pathToDocuFiles);
        }

        /// <summary>
        /// Rotates the image at imagePath in place and returns that path, or shows an alert, logs
        /// the error and returns an empty string on any failure. With temp set, the original is
        /// first copied beside itself with "_temp" before the extension (photo.jpg becomes
        /// photo_temp.jpg), and that copy is decoded so the original path can be deleted and
        /// rewritten.
        /// </summary>
        public async Task<string> RotateImage(string imagePath, int rotation = 90, bool temp = false)
        {
            try
            {
                string tempPath = imagePath;
                if (temp)
                {
                    string ext = System.IO.Path.GetExtension(imagePath);
                    tempPath = imagePath.Replace(ext, "_temp" + ext);
                    System.IO.File.Copy(imagePath, tempPath, true);
                }

                if (System.IO.File.Exists(tempPath))
                {
                    System.IO.File.Delete(imagePath);
                }

                string filename = System.IO.Path.GetFileName(tempPath);

                // The rotated bitmap is re-encoded as JPEG at quality 90, whatever the source
                // format.
                SKData data = SKImage.FromBitmap(Rotate(tempPath, rotation)).Encode(SKEncodedImageFormat.Jpeg, 90);

                // OpenOrCreate does not truncate an existing file, but the original was deleted
                // just above when it existed, so the stream writes a new file.
                using (System.IO.FileStream file = new System.IO.FileStream(imagePath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write))
                {
                    data.SaveTo(file);
                }

                return imagePath;
            }
            catch (Exception ex)
            {
                await _dialogService.ShowAlertAsync("Fehler beim Drehen des Bildes.", "Bild drehen", "OK");
                await _logService.WriteLogAsync(ex);

                return string.Empty;
            }
        }

        /// <summary>
        /// Turns the decoded image clockwise by whole quarter turns. The count is rotation / 90 (90
        /// gives 1, 180 gives 2, 270 gives 3), and any remainder is dropped. An odd count swaps
        /// width and height for the target bitmap, an even count keeps them, and the caller owns
        /// the returned bitmap.
        /// </summary>
        public SKBitmap Rotate(string path, int rotation)
        {
            var rotationCount = rotation / 90;

            using (var bitmap = SKBitmap.Decode(path))
            {
                var tempBitmap = new SKBitmap(bitmap.Height, bitmap.Width);

                if (rotationCount % 2 == 0) tempBitmap = new SKBitmap(bitmap.Width, bitmap.Height);

                using (var tempCanvas = new SKCanvas(tempBitmap))
                {
                    // Each pass shifts the origin by the current target edge and turns the canvas
                    // 90 degrees, so the drawn image lands inside the target. For 90 degrees on a
                    // 400x300 image, the target is 300x400 and the origin moves right by 300, so
                    // the source's top edge maps onto the target's right side.
                    for (int f = 0; f < rotationCount; f++)
                    {
                        //translate the canvas to center of portrait after rotation
                        if (f % 2 == 0)
                            tempCanvas.Translate(tempBitmap.Width, 0);
                        else
                            tempCanvas.Translate(tempBitmap.Height, 0);

                        tempCanvas.RotateDegrees(90);
                    }

                    //now draw the bitmap to the canvas
                    tempCanvas.DrawBitmap(bitmap, 0, 0);

                    return tempBitmap;
                }
            }
        }

        /// <summary>
        /// Offers three turns and maps them to clockwise angles: right is 90, 180° is 180, and left
        /// is 270, that is, three clockwise quarter turns. A cancelled dialog leaves the angle at
        /// 0, so nothing happens.
        /// </summary>
        public async Task ShowRotationChoices(DocuFileModel docuFile)
        {
            List<string> choices = new List<string>();

            choices.Add("90° nach rechts");
            choices.Add("180°");
            choices.Add("90° nach links");

            string selectedChoice = await _dialogService.ShowChoiceDialog(docuFile.FileName, ChoiceDialogCancelButton, null, choices.ToArray());

            int rotationAngle = 0;

            switch (selectedChoice)
            {
                case "90° nach rechts":
                    rotationAngle = 90;

                    break;
                case "180°":
                    rotationAngle = 180;

                    break;
                case "90° nach links":
                    rotationAngle = 270;

                    break;

                default:
                    break;
            }

            if (rotationAngle > 0)
            {
                // With temp set, the rotation reads from a copy and rewrites the original path.
                // After success, the data service returns a new thumbnail, which replaces the
                // model's ThumbNail without rebuilding the list.
                var result = await RotateImage(docuFile.FileName, rotationAngle, true);
                if (!string.IsNullOrEmpty(result))
                {
                    ThumbNailResult thumbNailResult = await _docuDataService.UpdateDocuFileSetImage(docuFile);

                    if (thumbNailResult != null)
                    {
                        docuFile.ThumbNail = thumbNailResult.ThumbNail;
                    }
                }
            }
        }
    }
}
