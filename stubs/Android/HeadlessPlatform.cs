// Stand-in for the Android device: the platform services Xamarin.Forms needs, without a screen.
// One UI thread runs everything posted with BeginInvokeOnMainThread and the timers;
// Application.Properties are kept in the device's data folder.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace NortaTro.Device
{
    public class HeadlessPlatform : IPlatformServices, ISystemResourcesProvider, IDeserializer
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _uiThread;

        /// <summary>
        /// The device's data folder: app data, properties, databases and pictures.
        /// </summary>
        public string DataFolder { get; }

        public HeadlessPlatform(string dataFolder)
        {
            DataFolder = dataFolder;
            Directory.CreateDirectory(dataFolder);
            _uiThread = new Thread(RunUiThread) { IsBackground = true, Name = "UI" };
            _uiThread.Start();
        }

        /// <summary>
        /// Makes this the platform of Xamarin.Forms, as Forms.Init does on a device.
        /// </summary>
        public static HeadlessPlatform Init(string dataFolder)
        {
            var platform = new HeadlessPlatform(dataFolder);
            platform.Install();
            return platform;
        }

        public void Install()
        {
            Xamarin.Forms.Device.PlatformServices = this;
            Xamarin.Forms.Device.Info = new HeadlessDeviceInfo();
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(this);
            DependencyService.RegisterSingleton<IDeserializer>(this);
        }

        #region Idle tracking (for the device's WaitIdle)
        private bool _probe;
        private int _asyncOperations;

        /// <summary>
        /// When the UI thread last did work other than a probe (Environment.TickCount64).
        /// </summary>
        internal long LastActivity { get; private set; } = Environment.TickCount64;
        internal int QueueLength => _queue.Count;
        /// <summary>
        /// async void methods started on the UI thread that have not finished (commands, handlers).
        /// </summary>
        internal int AsyncOperations => Volatile.Read(ref _asyncOperations);
        internal void MarkActivity() => LastActivity = Environment.TickCount64;

        /// <summary>
        /// Runs the function on the UI thread and returns its result; a probe does not count as activity.
        /// </summary>
        internal T OnUi<T>(Func<T> function, bool probe)
        {
            if (!IsInvokeRequired)
                return function();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            _queue.Add(() =>
            {
                _probe = probe;
                try { done.SetResult(function()); }
                catch (Exception ex) { done.SetException(ex); }
            });
            return done.Task.GetAwaiter().GetResult();
        }
        #endregion

        private void RunUiThread()
        {
            SynchronizationContext.SetSynchronizationContext(new UiSynchronizationContext(this));
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    Android.Runtime.AndroidEnvironment.Raise(ex);
                }
                if (_probe)
                    _probe = false;
                else
                    MarkActivity();
            }
        }

        /// <summary>
        /// Runs the function on the UI thread and waits for its task.
        /// </summary>
        public T Run<T>(Func<Task<T>> function)
        {
            var done = new TaskCompletionSource<T>();
            BeginInvokeOnMainThread(async () =>
            {
                try { done.SetResult(await function()); }
                catch (Exception ex) { done.SetException(ex); }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        private class UiSynchronizationContext : SynchronizationContext
        {
            private readonly HeadlessPlatform _platform;
            public UiSynchronizationContext(HeadlessPlatform platform) { _platform = platform; }
            public override void Post(SendOrPostCallback d, object state) => _platform.BeginInvokeOnMainThread(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => _platform.OnUi(() => { d(state); return 0; }, false);
            public override SynchronizationContext CreateCopy() => this;
            public override void OperationStarted() => Interlocked.Increment(ref _platform._asyncOperations);
            public override void OperationCompleted() => Interlocked.Decrement(ref _platform._asyncOperations);
        }

        private class HeadlessDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        #region IPlatformServices
        public bool IsInvokeRequired => Thread.CurrentThread != _uiThread;
        public string RuntimePlatform => Xamarin.Forms.Device.Android;
        /// <summary>
        /// Always Light in this stub, whereas Xamarin.Forms on Android reports the system's light
        /// or dark setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => _queue.Add(action);

        public Ticker CreateTicker() => new HeadlessTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input)));

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                default: return 17;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// In this stub the URI's local path is opened as a file on disk; Xamarin.Forms on Android
        /// downloads the stream over HTTP.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromResult<Stream>(File.OpenRead(uri.LocalPath));

        /// <summary>
        /// Throws in this stub, while Xamarin.Forms on Android returns the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        /// <summary>
        /// Only prints the URI in this stub, where Android starts an activity to open it.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("open: " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }

        public void QuitApplication() => _queue.CompleteAdding();

        /// <summary>
        /// Gives 100 by 40 for every view and constraint in this stub, unlike Android, which
        /// measures the native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));

        private class HeadlessTicker : Ticker
        {
            private Timer _timer;
            protected override void EnableTimer() => _timer = new Timer(_ => Xamarin.Forms.Device.BeginInvokeOnMainThread(() => SendSignals()), null, 16, 16);
            protected override void DisableTimer() => _timer?.Dispose();
        }
        #endregion

        #region ISystemResourcesProvider
        /// <summary>
        /// An empty dictionary in this stub; on Android it holds the Device.Styles entries.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        #endregion

        #region IDeserializer (Application.Properties)
        private string PropertiesFile => Path.Combine(DataFolder, "properties.xml");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> properties = new Dictionary<string, object>();
            if (File.Exists(PropertiesFile))
            {
                using (var reader = File.OpenRead(PropertiesFile))
                    foreach (var item in (List<PropertyItem>)new XmlSerializer(typeof(List<PropertyItem>)).Deserialize(reader))
                        properties[item.Key] = item.Value;
            }
            return Task.FromResult(properties);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            var items = new List<PropertyItem>();
            foreach (var property in properties)
                items.Add(new PropertyItem { Key = property.Key, Value = property.Value?.ToString() });
            using (var writer = File.Create(PropertiesFile))
                new XmlSerializer(typeof(List<PropertyItem>)).Serialize(writer, items);
            return Task.CompletedTask;
        }

        public class PropertyItem
        {
            public string Key { get; set; }
            public string Value { get; set; }
        }
        #endregion
    }
}
