// Stand-in for ZXing.Net.Mobile.Forms' scanner view and default overlay: there is no camera; the view says
// whether it scans, and a code held in front of it comes from the device through ScanVisible.
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : ContentView
    {
        public static readonly BindableProperty IsScanningProperty = Create(nameof(IsScanning), typeof(bool), false);
        public static readonly BindableProperty IsAnalyzingProperty = Create(nameof(IsAnalyzing), typeof(bool), true);
        public static readonly BindableProperty IsTorchOnProperty = Create(nameof(IsTorchOn), typeof(bool), false);
        public static readonly BindableProperty ResultProperty = Create(nameof(Result), typeof(Result), null);
        public static readonly BindableProperty ScanResultCommandProperty = Create(nameof(ScanResultCommand), typeof(ICommand), null);

        private static BindableProperty Create(string name, System.Type type, object defaultValue) =>
            BindableProperty.Create(name, type, typeof(ZXingScannerView), defaultValue, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((ZXingScannerView)b).Show());

        private readonly Label _label = new Label();

        public ZXingScannerView()
        {
            Content = _label;
            Show();
        }

        public bool IsScanning { get => (bool)GetValue(IsScanningProperty); set => SetValue(IsScanningProperty, value); }
        public bool IsAnalyzing { get => (bool)GetValue(IsAnalyzingProperty); set => SetValue(IsAnalyzingProperty, value); }
        public bool IsTorchOn { get => (bool)GetValue(IsTorchOnProperty); set => SetValue(IsTorchOnProperty, value); }
        public Result Result { get => (Result)GetValue(ResultProperty); set => SetValue(ResultProperty, value); }
        public ICommand ScanResultCommand { get => (ICommand)GetValue(ScanResultCommandProperty); set => SetValue(ScanResultCommandProperty, value); }

        public event ScanResultDelegate OnScanResult;

        public void AutoFocus()
        {
        }

        /// <summary>
        /// The device's input: a code held in front of the camera of the visible scanner view on the screen (a page
        /// or view). Returns false when the screen shows none; a view that is not scanning ignores it.
        /// </summary>
        public static bool ScanVisible(Element screen, string text)
        {
            var view = Find(screen);
            if (view == null)
                return false;
            if (view.IsScanning && view.IsAnalyzing)
            {
                var result = new Result(text, null, null, BarcodeFormat.QR_CODE);
                view.Result = result;
                view.OnScanResult?.Invoke(result);
                if (view.ScanResultCommand?.CanExecute(result) == true)
                    view.ScanResultCommand.Execute(result);
            }
            return true;
        }

        private static ZXingScannerView Find(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return null;
            return element as ZXingScannerView ?? ((IElementController)element).LogicalChildren.Select(Find).FirstOrDefault(v => v != null);
        }

        private void Show() => _label.Text = IsScanning ? "(Kamera scannt" + (IsTorchOn ? ", Licht an)" : ")") : "(Kamera aus)";
    }

    public class ZXingDefaultOverlay : ContentView
    {
        private readonly Label _bottom = new Label();

        public ZXingDefaultOverlay()
        {
            Content = _bottom;
        }

        public string BottomText { get => _bottom.Text; set => _bottom.Text = value; }
    }
}
