/*
 * Drives a barcode scan screen that finds an order in a cached list and can make it the app's
 * active order. InitializeAsync resets the screen, loads the order list once into AllOrders and
 * starts the scanner. Camera results arrive through ExecuteScanCommand and typed text through
 * ExecuteSearchOrders; both set Barcode and call SearchOrder. SearchOrder matches locally first,
 * then, when online, asks the order service and maps the returned id back into AllOrders.
 * SetResultUIProperties then toggles scanner, buttons and error text, and the two button commands
 * either activate the order and leave, or reset for another scan.
 */
using NortaTro.Models;
using NortaTro.Services;
using NortaTro.Services.Data;
using NortaTro.Services.Dialog;
using NortaTro.Services.HttpRequest;
using NortaTro.Services.Message;
using NortaTro.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NortaTro.ViewModels
{
    public class BarcodeScanningViewModel : ViewModelBase
    {
        // Fields
        private string _activeOrder;
        private string _barcode;
        private bool _isAnalyzing;
        private bool _isScanning;
        private bool _isTorchOn;
        private string _torchSymbol;
        private ObservableCollection<OrderModel> _allOrders;
        private OrderModel _orderFromBarcode;
        private string _searchedOrdersText;
        private string _errorText;
        private bool _errorTextIsVisible;
        private bool _setActiveOrderButtonIsEnabled;
        private bool _dismissScanButtonIsEnabled;

        // Services
        private GetOrderDataService _getOrderDataService { get; }

        /// <summary>
        /// The order data service is kept for loading the order list and for the remote barcode
        /// lookup; the other services go to ViewModelBase.
        /// </summary>
        public BarcodeScanningViewModel(
            IDialogService dialogService,
            INavigationService navigationService,
            IHttpRequestService httpRequestService,
            IMessageService messageService,
            LogService logService,
            GetOrderDataService getOrderDataService) 
            : base(dialogService, navigationService, httpRequestService, messageService, logService)
        {
            _getOrderDataService = getOrderDataService;
        }

        #region --- Attributes ---
        /// <summary>
        /// Refreshed on each InitializeAsync; while true, SearchOrder never calls the remote
        /// lookup.
        /// </summary>
        public bool OfflineMode { get; set; }
        public string ActiveOrder
        {
            get => _activeOrder;
            set
            {
                // Unlike the other setters, this one raises PropertyChanged only when the text
                // actually changes.
                if (_activeOrder != value)
                {
                    _activeOrder = value;
                    OnPropertyChanged(nameof(ActiveOrder));
                }
            }
        }
        public string Barcode
        {
            get => _barcode;
            set
            {
                _barcode = value;
                OnPropertyChanged(nameof(Barcode));
            }
        }
        public bool IsAnalyzing
        {
            get => _isAnalyzing;
            set
            {
                _isAnalyzing = value;
                OnPropertyChanged(nameof(IsAnalyzing));
            }
        }
        public bool IsScanning
        {
            get => _isScanning;
            set
            {
                _isScanning = value;
                OnPropertyChanged(nameof(IsScanning));
            }
        }
        public bool IsTorchOn
        {
            get => _isTorchOn;
            set
            {
                _isTorchOn = value;
                // Keeps TorchSymbol in step with the torch state so the bound icon flips whenever
                // IsTorchOn is set.
                if (_isTorchOn) TorchSymbol = "\uf672";
                else TorchSymbol = "\uf673";

                OnPropertyChanged(nameof(IsTorchOn));
            }
        }
        public string TorchSymbol
        {
            get => _torchSymbol;
            set
            {
                _torchSymbol = value;
                OnPropertyChanged(nameof(TorchSymbol));
            }
        }
        public ObservableCollection<OrderModel> AllOrders
        {
            get => _allOrders;
            set
            {
                _allOrders = value;
                OnPropertyChanged(nameof(AllOrders));
            }
        }
        public OrderModel OrderFromBarcode
        {
            get => _orderFromBarcode;
            set
            {
                _orderFromBarcode = value;
                OnPropertyChanged(nameof(OrderFromBarcode));
            }
        }
        public string SearchedOrdersText
        {
            get => _searchedOrdersText;
            set
            {
                _searchedOrdersText = value;
                OnPropertyChanged(nameof(SearchedOrdersText));
            }
        }
        public string ErrorText
        {
            get => _errorText;
            set
            {
                _errorText = value;
                OnPropertyChanged(nameof(ErrorText));
            }
        }
        public bool ErrorTextIsVisible
        {
            get => _errorTextIsVisible;
            set
            {
                _errorTextIsVisible = value;
                OnPropertyChanged(nameof(ErrorTextIsVisible));
            }
        }
        public bool SetActiveOrderButtonIsEnabled
        {
            get => _setActiveOrderButtonIsEnabled;
            set
            {
                _setActiveOrderButtonIsEnabled = value;
                OnPropertyChanged(nameof(SetActiveOrderButtonIsEnabled));
            }
        }
        public bool DismissScanButtonIsEnabled
        {
            get => _dismissScanButtonIsEnabled;
            set
            {
                _dismissScanButtonIsEnabled = value;
                OnPropertyChanged(nameof(DismissScanButtonIsEnabled));
            }
        }
        #endregion

        #region --- Tasks / Commands ---
        /// <summary>
        /// Each read of these properties builds a new Command that wraps the matching Execute
        /// method.
        /// </summary>
        public ICommand SearchOrders => new Command(async () => await ExecuteSearchOrders());
        public ICommand SetOrderAsActiveButtonClicked => new Command(async () => await ExecuteSetOrderAsActiveButtonClicked());
        public ICommand DismissScannedOrderButtonClicked => new Command(async () => await ExecuteDismissScannedOrderButtonClicked());
        #endregion

        #region --- Methods ---
        public override async Task InitializeAsync(object navigationData)
        {
            // IsBusy stays true from here until the scanner is started at the end of this method.
            IsBusy = true;
            await base.InitializeAsync(navigationData);
            // With no active order id the header shows a fixed German placeholder instead of
            // number and name.
            if (App.activeOrderId != string.Empty) ActiveOrder = App.activeOrderNumber + ": " + App.activeOrderName;
            else ActiveOrder = "kein aktiver Auftrag ausgewählt";

            Name = App.staffNumber + " " + App.staffName;
            Barcode = string.Empty;
            OrderFromBarcode = null;
            ErrorTextIsVisible = false;
            DismissScanButtonIsEnabled = false;
            SetActiveOrderButtonIsEnabled = false;

            // Sets the icon for the torch-off state directly, without writing IsTorchOn.
            TorchSymbol = "\uf673";

            // Get all active orders that were created in Garrilix (foreignIds)
            if (AllOrders == null)
            {
                // The list is fetched only while AllOrders is null, so re-initialising keeps the
                // cached list; the exits that leave this screen set it back to null to force a
                // fresh load next time.
                var orders = await _getOrderDataService.GetAllOrdersAsync(true);
                AllOrders = new ObservableCollection<OrderModel>(orders);
            }

            OfflineMode = ConnectionState.AnyOfflineModeIsActive();
            // Scanning starts only after the order list is loaded, so the first result already has
            // data to match against.
            IsAnalyzing = true;
            IsScanning = true;
            IsBusy = false;
        }
        public override async Task BackButtonPressed()
        {
            // Clearing the cache here makes the next visit reload the orders.
            AllOrders = null;
            await HomeAsync(true);
        }
        /// <summary>
        /// Entry point for scanner results; an empty result is ignored.
        /// </summary>
        public async Task ExecuteScanCommand(string result)
        {
            if (string.IsNullOrEmpty(result)) return;
            // Vibration errors are swallowed so a device without vibration support still searches.
            try { Vibration.Vibrate(); } catch (Exception) { }
            Barcode = result;
            await SearchOrder();
        }
        public void SetResultUIProperties()
        {
            // An order counts as found only if it exists and its Id is positive.
            if (OrderFromBarcode != null &&
                OrderFromBarcode.Id > 0)
            {
                IsAnalyzing = false;
                IsScanning = false;
                SetActiveOrderButtonIsEnabled = true;
                DismissScanButtonIsEnabled = true;
                ErrorTextIsVisible = false;
            }
            else
            {
                // With no match the scanner keeps running and the error line is shown, so the user
                // can simply scan again.
                IsAnalyzing = true;
                IsScanning = true;
                SetActiveOrderButtonIsEnabled = false;
                DismissScanButtonIsEnabled = false;
                ErrorTextIsVisible = true;
                ErrorText = "kein Auftrag mit diesem Barcode vorhanden";
            }
        }
        #endregion

        #region --- private helper ---
        /// <summary>
        /// Matching depends on the barcode prefix, and the result always ends in OrderFromBarcode,
        /// which SetResultUIProperties reads.
        /// </summary>
        private async Task SearchOrder()
        {
            try
            {
                // local search first
                if (!string.IsNullOrEmpty(Barcode))
                {
                    // For "05" codes the first run of digits loses its first two digits and the
                    // next nine are the foreign id: "05123456789012" gives digit run
                    // "05123456789012", then "123456789", then 123456789 compared with ForeignId.
                    if (Barcode.Substring(0, 2) == "05")
                    {
                        string barcodeEnd = Regex.Match(Barcode, @"\d+").Value.Substring(2, 9);
                        double barcodeEndInt = Convert.ToDouble(barcodeEnd);

                        OrderFromBarcode = AllOrders?.Where(i => i.ForeignId == barcodeEndInt).FirstOrDefault();
                    }

                    else if (Barcode.ToLower().Substring(0, 1) == "a")
                    {
                        // For codes starting with "a" or "A" the letter is dropped and the first
                        // digit run is the document number: "A-4711" gives "-4711", then "4711",
                        // compared with DocumentNumber.
                        string barcodeWithoutA = Barcode.Remove(0, 1);
                        string barcodeWithoutSpecialChar = Regex.Match(barcodeWithoutA, @"\d+").Value;

                        OrderFromBarcode = AllOrders?.Where(i => i.DocumentNumber == barcodeWithoutSpecialChar).FirstOrDefault();
                    }

                    else OrderFromBarcode = null;

                    // The remote lookup runs only when no local match was found and OfflineMode is
                    // false; it receives the first digit run of the full barcode.
                    if (OrderFromBarcode == null && !OfflineMode)
                    {
                        string barcodeWithoutSpecialChar = Regex.Match(Barcode, @"\d+").Value;

                        // full scan in foreignId orders, search in Garrilix Online
                        BarcodeSearchReturnModel searchGarrilixResult = await _getOrderDataService.GetOrderByBarcodeFromGarrilixAsync(barcodeWithoutSpecialChar);

                        // A match needs both Success and a positive OrderId; the order is still
                        // taken from AllOrders, so an order missing from the cached list stays
                        // null.
                        if (searchGarrilixResult.Success && searchGarrilixResult.OrderId > 0)
                        {
                            // This matches on GarrilixId rather than ForeignId or DocumentNumber,
                            // because the server returns its own order id.
                            OrderFromBarcode = AllOrders?.Where(i => i.GarrilixId == searchGarrilixResult.OrderId).FirstOrDefault();
                        }
                    }

                    // Runs for every non-empty barcode, found or not, so the UI always reflects
                    // the latest search.
                    SetResultUIProperties();
                }
            }
            catch (Exception ex)
            {
                // Any exception ends up here, such as a barcode shorter than two characters
                // hitting Substring or a digit run shorter than eleven digits in the "05" branch;
                // it is logged and the UI properties are left unchanged.
                await _logService.WriteLogAsync(ex, "C:\\TFS_Projects\\GarrilixMobilApp\\NortaTro\\ViewModels\\BarcodeScanningViewModel.cs", "SearchOrder");
            }
        }
        #endregion

        #region --- UI interactions ---
        public async Task ExecuteSearchOrders()
        {
            // Reuses the scan path, so typed text follows the same prefix rules as scanned codes.
            Barcode = SearchedOrdersText;
            await SearchOrder();
        }
        async Task ExecuteSetOrderAsActiveButtonClicked()
        {
            // Scanning stops before the active order is handed to the resolved MainViewModel and
            // the app returns home.
            IsScanning = false;
            IsAnalyzing = false;
            MainViewModel vm = ViewModelLocator.Resolve<MainViewModel>();
            if (vm != null) await vm.SetActiveOrder(OrderFromBarcode);

            // The cache is dropped so the next visit reloads the orders.
            AllOrders = null;
            await HomeAsync(true);
        }
        async Task ExecuteDismissScannedOrderButtonClicked()
        {
            // On Android the page is rebuilt by navigating to this view model again with a cleared
            // cache; elsewhere the existing page is reset in place and scanning restarts.
            if (Device.RuntimePlatform == Device.Android)
            {
                AllOrders = null;
                await _navigationService.NavigateToAsync<BarcodeScanningViewModel>();
            }
            else
            {
                IsAnalyzing = true;
                IsScanning = true;
                SetActiveOrderButtonIsEnabled = false;
                DismissScanButtonIsEnabled = false;

                Barcode = string.Empty;
                OrderFromBarcode = null;

                ErrorTextIsVisible = false;
            }
        }
        #endregion
    }
}
