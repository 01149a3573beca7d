// Stand-in for Android.App (Mono.Android): the activity with the lifecycle the device drives, its attributes and
// the activity result codes, as MainActivity and the launcher activity call them.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using NortaTro.Device;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { }
        public string[] Categories { get; set; }
        public string DataMimeType { get; set; }
    }

    public enum Result { Canceled = 0, Ok = -1 }

    /// <summary>
    /// An activity: the device creates it, calls OnCreate, OnStart and OnResume, and delivers new intents and
    /// permission answers to it.
    /// </summary>
    public class Activity : Context
    {
        public Intent Intent { get; set; }
        public Window Window { get; } = new Window();
        public ContentResolver ContentResolver { get; } = new ContentResolver();
        public ScreenOrientation RequestedOrientation { get; set; }
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Runtime.GeneratedEnum] Permission[] grantResults) { }

        /// <summary>
        /// Asks the person for the permissions; the device's answer arrives in OnRequestPermissionsResult.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode) => AndroidDevice.Current.RequestPermissions(this, permissions, requestCode);

        public void StartActivity(Type type) => AndroidDevice.Current.StartActivity(type, new Intent());

        /// <summary>
        /// Opens the system's picker for the intent; the person's pick arrives in OnActivityResult.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode) => AndroidDevice.Current.StartActivityForResult(this, intent, requestCode);

        public void Finish()
        {
            IsFinishing = true;
            AndroidDevice.Current.Finished(this);
        }

        internal void Create() => OnCreate(null);
        internal void Start() => OnStart();
        internal void Resume() => OnResume();
        internal void Pause() => OnPause();
        internal void NewIntent(Intent intent) => OnNewIntent(intent);
        internal void ActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }
}
