// Stand-in for Android.Content and Android.Content.PM (Mono.Android): context, intents with their extras and
// clip data, the content resolver, and the permission and orientation values MainActivity uses.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Database;
using Android.OS;

namespace Android.Content
{
    public abstract class Context
    {
    }

    public class Intent
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";

        public Intent() { }
        public Intent(string action) { Action = action; }

        public string Action { get; set; }
        public string Type { get; private set; }
        public Net.Uri Data { get; set; }
        public ClipData ClipData { get; set; }
        public Bundle Extras { get; private set; }

        public Intent PutExtra(string name, object value)
        {
            (Extras ??= new Bundle()).Put(name, value);
            return this;
        }

        public byte[] GetByteArrayExtra(string name) => Extras?.Get(name) as byte[];

        /// <summary>
        /// Unlike Android, setting the type leaves Data untouched; Android's SetType clears any
        /// data URI set before it, and setting Data there clears the type.
        /// </summary>
        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }
    }

    public class ClipData
    {
        private readonly List<Item> _items = new List<Item>();

        public int ItemCount => _items.Count;
        public Item GetItemAt(int index) => _items[index];

        public class Item
        {
            public Item(Net.Uri uri) { Uri = uri; }
            public Net.Uri Uri { get; }
        }
    }

    /// <summary>
    /// The device's content resolver: file:// content only (the device has no media store).
    /// </summary>
    public class ContentResolver
    {
        public Stream OpenInputStream(Net.Uri uri) => File.OpenRead(uri.Path);

        /// <summary>
        /// Projection, selection, arguments and sort order are ignored, and the cursor always has
        /// the single "_data" column.
        /// </summary>
        public ICursor Query(Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            var cursor = new Cursor("_data");
            if (uri.Scheme == "file" && File.Exists(uri.Path))
                cursor.AddRow(uri.Path);
            return cursor;
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }

    public enum ScreenOrientation { Portrait = 1, Sensor = 4 }
}
