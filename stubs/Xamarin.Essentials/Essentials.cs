// Stand-in for Xamarin.Essentials: the device services the app calls. The device stand-in sets
// the location fix (the network is always on); launcher calls print what they would open and show it on the device.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { Internet }

    public enum PermissionStatus { Denied, Disabled, Granted }

    public enum GeolocationAccuracy { High }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access) { NetworkAccess = access; }
        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        private static NetworkAccess _networkAccess = NetworkAccess.Internet;

        // The network stays on: its state never changes.
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged { add { } remove { } }

        public static NetworkAccess NetworkAccess => _networkAccess;
    }

    public static class DeviceInfo
    {
        public static string Name => "NortaTro-Device";
        public static string Model => "Android stand-in";
        public static string VersionString => "10";
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
    }

    public class PermissionException : UnauthorizedAccessException
    {
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = DateTimeOffset.Now;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Accuracy { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public bool IsFromMockProvider { get; set; }
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
        }
    }

    public static class Geolocation
    {
        /// <summary>
        /// The device's fix, set by the device stand-in (its --location setting); null without a fix.
        /// </summary>
        public static Location DeviceLocation { get; set; }

        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            var location = DeviceLocation == null ? null : new Location(DeviceLocation.Latitude, DeviceLocation.Longitude) { Accuracy = DeviceLocation.Accuracy ?? 5 };
            return Task.FromResult(location);
        }
    }

    public class ReadOnlyFile
    {
        public ReadOnlyFile(string fullPath) { FullPath = fullPath; }
        public string FullPath { get; }
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
    }

    public static class Launcher
    {
        public static Task OpenAsync(string uri) => Open(uri);
        public static Task OpenAsync(Uri uri) => Open(uri.ToString());
        public static Task OpenAsync(OpenFileRequest request) => Open(request.File.FullPath);

        private static Task Open(string what)
        {
            Console.WriteLine("open: " + what);
            NortaTro.Device.AndroidDevice.Current?.Open(what);
            return Task.CompletedTask;
        }
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri) => Launcher.OpenAsync(uri);
    }

    public class FileResult
    {
        public FileResult(string fullPath) { FullPath = fullPath; }
        public string FullPath { get; }
        public string FileName => System.IO.Path.GetFileName(FullPath);
        public Task<System.IO.Stream> OpenReadAsync() => Task.FromResult<System.IO.Stream>(System.IO.File.OpenRead(FullPath));
    }

    /// <summary>
    /// Essentials' camera: this device has none of its own (its camera is Plugin.Media's, fed by the device's photo command).
    /// </summary>
    public static class MediaPicker
    {
        public static Task<FileResult> CapturePhotoAsync() => throw new FeatureNotSupportedException();
    }

    /// <summary>
    /// The app's cache folder: "cache" beside the app's files in the device's data folder, as on Android.
    /// </summary>
    public static class FileSystem
    {
        public static string CacheDirectory => System.IO.Directory.CreateDirectory(System.IO.Path.Combine(
            System.IO.Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)), "cache")).FullName;
    }

    public static class Vibration
    {
        public static void Vibrate()
        {
        }
    }
}

namespace Xamarin.Essentials
{
    /// <summary>
    /// The activity hooks of Essentials on Android: the activity that asks for permissions, and its answers.
    /// </summary>
    public static class Platform
    {
        private static readonly System.Collections.Generic.Dictionary<int, TaskCompletionSource<global::Android.Content.PM.Permission[]>> _requests = new System.Collections.Generic.Dictionary<int, TaskCompletionSource<global::Android.Content.PM.Permission[]>>();
        private static int _lastRequestCode = 24000;

        internal static global::Android.App.Activity Activity { get; private set; }

        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle)
        {
            Activity = activity;
        }

        /// <summary>
        /// Asks through the activity under a request code of its own; the answer comes back through OnRequestPermissionsResult.
        /// </summary>
        internal static Task<global::Android.Content.PM.Permission[]> RequestPermissions(string[] permissions)
        {
            var request = new TaskCompletionSource<global::Android.Content.PM.Permission[]>();
            int requestCode = ++_lastRequestCode;
            _requests[requestCode] = request;
            Activity.RequestPermissions(permissions, requestCode);
            return request.Task;
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
        {
            if (_requests.Remove(requestCode, out var request))
                request.SetResult(grantResults);
        }
    }
}
