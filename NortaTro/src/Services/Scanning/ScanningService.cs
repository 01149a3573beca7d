/*
 * Opens a camera page for scanning QR codes or barcodes after asking for camera permission, and
 * signals a result by vibration. ScanQRAsync and ScanBarcodeAsync both go through Scan, which
 * calls InitScanner to build a ZXingScannerPage with a torch button (plus a close button on UWP).
 * The page is shown modally on UWP and pushed onto the navigation stack elsewhere. When Android
 * refuses the camera, a dialog offers the app settings and no page is returned; errors are logged
 * through LogService rather than thrown.
 */
using System;

using NortaTro.Services.Message;
using System.Threading.Tasks;
using Xamarin.Forms;
using NortaTro.Services.Dependency;
using ZXing.Net.Mobile.Forms;
using NortaTro.Services.Data;
using NortaTro.Services.Settings;
using NortaTro.Helpers;
using Xamarin.Essentials;

namespace NortaTro.Services.Scanning
{
    public class ScanningService : IScanningService
    {
        /// <summary>
        /// Text of the permission dialog explaining why the camera is needed.
        /// </summary>
        private const string infoMsg = "Garrilix mobil benötigt Zugriff auf die Kamera, um Barcodes und QR Codes zu scannen.";
        #region Field

        private LogService _logService;
        private IMessageService _messageService;
        private IPermissionService _permissionService;
        #endregion
        public ScanningService(LogService logService, IMessageService messageService, IDependencyService dependencyService)
        {
            // The permission service is resolved once, from the injected dependency service, for
            // both the permission request and the settings launch.
            _permissionService = dependencyService.Get<IPermissionService>();
            _logService = logService;
            _messageService = messageService;
        }

        private async Task<ZXingScannerPage> InitScanner(string title, string bottomText)
        {
            var hasPermission = await RequestCameraPermission();
            // Only Android stops on a refused permission; other platforms build the page even when
            // the request returns false.
            if (hasPermission || Device.RuntimePlatform != "Android")
            {
                // Declared before the buttons so the torch handler can capture it; it is assigned
                // before the page can be shown, so the handler always sees the real page.
                ZXingScannerPage scanPage = null;
    
                var buttonGrid = new Grid { BackgroundColor = Color.Transparent };
                buttonGrid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = GridLength.Star
                });

                //ToggleButton _torchBtn
                var _torchBtn = new ToggleButton
                {
                    Text = "\uF673",
                    FontFamily = FontAwesomeHelper.GetNameOfFontAwesomeForCurrentPlatform(),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start,
                    HeightRequest = 50,
                    WidthRequest = 50,
                    Margin = 20,
                    Padding = 2,
                    BorderColor = (Color)Application.Current.Resources["Garrilix_blue"],
                    BorderWidth = 1
                };

                // Each toggle switches the torch and swaps between two FontAwesome glyphs so the
                // button shows the current state.
                _torchBtn.Toggled += (a, c) =>
                {
                    scanPage.ToggleTorch();
                    if (_torchBtn.IsToggled)
                    {
                        _torchBtn.Text = "\uF672";
                    }
                    else
                    {
                        _torchBtn.Text = "\uF673";
                    }
                };
                buttonGrid.Children.Add(_torchBtn, 0, 0);

                Button _cancelBtn = null;
                // UWP gets an extra auto-width column for a close button, placed to the right of
                // the torch column.
                if (Device.RuntimePlatform == "UWP")
                {
                    buttonGrid.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width = GridLength.Auto
                    });

                    //Button _cancelBtn ---- UWP only
                    _cancelBtn = new Button()
                    {
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        HeightRequest = 50,
                        WidthRequest = 50,
                        Margin = 20,
                        Padding = 2,
                        Text = "\uF00D",
                        FontFamily = FontAwesomeHelper.GetNameOfFontAwesomeForCurrentPlatform(),
                        BorderColor = (Color)Application.Current.Resources["Garrilix_blue"],
                        BorderWidth = 1
                    };

                    buttonGrid.Children.Add(_cancelBtn, 1, 0);
                }

                //Scanning Page with options for Torch
                scanPage = new ZXingScannerPage(new ZXing.Mobile.MobileBarcodeScanningOptions()
                {
                    AutoRotate = true,
                }, buttonGrid)
                {

                    BackgroundColor = Color.Transparent,
                    IsAnalyzing = true,
                    IsScanning = true
                };
                scanPage.AutoFocus();

                if (_cancelBtn != null)
                {
                    // The handler is attached only once scanPage exists; it closes the scanner the
                    // way the back button would.
                    _cancelBtn.Clicked += (a, c) =>
                    {
                        scanPage.SendBackButtonPressed();
                    };
                }
                return scanPage;
            }
            else
            {
                //Platform.OpenAppSettings() existiert nicht unter Xamarin Forms
                //Auf GitHub ist die Lösung zu finden:
                //https://github.com/xamarin/Xamarin.Forms/issues/9076
                //https://github.com/xamarin/Essentials/issues/157 
                if (Device.RuntimePlatform == "Android")
                {
                    // DisplayAlert returns true for its first button, so false means the settings
                    // button was chosen; bottomText serves as the dialog caption.
                    var action = await _messageService.ShowMessage(bottomText, infoMsg, "OK", "Einstellungen");
                    if (!action)
                    {
                        // This call is not awaited; LaunchAppSettings logs its own failures.
                        LaunchAppSettings();
                    }
                }
                else
                {
                    await _messageService.ShowMessage(bottomText, infoMsg, "OK");
                }
                // Returning null tells Scan to show nothing.
                return null;
            }
        }

        #region Methods
        public async Task<ZXingScannerPage> ScanQRAsync(string bottomText)
        {
            return await Scan("QR Code scannen", bottomText);
        }

        public async Task<ZXingScannerPage> ScanBarcodeAsync(string bottomText)
        {
            return await Scan("Barcode scannen", bottomText);
        }

        private async Task<ZXingScannerPage> Scan(string titleText, string bottomText)
        {
            ZXingScannerPage scanPage = null;
            try
            {
                scanPage = await InitScanner(titleText, bottomText);
                if (scanPage != null)
                {
                    // The title is set here rather than in InitScanner.
                    scanPage.Title = titleText;
                    if (Device.RuntimePlatform == "UWP")
                    {
                        // Both branches require the main page to be a NavigationPage.
                        await (Application.Current.MainPage as NavigationPage).Navigation.PushModalAsync(scanPage);
                    }
                    else
                    {
                        await (Application.Current.MainPage as NavigationPage).PushAsync(scanPage);
                    }
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
            // A page is returned even if showing it failed; null means the permission was refused
            // or building the page threw.
            return scanPage;
        }

        public void IndicateResult(ZXingScannerPage page)
        {
            try
            {
                // Scanning is switched off first, then the device vibrates; exceptions from either
                // step, including those from a null page, are ignored.
                page.IsScanning = false;
                Vibration.Vibrate();
            }
            catch (Exception ex)
            {
            }
        }

        public async Task LaunchAppSettings()
        {
            try
            {
                // Failures are logged instead of thrown.
                _permissionService.LaunchAppSettings();
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        public async Task<bool> RequestCameraPermission()
        {
            try
            {
                var hasPermission = await _permissionService.RequestCameraPermission();
                // Only Granted counts as permission; any other status, or an exception, yields
                // false.
                if (hasPermission == PermissionStatus.Granted)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                return false;
            }
        }
        #endregion
    }
}
