// Stand-in for Xam.Plugin.Media: the camera and the gallery. There is neither: a request waits until the device
// supplies a file (Supply; null cancels), or takes a file supplied before. A taken photo or video is copied
// into the app's Pictures/<Directory> (as Name or a new name, made unique); a photo is scaled by PhotoSize and saved with
// CompressionQuality (SkiaSharp) when those ask for it.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using SkiaSharp;

namespace Plugin.Media.Abstractions
{
    public enum CameraDevice { Rear }

    public enum PhotoSize { Medium, Full, Custom, MaxWidthHeight }

    public class StoreVideoOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
    }

    public class StoreCameraMediaOptions : StoreVideoOptions
    {
        public bool SaveToAlbum { get; set; }
        public int CompressionQuality { get; set; } = 100;
        public int CustomPhotoSize { get; set; } = 100;
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public int? MaxWidthHeight { get; set; }
        public CameraDevice DefaultCamera { get; set; }
        public bool AllowCropping { get; set; }
        public bool SaveMetaData { get; set; } = true;
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path) { Path = path; }
        public string Path { get; }
        public void Dispose() { }
    }
}

namespace Plugin.Media
{
    public class MediaImplementation
    {
        private TaskCompletionSource<string> _waiting;
        private string _supplied;

        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => true;
        public bool IsTakeVideoSupported => true;
        public bool IsPickVideoSupported => true;

        public Task<bool> Initialize() => Task.FromResult(true);

        internal bool Supply(string file)
        {
            var waiting = _waiting;
            _waiting = null;
            if (waiting == null)
            {
                _supplied = file;
                return false;
            }
            waiting.SetResult(file);
            return true;
        }

        public async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            var file = await Next();
            if (file == null)
                return null;
            var target = Store(options, file);
            Scale(file, target, options.PhotoSize, options.CustomPhotoSize, options.MaxWidthHeight, options.CompressionQuality);
            return new MediaFile(target);
        }

        public async Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            var file = await Next();
            if (file == null || (options?.PhotoSize ?? PhotoSize.Full) == PhotoSize.Full)
                return file == null ? null : new MediaFile(file);
            var target = Store(new StoreVideoOptions { Directory = "temp" }, file);
            Scale(file, target, options.PhotoSize, 100, null, 100);
            return new MediaFile(target);
        }

        public async Task<MediaFile> TakeVideoAsync(StoreVideoOptions options)
        {
            var file = await Next();
            if (file == null)
                return null;
            var target = Store(options, file);
            File.Copy(file, target, true);
            return new MediaFile(target);
        }

        public async Task<MediaFile> PickVideoAsync()
        {
            var file = await Next();
            return file == null ? null : new MediaFile(file);
        }

        private Task<string> Next()
        {
            if (_supplied != null)
            {
                var file = _supplied;
                _supplied = null;
                return Task.FromResult(file);
            }
            _waiting = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            return _waiting.Task;
        }

        private static string Store(StoreVideoOptions options, string file)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Pictures", options?.Directory ?? "");
            Directory.CreateDirectory(folder);
            var name = options?.Name ?? DateTime.Now.ToString("'IMG_'yyyyMMdd_HHmmss") + Path.GetExtension(file);
            // as the plugin does: a name that exists gets _1, _2, … before its extension
            string stem = Path.GetFileNameWithoutExtension(name), ext = Path.GetExtension(name);
            for (int i = 1; File.Exists(Path.Combine(folder, name)); i++) name = stem + "_" + i + ext;
            return Path.Combine(folder, name);
        }

        /// <summary>
        /// Writes the photo to target, scaled by the size option and with the JPEG quality; unchanged when none applies.
        /// </summary>
        private static void Scale(string file, string target, PhotoSize size, int customPercent, int? maxWidthHeight, int quality)
        {
            using var bitmap = SKBitmap.Decode(file);
            double factor = size switch
            {
                PhotoSize.Medium => 0.5,
                PhotoSize.Custom => customPercent / 100.0,
                PhotoSize.MaxWidthHeight when maxWidthHeight > 0 && bitmap != null => Math.Min(1, (double)maxWidthHeight / Math.Max(bitmap.Width, bitmap.Height)),
                _ => 1
            };
            if (bitmap == null || (factor >= 1 && quality >= 100))
            {
                File.Copy(file, target, true);
                return;
            }
            using var scaled = bitmap.Resize(new SKImageInfo(Math.Max(1, (int)(bitmap.Width * factor)), Math.Max(1, (int)(bitmap.Height * factor))), SKFilterQuality.High);
            using var image = SKImage.FromBitmap(scaled);
            using var data = image.Encode(SKEncodedImageFormat.Jpeg, quality);
            using var stream = File.Create(target);
            data.SaveTo(stream);
        }
    }

    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();

        /// <summary>
        /// The device's input: the photo or video the person takes or picks (null: cancelled). Returns whether a
        /// request was waiting; otherwise the file is kept for the next one.
        /// </summary>
        public static bool Supply(string file) => Current.Supply(file);
    }
}
