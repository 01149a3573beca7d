/*
 * Keeps the camera scanner view refocusing every two seconds while it is scanning. A
 * property-change handler starts and stops a timer as IsScanning flips, and each timer tick posts
 * an AutoFocus call to the main thread.
 */
using System.ComponentModel;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanPositionView : ContentView
    {
        private Timer autoFocusTimer;

        public ScanPositionView()
        {
            InitializeComponent();

            // Ticks every 2000 ms, but only after scanning starts.
            this.autoFocusTimer = new Timer(2000);
            this.scannerView.PropertyChanged += ScannerView_PropertyChanged;
        }

        private void ScannerView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsScanning")
            {
                if (this.scannerView.IsScanning)
                {
                    autoFocusTimer.Elapsed += AutoFocusTimer_Elapsed;
                    autoFocusTimer.Start();
                }
                else
                {
                    // Detaching here, paired with the attach above, stops ticks from refocusing an
                    // idle scanner.
                    autoFocusTimer.Elapsed -= AutoFocusTimer_Elapsed;
                    autoFocusTimer.Stop();
                }
            }
        }

        private void AutoFocusTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed runs on a thread-pool thread, so the view call is posted to the UI thread.
            Device.BeginInvokeOnMainThread(() => this.scannerView.AutoFocus());
        }
    }
}
