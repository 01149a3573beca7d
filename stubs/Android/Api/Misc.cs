// Stand-in for the smaller Android namespaces MainActivity uses (Mono.Android and AndroidX.Core): bundles,
// URIs, cursors, the media store and documents contract, EXIF, the runtime's exception event, the window's
// soft input mode, toasts, manifest permission names and the permission check.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using NortaTro.Device;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Internet = "android.permission.INTERNET";
            public const string Camera = "android.permission.CAMERA";
            public const string Flashlight = "android.permission.FLASHLIGHT";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string Nfc = "android.permission.NFC";
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void Put(string key, object value) => _values[key] = value;
        public object Get(string key) => _values.TryGetValue(key, out var value) ? value : null;
        public string GetString(string key) => Get(key) as string;
    }
}

namespace Android.Net
{
    public sealed class Uri
    {
        private readonly System.Uri _uri;
        private Uri(string text) { _uri = new System.Uri(text); }

        /// <summary>
        /// Parsing goes through System.Uri, so relative or malformed text throws UriFormatException
        /// here, while Android's Uri.Parse accepts any string.
        /// </summary>
        public static Uri Parse(string text) => new Uri(text);
        public string Scheme => _uri.Scheme;
        public string Path => _uri.IsFile ? _uri.LocalPath : System.Uri.UnescapeDataString(_uri.AbsolutePath);
        public override string ToString() => _uri.ToString();
    }
}

namespace Android.Database
{
    public interface ICursor
    {
        int Count { get; }
        bool MoveToFirst();
        int GetColumnIndex(string columnName);
        int GetColumnIndexOrThrow(string columnName);
        string GetString(int columnIndex);
    }

    internal class Cursor : ICursor
    {
        private readonly string[] _columns;
        private readonly List<string[]> _rows = new List<string[]>();
        private int _position = -1;

        public Cursor(params string[] columns) { _columns = columns; }
        public void AddRow(params string[] values) => _rows.Add(values);

        public int Count => _rows.Count;
        public bool MoveToFirst() { _position = 0; return _rows.Count > 0; }
        public int GetColumnIndex(string columnName) => Array.IndexOf(_columns, columnName);
        public int GetColumnIndexOrThrow(string columnName) => GetColumnIndex(columnName) is var i && i >= 0 ? i : throw new ArgumentException("column '" + columnName + "' does not exist");
        public string GetString(int columnIndex) => _rows[_position][columnIndex];
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public static class Images
        {
            public static class ImageColumns
            {
                public const string Data = "_data";
            }

            public static class Media
            {
                public static Net.Uri InternalContentUri { get; } = Net.Uri.Parse("content://media/internal/images/media");
                public static Net.Uri ExternalContentUri { get; } = Net.Uri.Parse("content://media/external/images/media");

                public static class InterfaceConsts
                {
                    public const string Data = "_data";
                    public const string Id = "_id";
                }
            }
        }
    }

    public static class DocumentsContract
    {
        /// <summary>
        /// The document id is the last path segment of a document URI, e.g. "image:42".
        /// </summary>
        public static string GetDocumentId(Net.Uri documentUri)
        {
            var path = documentUri.Path;
            // Any URI passes and gives whatever follows its last slash, unlike Android, which
            // rejects a URI that is not a document URI with an exception.
            return path.Substring(path.LastIndexOf('/') + 1);
        }
    }
}

namespace Android.Media
{
    /// <summary>
    /// Reads no EXIF data: every attribute answers its default.
    /// </summary>
    public class ExifInterface
    {
        public ExifInterface(string filename) { }
        public int GetAttributeInt(string tag, int defaultValue) => defaultValue;
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception) { Exception = exception; }
        public Exception Exception { get; }
    }

    public static class AndroidEnvironment
    {
        /// <summary>
        /// Raised for an exception that escapes the UI thread.
        /// </summary>
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        internal static void Raise(Exception exception) => UnhandledExceptionRaiser?.Invoke(null, new RaiseThrowableEventArgs(exception));
    }
}

namespace Android.Views
{
    [Flags]
    public enum SoftInput { AdjustResize = 16 }

    public class Window
    {
        /// <summary>
        /// The mode is dropped, unlike Android, which applies it to how the window handles the soft
        /// keyboard.
        /// </summary>
        public void SetSoftInputMode(SoftInput mode) { }
    }
}

namespace Android.Widget
{
    public enum ToastLength { Long }

    /// <summary>
    /// A toast shows on the device's screen until the next input.
    /// </summary>
    public class Toast
    {
        private readonly string _text;
        private Toast(string text) { _text = text; }

        /// <summary>
        /// The context and the duration are ignored.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public void Show() => AndroidDevice.Current.ShowToast(_text);
    }
}

namespace AndroidX.Core.App
{
    // MainActivity imports this namespace; it calls nothing of it (its RequestPermissions is the activity's own).
    public static class ActivityCompat
    {
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>
        /// The context is ignored, and the answer depends only on what AndroidDevice.Current
        /// reports for the permission name.
        /// </summary>
        public static Permission CheckSelfPermission(Context context, string permission) => AndroidDevice.Current.IsGranted(permission) ? Permission.Granted : Permission.Denied;
    }
}
