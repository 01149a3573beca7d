/*
 * Lets the user type or scan a server base URL, test it, and on success store it and continue to
 * the login screen. CheckConnection hands the test to the connection service and turns any
 * exception into a failed result with an alert. Only a connectable result saves the URL as an app
 * property, sets it on the HTTP request service and navigates to the login view model with the URL
 * as navigation data. The scan command opens a QR scan page; when a result arrives, its text is
 * written into BaseUrl on the main thread and the page is popped, so the user can then run the
 * check.
 */
using NortaTro.Models;
using NortaTro.Services;
using NortaTro.Services.Connection;
using NortaTro.Services.Data;
using NortaTro.Services.Dialog;
using NortaTro.Services.HttpRequest;
using NortaTro.Services.Message;
using NortaTro.Services.Scanning;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace NortaTro.ViewModels
{
    public class ConnectorUrlEntryViewModel : ViewModelBase
    {
        private string _baseUrl;
        private IScanningService _scanningService;

        /// <summary>
        /// The command lambdas await the tasks, so when run from the view the ConnectionResult
        /// returned by CheckConnection is discarded.
        /// </summary>
        public ICommand CheckConnectionButtonClicked => new Command(async () => await CheckConnection());
        public ICommand OpenScanButtonClicked => new Command(async () => await ExecuteOpenScanButtonClicked());

        public string BaseUrl
        {
            get => _baseUrl;
            set
            {
                _baseUrl = value;
                // Raising the change notification keeps the entry field in step when BaseUrl is
                // set from a scan result.
                OnPropertyChanged(nameof(BaseUrl));
            }
        }

        private ConnectionService _connectionService { get; }

        public ConnectorUrlEntryViewModel(
            IDialogService dialogService,
            INavigationService navigationService,
            IHttpRequestService httpRequestService,
            IMessageService messageService,
            LogService logService,
            IScanningService scanningService,
            ConnectionService connectionService) : base(dialogService, navigationService, httpRequestService, messageService, logService)
        {
            _scanningService = scanningService;
            _connectionService = connectionService;
        }

        /// <summary>
        /// IsBusy is reset in the finally block, so the busy indicator clears whether the service
        /// returns or throws. After an exception the result is the fresh default object, marked as
        /// not connectable with OtherErrors set, so the branch below then also shows the failure
        /// alert.
        /// </summary>
        public async Task<ConnectionResult> CheckConnection()
        {
            ConnectionResult result = new ConnectionResult();
            IsBusy = true;

            try
            {
                result = await _connectionService.CheckConnection(15, BaseUrl, false);
            }
            catch (Exception e)
            {
                result.IsConnectAble = false;
                result.OtherErrors = true;
                result.OtherErrorString = e.InnerException?.ToString();
                await _dialogService.ShowAlertAsync("Fehler beim Herstellen der Verbindung \n" + e.ToString() + "\n" + e.Message + "\n\n" + e.InnerException?.ToString() + "\n" + e.InnerException?.Message, "Verbindung herstellen", "OK");
            }
            finally
            {
                IsBusy = false;
            }

            // The URL is saved and applied to the request service before navigating, so both are
            // already in place when the login view model is shown.
            if (result.IsConnectAble)
            {
                await App.SetProperties("kplusconnectorurl", BaseUrl);

                _httpRequestService.GarrilixConnectorUrl = BaseUrl;

                await _navigationService.NavigateToAsync<LoginViewModel>(BaseUrl);
            }
            else
            {
                await _dialogService.ShowAlertAsync("Verbindung nicht erfolgreich. Bitte prüfen Sie die Eingabe", "Verbindungstest", "OK");
            }

            return result;
        }

        /// <summary>
        /// Back presses are ignored on this page.
        /// </summary>
        public override async Task BackButtonPressed()
        {
        }

        private async Task ExecuteOpenScanButtonClicked()
        {
            var scanPage = await _scanningService.ScanQRAsync("Garrilix mobil Server");
            // The handler is attached to the page returned by ScanQRAsync, so it fires for results
            // on that page only.
            scanPage.OnScanResult += async (scanResult) =>
            {
                // Updating a bound property and popping a page are UI work, so the handler moves
                // them onto the main thread. A null scan result sets BaseUrl to null.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    _scanningService.IndicateResult(scanPage);

                    BaseUrl = scanResult?.Text;

                    await (Application.Current.MainPage as NavigationPage).PopAsync();
                });
            };
        }
    }
}
