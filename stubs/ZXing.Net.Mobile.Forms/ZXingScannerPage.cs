// Stand-in for ZXing.Net.Mobile.Forms: the scanner page shows its overlay; there is no camera,
// so a scanned code comes from the device stand-in through Scan(text).
using Xamarin.Forms;
using ZXing;
using ZXing.Mobile;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public bool? AutoRotate { get; set; }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerPage : ContentPage
    {
        public ZXingScannerPage(MobileBarcodeScanningOptions options = null, View customOverlay = null)
        {
            Content = customOverlay;
        }

        public bool IsScanning { get; set; }
        public bool IsAnalyzing { get; set; }

        public event ScanResultDelegate OnScanResult;

        public void AutoFocus()
        {
        }

        public void ToggleTorch()
        {
        }

        /// <summary>
        /// The device's input: a code held in front of the camera. Ignored while not scanning.
        /// </summary>
        public void Scan(string text)
        {
            if (IsScanning && IsAnalyzing)
                OnScanResult?.Invoke(new Result(text, null, null, BarcodeFormat.QR_CODE));
        }
    }
}

namespace ZXing.Net.Mobile.Forms.Android
{
    /// <summary>
    /// The Android renderer registration; the stand-in page needs no renderer.
    /// </summary>
    public static class Platform
    {
        public static void Init()
        {
        }
    }
}
