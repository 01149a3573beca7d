/*
 * Event handlers for this page take photos, videos and files from the camera, the gallery or a
 * file picker, and pass each resulting file path to the view model's save methods. Each handler
 * branches on Device.RuntimePlatform. Camera photos go through Plugin.Media, except on iOS, which
 * uses Xamarin.Essentials MediaPicker. Multi-select gallery picks on iOS and Android open a
 * platform IMediaService gallery and get their results later through MessagingCenter, while UWP
 * awaits its picker directly. Each async void handler catches its own exceptions and logs them
 * through _logService, because an exception left to escape an async void method is not observed by
 * any caller.
 */
namespace NortaTro.Views {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Acr.UserDialogs;
    using NortaTro.Helpers;
    using NortaTro.Models;
    using NortaTro.Services.Dialog;
    using NortaTro.Services.Navigation;
    using NortaTro.ViewModels;
    using NortaTro.ViewModels.Base;
    using Plugin.Media;
    using Plugin.Media.Abstractions;
    using Plugin.Permissions;
    using Plugin.Permissions.Abstractions;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Xamarin.Essentials;
    using NortaTro.Services.NavigationService;
    using Plugin.FilePicker;
    using Syncfusion.XForms.ComboBox;

    /// <summary>
    /// To create the DocuMedia files list
    /// </summary>
    public partial class DocuMediaFilesView : ContentPage {

        private async void OnTakePhotoClicked(object sender, EventArgs args) {
            try {

                // On UWP, CrossMedia is initialized before its camera capabilities are queried.
                // Other platforms skip this step.
                if (Device.RuntimePlatform == "UWP") {
                    await CrossMedia.Current.Initialize();
                }

                // If there is no camera or capture is unsupported, the handler alerts and stops,
                // and nothing reaches the view model.
                if (!CrossMedia.Current.IsCameraAvailable ||
                    !CrossMedia.Current.IsTakePhotoSupported) {
                    await DisplayAlert("Fotoaufnahme nicht möglich",
                        "Keine Kamera vorhanden.", "OK");
                    return;
                }

                var filePath = this.viewModel._localDocumentFilePath;

               // Non-iOS platforms use Plugin.Media. The photo is scaled so its larger side is at
               // most 2000 pixels and compressed at quality 75. Cropping is offered only on
               // Android, and metadata is saved only on platforms other than Android.
               if (Device.RuntimePlatform != "iOS") {
                    var photo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions {
                        Directory = "GarrilixMobile",
                        SaveToAlbum = true,
                        CompressionQuality = 75,
                        CustomPhotoSize = 50,
                        PhotoSize = PhotoSize.MaxWidthHeight,
                        MaxWidthHeight = 2000,
                        DefaultCamera = CameraDevice.Rear,
                        AllowCropping = Device.RuntimePlatform == "Android",
                        SaveMetaData = Device.RuntimePlatform != "Android"
                    });

                    // A null result means the capture was cancelled, so nothing is saved.
                    if (photo == null) {
                        return;
                    }

                    // save the image in viewmodel
                    await this.viewModel.SaveImageFromCamera(photo.Path);

                } else if (Device.RuntimePlatform == "iOS") {
                    try {
                        // A null FileResult means the user cancelled. Otherwise LoadPhotoAsync is
                        // awaited and its result is passed to SaveImageFromCamera as the path.
                        var takenPhoto = await MediaPicker.CapturePhotoAsync();
                        if (takenPhoto != null) {
                            var photoPath = this.LoadPhotoAsync(takenPhoto);
                            await this.viewModel.SaveImageFromCamera(await photoPath);
                        }
                    } catch (FeatureNotSupportedException fnsEx) {
                        _logService.WriteLog(fnsEx);
                        await DisplayAlert("Gerätefehler", fnsEx.ToString(), "OK");
                    } catch (PermissionException pEx) {
                        _logService.WriteLog(pEx);
                        await DisplayAlert("Zugriffsfehler", pEx.ToString(), "OK");
                    } catch (Exception ex) {
                        _logService.WriteLog(ex);
                        await DisplayAlert("Fehler", ex.ToString(), "OK");
                    }
                }
            } catch (Exception stdEx) {
                // The outer catch only logs and shows no alert, so failures in the non-iOS path
                // are silent to the user.
                _logService.WriteLog(stdEx);
            }
        }

        private async void OnPickPhotoClicked(object sender, System.EventArgs args) {
            // IsBusy is cleared at the end of the method, and the early returns clear it
            // themselves.
            this.IsBusy = true;
            try {
                // Both permission statuses are only read here; nothing requests them.
                var storagePermissions = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                var photoPermissions = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Photos);

                // On iOS with an Unknown photo status, a single medium-sized photo is picked
                // through CrossMedia instead. The Granted check below uses the statuses read
                // earlier, so with Unknown it fails and the multi-select path is skipped for this
                // tap.
                if ((Device.RuntimePlatform == "iOS") &&
                    (photoPermissions == Plugin.Permissions.Abstractions.PermissionStatus.Unknown)) {

                    try {

                        if (!CrossMedia.Current.IsPickPhotoSupported) {
                            await DisplayAlert("Fotoauswahl nicht möglich",
                                "Fehlende Berechtigung.", "OK");
                            this.IsBusy = false;
                            return;
                        }

                        var photo = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions {
                            PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium
                        });

                        if (photo == null) {
                            this.IsBusy = false;
                            return;
                        }
                        await this.viewModel.SaveImageFromLibrary(photo.Path);
                    } catch (Exception ex) {
                        await this._logService.WriteLogAsync(ex);
                    }
                }

                if ((storagePermissions == Plugin.Permissions.Abstractions.PermissionStatus.Granted) &&
                    (photoPermissions == Plugin.Permissions.Abstractions.PermissionStatus.Granted)) {

                    if (Device.RuntimePlatform == "iOS") {
                        DependencyService.Get<IMediaService>().OpenGallery();

                        // Unsubscribing before subscribing keeps one handler for
                        // "ImagesSelectediOS" across repeated taps, so a selection is saved once
                        // rather than once per tap. The selection arrives later as a message sent
                        // with the App as sender.
                        MessagingCenter.Unsubscribe<App, List<string>>((App)Xamarin.Forms.Application.Current, "ImagesSelectediOS");

                        MessagingCenter.Subscribe<App, List<string>>((App)Xamarin.Forms.Application.Current, "ImagesSelectediOS", async (s, images) => {
                            if (images.Count > 0) {
                                await this.viewModel.SaveMultipleImagesFromLibrary(images);
                            }
                        });
                    } else if (Device.RuntimePlatform == "Android") {
                        DependencyService.Get<IMediaService>().OpenGallery();

                        MessagingCenter.Unsubscribe<App, List<ImageData>>((App)Xamarin.Forms.Application.Current, "ImagesSelectedAndroid");

                        // Android messages carry ImageData items, each holding a path and a
                        // rotation value, and the same unsubscribe-then-subscribe pattern applies.
                        MessagingCenter.Subscribe<App, List<ImageData>>((App)Xamarin.Forms.Application.Current, "ImagesSelectedAndroid", async (s, images) => {
                          try {
                            if (images.Count > 0) {
                                List<string> photoList = new List<string>();

                                // avoid rotated images from camera
                                foreach (ImageData i in images) {
                                    // Paths whose file no longer exists are dropped without
                                    // notice.
                                    if (File.Exists(i.Path) == true) {
                                        int rotation = i.Rotation;
                                        string extension = Path.GetExtension(i.Path);

                                        // Only a rotation value of 6 on a file whose extension is
                                        // exactly ".jpg" or ".jpeg" goes through RotateImage, and
                                        // the returned path replaces the original. The comparison
                                        // is case-sensitive, so "photo.JPG" with rotation 6 is
                                        // added unrotated.
                                        if ((rotation == 6) && ((extension == ".jpg") || (extension == ".jpeg"))) {
                                            string photoRotationDone = this.RotateImage(i.Path);
                                            photoList.Add(photoRotationDone);
                                        } else {
                                            photoList.Add(i.Path);
                                        }
                                    }
                                }
                                // This call runs even when every file was filtered out and
                                // photoList is empty.
                                await this.viewModel.SaveMultipleImagesFromLibrary(photoList);
                            }
                          } catch (Exception selectionEx) {
                              await this._logService.WriteLogAsync(selectionEx);
                          }
                        });
                    } else if (Device.RuntimePlatform == "UWP") {
                        // UWP awaits the picker directly and passes the local document path. A
                        // null result triggers an error alert, while an empty list means nothing
                        // was chosen and is ignored.
                        List<string> files = await DependencyService.Get<IMediaService>().PickMultipleFilesAsync(this.viewModel._localDocumentFilePath);

                        if (files != null && files.Count > 0) {
                            await this.viewModel.SaveMultipleImagesFromLibrary(files);
                        } else if (files == null) {
                            await DisplayAlert("Fehler", "Dateien konnten nicht geladen werden", "OK");
                        }
                    }
                }
            } catch (Exception ex) {
                // Any failure in the permission checks or the platform branches ends here, showing
                // the exception text and message before logging.
                await _dialogService.ShowAlertAsync("Fehlermeldung: " + ex.ToString() + "\n" + ex.Message, "Datei konnte nicht geladen werden.", "OK");
                _logService.WriteLog(ex);
            }
            this.IsBusy = false;
        }

        private async void OnTakeVideoClicked(object sender, System.EventArgs args) {
            try {
                if (Device.RuntimePlatform == "UWP") {
                    await CrossMedia.Current.Initialize();
                }

                if (!CrossMedia.Current.IsCameraAvailable ||
                    !CrossMedia.Current.IsTakeVideoSupported) {
                    await DisplayAlert("Videoaufnahme nicht möglich",
                        "Keine Kamera vorhanden.", "OK");
                    return;
                }

                // The video is stored as "video.mp4" in "DefaultVideos". The returned MediaFile is
                // disposed only after the view model has saved it, and disposal is skipped if
                // saving throws.
                var file = await CrossMedia.Current.TakeVideoAsync(new StoreVideoOptions {
                    Name = "video.mp4",
                    Directory = "DefaultVideos"
                });

                if (file == null)
                    return;

                await this.viewModel.SaveVideoFromCamera(file.Path);

                // https://forums.xamarin.com/discussion/37649/plugin-media-gets-memory-crash-issue
                file.Dispose();

            } catch (Exception ex) {
                await _logService.WriteLogAsync(ex);
            }
        }

        private async void OnPickVideoClicked(object sender, System.EventArgs args) {
            try {

                // If picking videos is unsupported, the handler alerts and returns before opening
                // any picker.
                if (!CrossMedia.Current.IsPickVideoSupported) {
                    await DisplayAlert("Videoauswahl nicht möglich",
                        "Fehlende Berechtigung.", "OK");
                    return;
                }

                // A null result means the pick was cancelled.
                var file = await CrossMedia.Current.PickVideoAsync();
                if (file == null) {
                    return;
                }

                await this.viewModel.SaveVideoFromLibrary(file.Path);

                // https://forums.xamarin.com/discussion/37649/plugin-media-gets-memory-crash-issue
                file.Dispose();

            } catch (Exception ex) {
                await _logService.WriteLogAsync(ex);
            }
        }

        private async void OnPickFileClicked(object sender, EventArgs args) {
            try {
                // PickAndShowFile does all the work, and this wrapper only keeps its exceptions
                // from escaping the async void handler.
                await this.PickAndShowFile();
            } catch (Exception ex) {
                await this._logService.WriteLogAsync(ex);
            }
        }
    }
}
