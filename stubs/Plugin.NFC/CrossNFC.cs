// Stand-in for the Plugin.NFC plugin: the device's NFC reader. While the app listens, a tag held to the device
// (an NFC intent delivered to the activity) is handed to OnMessageReceived with its identifier.
using System;
using System.Linq;
using Android.App;
using Android.Content;

namespace Plugin.NFC
{
    public delegate void TagDetectedEventHandler(ITagInfo tagInfo);
    public delegate void StatusChangedEventHandler(bool value);

    public interface ITagInfo
    {
        byte[] Identifier { get; }
        bool IsSupported { get; }
    }

    public interface INFC
    {
        bool IsAvailable { get; }
        bool IsEnabled { get; }
        event TagDetectedEventHandler OnMessageReceived;
        event StatusChangedEventHandler OnNfcStatusChanged;
        event StatusChangedEventHandler OnTagListeningStatusChanged;
        void StartListening();
        void StopListening();
    }

    public class TagInfo : ITagInfo
    {
        public TagInfo(byte[] identifier) { Identifier = identifier; }
        public byte[] Identifier { get; }
        public bool IsSupported => Identifier?.Length > 0;
    }

    public class NFCImplementation : INFC
    {
        private bool _listening;

        public bool IsAvailable => true;
        public bool IsEnabled => true;
        public event TagDetectedEventHandler OnMessageReceived;
        // NFC stays switched on: its status never changes.
        public event StatusChangedEventHandler OnNfcStatusChanged { add { } remove { } }
        public event StatusChangedEventHandler OnTagListeningStatusChanged;

        public void StartListening() => SetListening(true);
        public void StopListening() => SetListening(false);

        private void SetListening(bool listening)
        {
            _listening = listening;
            OnTagListeningStatusChanged?.Invoke(listening);
        }

        /// <summary>
        /// A tag with this identifier is held to the device; it reaches the app only while it listens.
        /// </summary>
        public void PresentTag(byte[] identifier)
        {
            if (_listening)
                OnMessageReceived?.Invoke(new TagInfo(identifier));
        }
    }

    public static class CrossNFC
    {
        public const string ExtraId = "android.nfc.extra.ID";
        private static readonly NFCImplementation _current = new NFCImplementation();

        public static bool IsSupported => true;
        public static INFC Current => _current;

        public static void Init(Activity activity)
        {
        }

        public static void OnResume()
        {
        }

        /// <summary>
        /// An intent that carries an NFC tag id presents that tag.
        /// </summary>
        public static void OnNewIntent(Intent intent)
        {
            if (intent?.Action?.StartsWith("android.nfc.action.") == true && intent.GetByteArrayExtra(ExtraId) is byte[] id)
                _current.PresentTag(id);
        }
    }

    public static class NFCUtils
    {
        public static string ByteArrayToHexString(byte[] bytes, string separator = null) => bytes == null ? string.Empty : string.Join(separator ?? "", bytes.Select(b => b.ToString("X2")));
    }
}
