/*
 * Code-behind for a page that collects documentation media: its buttons capture or pick photos,
 * videos and arbitrary files through platform-specific routes, turn each result into a local file
 * path, and hand that path to the shared view model's save methods. The view model resolved in the
 * constructor is both the binding context and the target of every handler, and its
 * _localDocumentFilePath is the destination folder for copied files. Gallery picks on iOS and
 * Android finish asynchronously: the page opens the native gallery, then waits for a
 * MessagingCenter message from App carrying the chosen paths. Android picks flagged with rotation
 * 6 are re-encoded upright through SkiaSharp before saving, and IsBusy brackets the photo-pick and
 * file-pick flows.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NortaTro.Helpers;
using NortaTro.Services.Data;
using NortaTro.Services.Dialog;
using NortaTro.ViewModels;
using NortaTro.ViewModels.Base;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using SkiaSharp;
using Syncfusion.ListView.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfBusyIndicator.XForms;
using NortaTro.Enums;
using System.IO;
using NortaTro.Models;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocuMediaFilesView : ContentPage
    {
        /// <summary>
        /// Set once in the constructor; every button handler and list callback forwards its result
        /// to this instance.
        /// </summary>
        private readonly DocuMediaFilesViewModel viewModel;
        private readonly LogService _logService;
        /// <summary>
        /// Used only by the photo-pick handler's outer catch; every other failure path only logs or
        /// uses DisplayAlert.
        /// </summary>
        private IDialogService _dialogService;

        public DocuMediaFilesView()
        {
            InitializeComponent();
            // The same resolved instance becomes both the XAML binding context and the field, so
            // bindings and code-behind calls act on one view model.
            BindingContext = viewModel = ViewModelLocator.Resolve<DocuMediaFilesViewModel>();
            Xamarin.Forms.NavigationPage.SetTitleView(this, new TitleViewOrderInfo(true, false, true, true, "", false));
            _logService = ViewModelLocator.Resolve<LogService>();
            _dialogService = ViewModelLocator.Resolve<IDialogService>();

            // A long press selects the held row by assigning SelectedItem in code; an item that is
            // not a DocuFileModel assigns null.
            listView.ItemHolding += ListView_ItemHolding;

            // Photo capture takes two routes: on non-iOS platforms the Media plugin shoots and
            // stores the photo with resize options, while on iOS Xamarin.Essentials captures it
            // and LoadPhotoAsync copies it into the cache. The outer catch only logs, so failures
            // on the non-iOS route show no message.
            takePhoto.Clicked += async (sender, args) =>
            {               
                try
                {
                    if (Device.RuntimePlatform == Device.UWP)
                    {
                        // On UWP the plugin is initialized first, because the availability checks
                        // on the next line run straight after.
                        await CrossMedia.Current.Initialize();
                    }
                    if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                    {
                        await DisplayAlert("Fotoaufnahme nicht möglich", "Keine Kamera vorhanden.", "OK");
                        return;
                    }

                    var folderpath = viewModel._localDocumentFilePath;

                    if (Device.RuntimePlatform != Device.iOS)
                    {
                        // Stores the photo at 50 percent of its size (PhotoSize.Custom), JPEG
                        // quality 75, longest side capped at 2000. Cropping is offered only on
                        // Android, and metadata is kept everywhere except Android.
                        var mediaOptions = new StoreCameraMediaOptions
                        {
                            Directory = "GarrilixMobile",
                            SaveToAlbum = true,
                            CompressionQuality = 75,
                            CustomPhotoSize = 50,
                            PhotoSize = PhotoSize.Custom,
                            MaxWidthHeight = 2000,
                            DefaultCamera = CameraDevice.Rear,
                            AllowCropping = Device.RuntimePlatform == Device.Android,
                            SaveMetaData = Device.RuntimePlatform == Device.Android ? false : true
                        };

                        var file = await CrossMedia.Current.TakePhotoAsync(mediaOptions);

                        // A null file means the capture was cancelled, so nothing is saved.
                        if (file == null)
                            return;

                        await viewModel.SaveImageFromCamera(file.Path);
                    }
                    else
                    {
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            try
                            {
                                // Returns null when the user cancels; the photo is saved only when
                                // a result comes back.
                                var photo = await MediaPicker.CapturePhotoAsync();
                                if (photo != null)
                                {
                                    var path = await LoadPhotoAsync(photo);
                                    await viewModel.SaveImageFromCamera(path);
                                }
                            }
                            catch (FeatureNotSupportedException fnsEx)
                            {
                                // Feature is not supported on the device
                                _logService.WriteLog(fnsEx);
                                // These catches run from most specific to the general Exception
                                // last; C# rejects a general catch placed before a more specific
                                // one.
                                await DisplayAlert("Gerätefehler", fnsEx.ToString(), "OK");
                            }
                            catch (PermissionException pEx)
                            {
                                // Permissions not granted
                                _logService.WriteLog(pEx);
                                await DisplayAlert("Zugriffsfehler", pEx.ToString(), "OK");
                            }
                            catch (Exception ex)
                            {
                                _logService.WriteLog(ex);
                                await DisplayAlert("Fehler", ex.ToString(), "OK");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logService.WriteLog(ex);
                }
            };

            // Permission statuses are only read, never requested. On iOS with the Photos status
            // still Unknown, a single photo is picked through the Media plugin; when both Storage
            // and Photos are Granted, a platform-specific gallery or multi-file picker opens
            // instead.
            pickPhoto.Clicked += async (sender, args) =>
            {
                IsBusy = true;
                
                try
                {
                    var storagePermissions = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                    var photoPermissions = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Photos);

                    // Worked case: on iOS with Photos Unknown this block runs, and because Unknown
                    // is not Granted the check at 161 fails, so the picked photo is not also
                    // offered through the gallery.
                    if (Device.RuntimePlatform == Device.iOS && photoPermissions == PermissionStatus.Unknown)
                    {
                        try
                        {
                            if (!CrossMedia.Current.IsPickPhotoSupported)
                            {
                                await DisplayAlert("Fotoauswahl nicht möglich", "Fehlende Berechtigung.", "OK");
                                IsBusy = false;
                                return;
                            }

                            // Medium size asks the plugin to scale the picked photo down before
                            // returning its path.
                            var pickmediaOptions = new PickMediaOptions() { PhotoSize = PhotoSize.Medium };

                            var file = await CrossMedia.Current.PickPhotoAsync(pickmediaOptions);

                            if (file == null)
                            {
                                IsBusy = false;
                                return;
                            }

                            await viewModel.SaveImageFromLibrary(file.Path);
                        }
                        catch (Exception ex)
                        {
                            await _logService.WriteLogAsync(ex);
                        }
                    }

                    // Both statuses must be Granted; any other combination ends silently, apart
                    // from the iOS Unknown case above.
                    if (storagePermissions == PermissionStatus.Granted && photoPermissions == PermissionStatus.Granted)
                    {
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            // OpenGallery returns before the user chooses anything, so this
                            // handler ends and clears IsBusy while the gallery is still open; the
                            // chosen paths arrive later with the ImagesSelectediOS message.
                            DependencyService.Get<IMediaService>().OpenGallery();

                            // Dropping the earlier subscription first keeps one callback per tap
                            // sequence; otherwise each tap would add another callback and one
                            // selection could be saved several times.
                            MessagingCenter.Unsubscribe<App, List<string>>((App)Xamarin.Forms.Application.Current, "ImagesSelectediOS");
                            MessagingCenter.Subscribe<App, List<string>>((App)Xamarin.Forms.Application.Current, "ImagesSelectediOS", async (s, images) =>
                            {
                                // An empty selection saves nothing.
                                if (images.Count > 0)
                                {
                                    await viewModel.SaveMultipleImagesFromLibrary(images);
                                }
                                return;
                            });
                        }
                        else if (Device.RuntimePlatform == Device.Android)
                        {
                            DependencyService.Get<IMediaService>().OpenGallery();

                            MessagingCenter.Unsubscribe<App, List<ImageData>>((App)Xamarin.Forms.Application.Current, "ImagesSelectedAndroid");
                            // On Android each selected image arrives as ImageData carrying a path
                            // and a rotation value, not as a bare path.
                            MessagingCenter.Subscribe<App, List<ImageData>>((App)Xamarin.Forms.Application.Current, "ImagesSelectedAndroid", async (s, images) =>
                            {
                                try
                                {
                                    if (images.Count > 0)
                                    {
                                        List<string> imagesForSaving = new List<string>();
                                        foreach (ImageData image in images)
                                        {
                                            // Paths that no longer exist on disk are skipped
                                            // without a message.
                                            if (File.Exists(image.Path))
                                            {
                                                int rotation = image.Rotation;
                                                string datatype = Path.GetExtension(image.Path);

                                                //rotate image if necessary
                                                if (rotation == 6 && (datatype == ".jpg" || datatype == ".jpeg"))
                                                {
                                                    // The rotated copy's path replaces the original in
                                                    // the save list; the original file is left as it
                                                    // was.
                                                    var rotatedImagefilepath = RotateImage(image.Path);
                                                    imagesForSaving.Add(rotatedImagefilepath);
                                                }
                                                else
                                                {
                                                    imagesForSaving.Add(image.Path);
                                                }
                                            }
                                        }

                                        // Runs even if every path was skipped, in which case an
                                        // empty list is passed.
                                        await viewModel.SaveMultipleImagesFromLibrary(imagesForSaving);
                                    }
                                }
                                catch (Exception selectionEx)
                                {
                                    await _logService.WriteLogAsync(selectionEx);
                                }
                                return;
                            });
                        }
                        else if (Device.RuntimePlatform == Device.UWP)
                        {
                            // On UWP the service picks files directly and returns their paths,
                            // given the document folder. A null result shows an error, while an
                            // empty list ends silently.
                            var filePaths = await DependencyService.Get<IMediaService>().PickMultipleFilesAsync(viewModel._localDocumentFilePath);

                            if (filePaths != null && filePaths.Count > 0)
                            {
                                await viewModel.SaveMultipleImagesFromLibrary(filePaths);
                            }
                            else
                            {
                                if (filePaths == null)
                                {
                                    await DisplayAlert("Fehler", "Dateien konnten nicht geladen werden", "OK");
                                }
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    // The dialog shows the full exception text followed by its message, then the
                    // error is logged.
                    await _dialogService.ShowAlertAsync("Fehlermeldung: " + ex.ToString() + "\n" + ex.Message, "Datei konnte nicht geladen werden.", "OK");
                    _logService.WriteLog(ex);
                }               

                // Reached after the catch as well, so the busy flag is cleared after errors too.
                // Early returns inside the iOS branch clear the flag themselves.
                IsBusy = false;
            };

            // Video capture: initializes the plugin on UWP, checks camera support, records, then
            // saves by path; errors are only logged.
            takeVideo.Clicked += async (sender, args) =>
            {
                try
                {
                    if (Device.RuntimePlatform == Device.UWP)
                    {
                        await CrossMedia.Current.Initialize();
                    }
                    if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakeVideoSupported)
                    {
                        await DisplayAlert("Videoaufnahme nicht möglich", "Keine Kamera vorhanden.", "OK");
                        return;
                    }

                    var file = await CrossMedia.Current.TakeVideoAsync(new StoreVideoOptions
                    {
                        Name = "video.mp4",
                        Directory = "DefaultVideos",
                    });

                    if (file == null)
                        return;

                    await viewModel.SaveVideoFromCamera(file.Path);

                    // The media file is disposed only after the view model has finished with its
                    // path.
                    file.Dispose();
                }
                catch(Exception ex)
                {
                    await _logService.WriteLogAsync(ex);
                }
            };

            pickVideo.Clicked += async (sender, args) =>
            {
                try
                {
                    // When picking videos is unsupported, the user is told a permission is
                    // missing.
                    if (!CrossMedia.Current.IsPickVideoSupported)
                    {
                        await DisplayAlert("Videoauswahl nicht möglich", "Fehlende Berechtigung.", "OK");
                        return;
                    }

                    var file = await CrossMedia.Current.PickVideoAsync();

                    if (file == null)
                        return;

                    await viewModel.SaveVideoFromLibrary(file.Path);

                    file.Dispose();
                }
                catch (Exception ex)
                {
                    await _logService.WriteLogAsync(ex);
                }
            };

            // File picking goes through PickAndShowFile; this catch logs whatever escapes it.
            pickFile.Clicked += async (sender, args) =>
            {
                try
                {
                    await PickAndShowFile();
                }
                catch(Exception e)
                {
                    await _logService.WriteLogAsync(e);
                }
            };
        }

        private void ListView_ItemHolding(object sender, ItemHoldingEventArgs e)
        {
            listView.SelectedItem = e.ItemData as DocuFileModel;
        }

        /// <summary>
        /// Picks any file, reads it fully into memory, writes a copy with the same file name into
        /// the view model's document folder, then registers that copy with SaveFile(destPath, 0).
        /// Picker errors and cancellation both end quietly with IsBusy cleared.
        /// </summary>
        async Task PickAndShowFile()
        {
            IsBusy = true;
            FileData fileData = null;
            try
            {
                fileData = await CrossFilePicker.Current.PickFile();

            }
            catch(Exception e)
            {
                await _logService.WriteLogAsync(e);
            }

            try
            {
                // A null result covers both cancellation and a picker exception logged above, and
                // both end without a message. That return clears the busy flag itself.
                if (fileData == null)
                {
                    IsBusy = false;
                    return; // user canceled file picking
                }

                if (fileData != null)
                {
                    string filepath = "";
                    filepath = fileData.FilePath;

                    // On Android the FileName is used in place of FilePath; FileInfo only supplies
                    // Name here. Example: FilePath "/sdcard/x/report.pdf" or Android FileName
                    // "report.pdf" both give Name "report.pdf", so the copy becomes
                    // localPath/report.pdf.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        filepath = fileData.FileName;
                    }              
                     
                    var fileInfo = new FileInfo(filepath);

                    string localPath = viewModel._localDocumentFilePath;
                    // Logs the destination folder at Info level before copying.
                    await _logService.WriteLogAsync(localPath.ToString(), "", LogLevel.Info, null);

                    // A file already holding that name in the folder is replaced, because
                    // ByteArrayToFile opens with FileMode.Create.
                    string destPath = Path.Combine(localPath, fileInfo.Name);

                    byte[] readBuffer;
                    using (Stream readFileStream = fileData.GetStream())
                    {
                        // The buffer is sized from the stream's Length, so the stream must report
                        // a length, and the int cast limits the copy to what an int can count.
                        readBuffer = new byte[readFileStream.Length];
                        await readFileStream.ReadAsync(readBuffer, 0, (int)readFileStream.Length);

                        await ByteArrayToFile(destPath, readBuffer);
                    }

                    await viewModel.SaveFile(destPath, 0);
                }
               
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }

            IsBusy = false;
        }

        /// <summary>
        /// Creates the file or truncates an existing one, writes the whole array synchronously and
        /// returns true; on any exception it logs and returns false. It awaits only for that
        /// logging.
        /// </summary>
        public async Task<bool> ByteArrayToFile(string fileName, byte[] byteArray)
        {
            try
            {
                using (var fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                {
                    fs.Write(byteArray, 0, byteArray.Length);
                    return true;
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                return false;
            }
        }


        /// <summary>
        /// Cancels every selection change, so tapping a row never selects it; only the long-press
        /// handler sets a selection.
        /// </summary>
        private void listView_SelectionChanging(object sender, ItemSelectionChangingEventArgs e)
        {
            e.Cancel = true;
        }


        /// <summary>
        /// The button's CommandParameter carries the identifier of the file to edit; the sender
        /// must be a Button for this cast to yield it.
        /// </summary>
        private async void editPhoto_Clicked(object sender, EventArgs e)
        {
            var docuFileId = (sender as Button).CommandParameter;

            await viewModel.EditImage(docuFileId);
        }

        private async void editText_Clicked(object sender, EventArgs e)
        {
            var docuFileId = (sender as Button).CommandParameter;

            await viewModel.EditText(docuFileId);
        }

        /// <summary>
        /// Returning true stops the platform from popping the page; the view model's
        /// BackButtonPressed decides what navigation happens.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            viewModel.BackButtonPressed();
            return true;
        }

        /// <summary>
        /// The on-screen back button goes through the same override as the hardware back key.
        /// </summary>
        private void BackButton_Clicked(object sender, EventArgs e)
        {
            this.OnBackButtonPressed();
        }

        /// <summary>
        /// Copies a captured photo into the app cache under its own file name and returns that
        /// path, or null when no photo was given.
        /// </summary>
        async Task<string> LoadPhotoAsync(FileResult photo)
        {
            // canceled
            if (photo == null)
            {
               return null;
            }
            // save the file into local storage
            var newFile = Path.Combine(FileSystem.CacheDirectory, photo.FileName);
            using (var stream = await photo.OpenReadAsync())
            using (var newStream = File.OpenWrite(newFile))
                await stream.CopyToAsync(newStream);

            return newFile;
        }

        /// <summary>
        /// Decodes the image, draws it onto a bitmap with width and height swapped, rotated 90
        /// degrees clockwise, and writes it as JPEG quality 90 into MyDocuments under the original
        /// file name. Example: a 4000x3000 source gives a 3000x4000 result.
        /// </summary>
        public string RotateImage(string path)
        {

            FileStream dataStream = File.OpenRead(path);
            string filename = Path.GetFileName(path);
            // The whole file is read into memory and decoded from a memory stream.
            var originalData = File.ReadAllBytes(path);
            var memoryStream = new MemoryStream(originalData);

            dataStream.Dispose();

            var webStream = new SKManagedStream(memoryStream);

            SKBitmap sourceBitmap = SKBitmap.Decode(webStream);

            SKBitmap rotatedBitmap = new SKBitmap(sourceBitmap.Height, sourceBitmap.Width, false);

            using (var surface = new SKCanvas(rotatedBitmap))
            {
                // Shift then rotate maps source (x, y) to (width - y, x); with width 3000, source
                // origin (0,0) lands at (3000,0), the top-right corner, giving a clockwise turn.
                surface.Translate(rotatedBitmap.Width, 0);
                surface.RotateDegrees(90);
                surface.DrawBitmap(sourceBitmap, 0, 0);
            }

            var bitmap = SKImage.FromBitmap(rotatedBitmap);
            var data = bitmap.Encode(SKEncodedImageFormat.Jpeg, 90);
            // The output goes to MyDocuments, not next to the source, so the original stays
            // untouched and a same-named earlier output there is written over.
            var rotatedFilePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), filename);
            using (var stream = new FileStream(rotatedFilePath, FileMode.OpenOrCreate, FileAccess.Write))
                data.SaveTo(stream);

            data.Dispose();
            bitmap.Dispose();
            rotatedBitmap.Dispose();
            sourceBitmap.Dispose();
            webStream.Dispose();
            memoryStream.Dispose();

            return rotatedFilePath;
        }

        /// <summary>
        /// The swiped row's Grid carries its DocuFileModel as BindingContext; any other context is
        /// ignored and nothing is deleted.
        /// </summary>
        private void SwipeDelete_Tapped(object sender, EventArgs e)
        {
            DocuFileModel docufile = (sender as Grid).BindingContext as DocuFileModel;

            if (docufile != null)
            {
                viewModel.DeleteDocuFileCommand.Execute(docufile);
            }
        }
    }
}
