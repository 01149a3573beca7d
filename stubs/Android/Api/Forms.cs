// Stand-in for Xamarin.Forms.Platform.Android: the Forms activity that loads the application and passes the
// lifecycle to it, and Forms.Init, which makes the device's headless platform the platform of Xamarin.Forms.
using Android.App;
using Android.Content;
using Android.OS;
using NortaTro.Device;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static Context Context { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            Context = activity;
            var device = AndroidDevice.Current ?? throw new System.InvalidOperationException("Forms.Init runs on the device: start the app with AndroidDevice.Start");
            device.Platform.Install();
            Registrar.RegisterAll(new[] { typeof(ExportFontAttribute) });
            device.SubscribeDialogs();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        private Application _application;
        private bool _started;
        private bool _paused;

        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        /// <summary>
        /// Makes the application the running one; the device shows its MainPage.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            Application.Current = application;
            _application = application;
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!_started)
            {
                _started = true;
                _application?.SendStart();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (_paused)
            {
                _paused = false;
                _application?.SendResume();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            _paused = true;
            _application?.SendSleep();
        }
    }
}
