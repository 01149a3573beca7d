/*
 * Hosts the Xamarin.Forms app on Android. It starts the dialog, image, barcode and NFC libraries,
 * loads App, asks for any runtime permissions not yet granted, and installs process-wide exception
 * loggers. Activity results are split by request code. PickImageId completes a
 * TaskCompletionSource that the caller must set before starting the picker. OPENGALLERYCODE
 * resolves file paths and EXIF rotation for the chosen images and publishes them over
 * MessagingCenter. Intents from launch or OnNewIntent pass their notification extras to
 * INotificationManager and are also handed to the NFC plugin.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Android.Database;
using Xamarin.Essentials;
using Android.Media;
using NortaTro.ViewModels.Base;
using NortaTro.Services.Data;
using NortaTro.Services.Notification;
using NortaTro.Models;

namespace NortaTro.Droid
{
    /// <summary>
    /// ConfigurationChanges keeps the activity alive across rotation and size changes, so the
    /// landscape switches below do not recreate it. The intent filter lets NDEF tags with the
    /// declared MIME type start this activity.
    /// </summary>
    [Activity(Label = "Garrilix mobil", Icon = "@drawable/icon", Theme = "@style/MainTheme", MainLauncher = false, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    [IntentFilter(new[] { "android.nfc.action.NDEF_DISCOVERED" }, Categories = new[] { Android.Content.Intent.CategoryDefault }, DataMimeType = "application/com.altenex.garrilix_mobil")]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {

        #region Property
        // The caller must assign PickImageTaskCompletionSource before launching with this code. If
        // it is null, SetResult throws, the catch shows a toast, and the null-conditional
        // TrySetResult does nothing.
        public static readonly int PickImageId = 1000;
        // This is a mutable static. Results with this code are returned as an ImageData list, and
        // a cancelled pick sends no message at all.
        public static int OPENGALLERYCODE = 100;
        // It is assigned in OnCreate after base.OnCreate, giving other code static access to the
        // running activity.
        internal static MainActivity Instance { get; private set; }
        public TaskCompletionSource<Stream> PickImageTaskCompletionSource { set; get; }
        // No code here assigns it, so it stays 0. That value is the fallback when an image has no
        // EXIF Orientation tag.
        public int ORIENTATION_NORMAL { get; private set; }
        #endregion

        #region Methode&Handler
        protected override void OnCreate(Bundle savedInstanceState)
        {
            #region Toolbar Ausrichtung bei Tabs setzen
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;
            #endregion
            //Der Aufruf von Acr.UserDialogs.UserDialogs muss hier vor base.OnCreate stehen
            Acr.UserDialogs.UserDialogs.Init(this);
            FFImageLoading.Forms.Platform.CachedImageRenderer.Init(false);

            // Instance is published only after base.OnCreate has run.
            base.OnCreate(savedInstanceState);
            Instance = this;

            // Essentials and Forms must be initialised before LoadApplication creates App.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            ZXing.Net.Mobile.Forms.Android.Platform.Init();

            // Permissions are kept as objects and turned into strings with ToString. Only those
            // not already granted go into permArray.
            var permissions = new List<object>();
            permissions.Add(Android.Manifest.Permission.Internet);
            permissions.Add(Android.Manifest.Permission.Camera);
            permissions.Add(Android.Manifest.Permission.Flashlight);
            permissions.Add(Android.Manifest.Permission.ReadExternalStorage);
            permissions.Add(Android.Manifest.Permission.WriteExternalStorage);
            permissions.Add(Android.Manifest.Permission.Nfc);

            List<string> permList = new List<string>();
            foreach (var perm in permissions)
            {
                if (ContextCompat.CheckSelfPermission(this, perm.ToString()) != Permission.Granted)
                {
                    permList.Add(perm.ToString());
                }
            }

            var permArray = permList.ToArray();

            // App is loaded before the subscriptions, so the orientation messages only take effect
            // once the UI exists.
            LoadApplication(new App());

            // View models send AllowLandscape to follow the sensor and PreventLandscape to lock
            // back to portrait. Both messages reuse this activity as the subscriber.
            Xamarin.Forms.MessagingCenter.Subscribe<ViewModels.ViewModelBase>(this, "AllowLandscape", (sender) =>
            {
                RequestedOrientation = ScreenOrientation.Sensor;
            });

            Xamarin.Forms.MessagingCenter.Subscribe<ViewModels.ViewModelBase>(this, "PreventLandscape", (sender) =>
            {
                RequestedOrientation = ScreenOrientation.Portrait;
            });

            // An empty array is never passed. Request code 1 comes back through
            // OnRequestPermissionsResult.
            if (permArray.Length != 0)
            {
                RequestPermissions(permArray, 1);
            }

            // All three handlers only log. The AppDomain handler also shows a toast and writes to
            // LogService.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;
            AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironmentOnUnhandledException;

            Window.SetSoftInputMode(SoftInput.AdjustResize);

            // The launching intent may carry title and message extras from a tapped notification.
            CreateNotificationFromIntent(Intent);

            Plugin.NFC.CrossNFC.Init(this);
        }

        private async void AndroidEnvironmentOnUnhandledException(object sender, RaiseThrowableEventArgs e)
        {
            Xamarin.Forms.Internals.Log.Warning(nameof(MainActivity), e.Exception.ToString() + "\n" + e.Exception.Message);
        }

        private async void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            Xamarin.Forms.Internals.Log.Warning(nameof(MainActivity), e.Exception.ToString() + "\n" + e.Exception.Message);
        }

        // ExceptionObject is cast directly to Exception. The LogService entry is written only if
        // the locator resolves an instance.
        private async void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = (Exception)e.ExceptionObject;
            Xamarin.Forms.Internals.Log.Warning(nameof(MainActivity), ex.ToString() + "\n" + ex.Message);
            Toast.MakeText(global::Xamarin.Forms.Forms.Context, "Fehler\n\n" + ex.ToString() + "\n" + ex.Message + "\n" + ex.InnerException?.ToString() + "\n" + ex.InnerException?.Message, ToastLength.Long).Show();
            LogService logEx = ViewModels.Base.ViewModelLocator.Resolve<LogService>();
            if(logEx != null)
            {
                logEx.WriteLog(ex);
            }
        }

        // The result is forwarded to both permission libraries so that whichever one made the
        // request can complete its pending call.
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent intent)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, intent);

                // We are using startActivityForResult in the Plugin.Media when user wants to pick a image from gallery,
                // so we need to catch the result here and pass it to public variable which can be accessed from the plugin
                if (requestCode == PickImageId)
                {
                    // A cancelled or empty result completes with null, so an awaiting caller gets
                    // null instead of waiting.
                    if ((resultCode == Result.Ok) && (intent != null))
                    {
                        Android.Net.Uri uri = intent.Data;
                        // The open stream passes to whoever awaits the task. Nothing here closes
                        // it.
                        Stream stream = ContentResolver.OpenInputStream(uri);

                        // Set the Stream as the completion of the Task
                        PickImageTaskCompletionSource.SetResult(stream);
                    }
                    else
                    {
                        PickImageTaskCompletionSource.SetResult(null);
                    }
                }
                // ClipData is filled when several images are picked. Otherwise the single image is
                // in intent.Data. Images whose path cannot be resolved are skipped silently, so
                // the message may carry an empty list.
                if (requestCode == OPENGALLERYCODE && resultCode == Result.Ok)
                {
                    List<ImageData> imageDatas = new List<ImageData>();
                    if (intent != null)
                    {
                        var clipData = intent.ClipData;
                        if (clipData != null)
                        {
                            for (int i = 0; i < clipData.ItemCount; i++)
                            {
                                var item = clipData.GetItemAt(i);
                                var uri = item.Uri;
                                string realPathFromURI = GetRealPathFromURI(uri);

                                //read the image rotation exif data, which affects the image orientation in the imagepicker
                                if (realPathFromURI != null)
                                {
                                    ExifInterface exif = new ExifInterface(realPathFromURI);
                                    // The raw EXIF orientation code is stored unchanged, for the
                                    // image picker to apply.
                                    int rotation = exif.GetAttributeInt("Orientation", ORIENTATION_NORMAL);
                                    imageDatas.Add(new ImageData() { Path = realPathFromURI, Rotation = rotation });
                                }
                            }
                        }
                        else
                        {
                            var uri = intent.Data;

                            string realPathFromURI = GetRealPathFromURI(uri);

                            //read the image rotation exif data, which affects the image orientation in the imagepicker
                            if (realPathFromURI != null)
                            {
                                ExifInterface exif = new ExifInterface(realPathFromURI);
                                int rotation = exif.GetAttributeInt("Orientation", ORIENTATION_NORMAL);
                                imageDatas.Add(new ImageData() { Path = realPathFromURI, Rotation = rotation });
                            }
                        }
                        // The sender must be App, to match the subscribers' MessagingCenter type.
                        Xamarin.Forms.MessagingCenter.Send((App)Xamarin.Forms.Application.Current, "ImagesSelectedAndroid", imageDatas);
                    }
                }
            }
            catch (Exception ex)
            {
                Toast.MakeText(global::Xamarin.Forms.Forms.Context, "Fehler\n\n" + ex.ToString() + "\n" + ex.Message + "\n" + ex.InnerException?.ToString() + "\n" + ex.InnerException?.Message, ToastLength.Long).Show();
                if (requestCode == PickImageId)
                {
                    // TrySetResult does not throw if the task was already completed before the
                    // failure.
                    PickImageTaskCompletionSource?.TrySetResult(null);
                }
            }
        }

        // Notification taps and NFC tags arrive here while the activity is running. Intent is not
        // replaced, so later reads of it still return the launch intent.
        protected override void OnNewIntent(Intent intent)
        {
            CreateNotificationFromIntent(intent);
            Plugin.NFC.CrossNFC.OnNewIntent(intent);
        }

        protected override void OnResume()
        {
            base.OnResume();
            Plugin.NFC.CrossNFC.OnResume();
        }

        // It only acts when extras exist. GetString yields null for a missing key, so either value
        // may reach ReceiveNotification as null.
        private void CreateNotificationFromIntent(Intent intent)
        {
            if (intent?.Extras != null)
            {
                string title = intent.Extras.GetString("title");
                string message = intent.Extras.GetString("message");
                Xamarin.Forms.DependencyService.Get<INotificationManager>().ReceiveNotification(title, message);
            }
        }

        // It first reads the _data column of the URI itself. If that column is missing, it treats
        // the URI as a document of the form type:id and looks the id up in MediaStore. For
        // example, a document id "image:42" gives id "42" and the query "_id=?" with "42". Any
        // failure shows a toast and returns null.
        public string GetRealPathFromURI(Android.Net.Uri contentURI)
        {
            try
            {
                string filePath = "";
                ICursor cursor = ContentResolver.Query(contentURI, null, null, null, null);
                // The result of MoveToFirst is not checked. On an empty cursor, GetString throws
                // and the catch returns null.
                cursor.MoveToFirst();
                int idx = cursor.GetColumnIndex(MediaStore.Images.ImageColumns.Data);
                if (idx != -1)
                {
                    filePath = cursor.GetString(idx);
                }
                else
                {
                    string wholeID = DocumentsContract.GetDocumentId(contentURI);
                    // A document id without a colon makes index 1 throw, which also ends in the
                    // catch.
                    string id = wholeID.Split(':')[1];
                    string[] column = { MediaStore.Images.Media.InterfaceConsts.Data };
                    string selection = MediaStore.Images.Media.InterfaceConsts.Id + "=?";
                    const string MediaPath = "_data";
                    ICursor mediaStoreCursor = ContentResolver.Query(MediaStore.Images.Media.InternalContentUri, column, selection, new string[] { id }, null);
                    // The internal media table is tried first, and the external table only when it
                    // returned no rows.
                    if (mediaStoreCursor.Count == 0)
                        mediaStoreCursor = ContentResolver.Query(MediaStore.Images.Media.ExternalContentUri, column, selection, new string[] { id }, null);
                    int columnIndex = mediaStoreCursor.GetColumnIndexOrThrow(MediaPath);
                    mediaStoreCursor.MoveToFirst();
                    filePath = mediaStoreCursor.GetString(columnIndex);
                }
                return filePath;
            }
            catch (Exception)
            {
                Toast.MakeText(global::Xamarin.Forms.Forms.Context, "Dateipfad konnte nicht aufgerufen werden", ToastLength.Long).Show();
            }
            return null;
        }
        #endregion

    }
}
