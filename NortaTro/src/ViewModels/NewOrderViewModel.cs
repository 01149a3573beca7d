/*
 * Builds a new order and passes it to the order data service when it is saved. InitializeAsync
 * loads the country list first. It then starts either a blank OrderModel or a copy of a template,
 * and matches the delivery country by id. Choosing an address takes three commands that share
 * _addressToSelect: the select command opens the overlay and records which address is wanted, the
 * search command fills Addresses, and the set command copies the picked entry into the client or
 * delivery fields of NewOrder. Saving writes the picked country back into the order, inserts it
 * and returns home.
 */
using NortaTro.Data.Entities;
using NortaTro.Models;
using NortaTro.Services;
using NortaTro.Services.Data;
using NortaTro.Services.Dialog;
using NortaTro.Services.HttpRequest;
using NortaTro.Services.Message;
using NortaTro.Views;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace NortaTro.ViewModels
{
    /// <summary>
    /// A new order (NewOrderView), empty or from a template order given as navigation data: the
    /// client and the delivery address from the address search (SelectAddressView), the delivery
    /// country and the subject. Saving stores it as a local order and queues it (InsertOrder).
    /// </summary>
    public class NewOrderViewModel : ViewModelBase
    {
        // Fields
        private OrderModel _newOrder;
        /// <summary>
        /// Filled in InitializeAsync before either delivery-country lookup runs; both lookups
        /// search this list.
        /// </summary>
        private ObservableCollection<CountryModel> _countries;
        /// <summary>
        /// Held apart from NewOrder so a picker can bind to a CountryModel. It reaches the order
        /// only on save, as NewOrder.AddressDeliveryCountryId.
        /// </summary>
        private CountryModel _addressDeliveryCountry;
        /// <summary>
        /// Only "Client" is tested; any other value, such as "Delivery", is handled as the delivery
        /// address.
        /// </summary>
        private string _addressToSelect;
        private string _searchedAddressText;
        private string _searchInfoString;
        private ObservableCollection<ReducedAddressModel> _addresses;
        private ReducedAddressModel _selectedAddress;
        /// <summary>
        /// Passed into ShowOverlay and replaced by the view it returns, so later clicks hand the
        /// same reference back in.
        /// </summary>
        private SelectAddressView selectAddressView;

        // Services
        private OrderDataService _orderDataService { get; }
        private ComObjectDataService _comObjectDataService { get; }

        public NewOrderViewModel(
            IDialogService dialogService,
            INavigationService navigationService,
            IHttpRequestService httpRequestService,
            IMessageService messageService,
            LogService logService,
            OrderDataService orderDataService,
            ComObjectDataService comObjectDataService)
            : base(dialogService, navigationService, httpRequestService, messageService, logService)
        {
            _orderDataService = orderDataService;
            _comObjectDataService = comObjectDataService;
        }

        #region --- Attributes ---
        public OrderModel NewOrder
        {
            get => _newOrder;
            set
            {
                _newOrder = value;
                OnPropertyChanged(nameof(NewOrder));
            }
        }
        public ObservableCollection<CountryModel> Countries
        {
            get => _countries;
            set
            {
                _countries = value;
                OnPropertyChanged(nameof(Countries));
            }
        }
        public CountryModel AddressDeliveryCountry
        {
            get => _addressDeliveryCountry;
            set
            {
                _addressDeliveryCountry = value;
                OnPropertyChanged(nameof(AddressDeliveryCountry));
            }
        }
        public string SearchedAddressText
        {
            get => _searchedAddressText;
            set
            {
                _searchedAddressText = value;
                OnPropertyChanged(nameof(SearchedAddressText));
            }
        }
        public string SearchInfoString
        {
            get => _searchInfoString;
            set
            {
                _searchInfoString = value;
                OnPropertyChanged(nameof(SearchInfoString));
            }
        }
        public ObservableCollection<ReducedAddressModel> Addresses
        {
            get => _addresses;
            set
            {
                _addresses = value;
                OnPropertyChanged(nameof(Addresses));
            }
        }
        public ReducedAddressModel SelectedAddress
        {
            get => _selectedAddress;
            set
            {
                _selectedAddress = value;
                OnPropertyChanged(nameof(SelectedAddress));
            }
        }
        #endregion

        #region --- Tasks / Commands ---
        /// <summary>
        /// The parameter says which address is chosen: "Client" or "Delivery".
        /// </summary>
        public ICommand SelectAddressButtonClicked => new Command<string>(ExecuteSelectAddressButtonClicked);
        /// <summary>
        /// Each getter builds a new Command on every read, so a binding keeps the instance it got
        /// when it read the property.
        /// </summary>
        public ICommand SearchAddress => new Command(async () => await ExecuteSearchAddress());
        public ICommand SetAddressButtonClicked => new Command(ExecuteSetAddressButtonClicked);
        public ICommand SaveNewOrderButtonClicked => new Command(async () => await ExecuteSaveNewOrderButtonClicked());
        #endregion

        #region --- Methods ---
        public override async Task InitializeAsync(object navigationData)
        {
            // Set before the base initialisation so the busy state covers every await below; it is
            // cleared after the catch, so a failure still ends it.
            IsBusy = true;
            await base.InitializeAsync(navigationData);
            try
            {
                // Loaded before the order because the country match below searches this list.
                Countries = new ObservableCollection<CountryModel>(await _comObjectDataService.GetCountriesAsync());

                // From a template the new order starts as a copy of it; the template stays as it is.
                if (navigationData is OrderModel template)
                    NewOrder = new OrderModel().ConvertFromEntity((Order)await template.ConvertToEntityFromSync(null));
                else
                    NewOrder = new OrderModel();
                // The order keeps the country id as a string, so the numeric Id is compared
                // through ToString. A blank order whose id matches no country leaves the picker at
                // null.
                AddressDeliveryCountry = Countries.FirstOrDefault(i => i.Id.ToString() == NewOrder.AddressDeliveryCountryId);
            }
            catch (Exception ex)
            {
                // A failure is only logged; the page stays open with whatever was set before the
                // exception.
                await _logService.WriteLogAsync(ex);
            }
            IsBusy = false;
        }
        #endregion

        #region --- UI interactions ---
        void ExecuteSelectAddressButtonClicked(string addressToSelect)
        {
            _addressToSelect = addressToSelect;
            // The results of the other address (only debitors for the client) do not stay.
            Addresses = null;
            // The overlay opens before its title is set; the title follows the same "Client" test
            // used elsewhere.
            selectAddressView = ShowOverlay(selectAddressView);
            selectAddressView.Title = addressToSelect == "Client" ? "Kunde wählen:" : "Lieferadresse wählen:";
        }
        async Task ExecuteSearchAddress()
        {
            // The client is one of the debitors.
            Addresses = new ObservableCollection<ReducedAddressModel>(await _comObjectDataService.SearchAddressesAsync(SearchedAddressText, _addressToSelect == "Client"));
            // Shows the result count for the last search; the count comes from the freshly
            // replaced collection.
            SearchInfoString = Addresses.Count + " Adressen gefunden";
        }
        void ExecuteSetAddressButtonClicked()
        {
            // The pick is copied into a local first because SelectedAddress is cleared next, which
            // resets the list selection for the following search. With nothing picked the method
            // returns and the overlay stays open.
            ReducedAddressModel address = SelectedAddress;
            if (address == null) return;
            SelectedAddress = null;
            ClearOverlay();

            if (_addressToSelect == "Client")
            {
                NewOrder.DebitorId = address.Id;
                NewOrder.Name1 = address.Name1;
                NewOrder.Name2 = address.Name2;
                NewOrder.Name3 = address.Name3;
                NewOrder.Street = address.Street;
                NewOrder.ZipCode = address.ZipCode;
                NewOrder.Location = address.Location;
                // The client country is copied as a raw id. The delivery country instead goes
                // through AddressDeliveryCountry below, matched on Id, so that the picker shows
                // it.
                NewOrder.CountryId = address.CountryId;
            }
            else
            {
                NewOrder.AddressDeliveryId = address.Id;
                NewOrder.AddressDeliveryName1 = address.Name1;
                NewOrder.AddressDeliveryName2 = address.Name2;
                NewOrder.AddressDeliveryName3 = address.Name3;
                NewOrder.AddressDeliveryStreet = address.Street;
                NewOrder.AddressDeliveryZipCode = address.ZipCode;
                NewOrder.AddressDeliveryLocation = address.Location;
                AddressDeliveryCountry = Countries.FirstOrDefault(i => i.Id == address.CountryId);
            }
            // The fields are assigned on the object itself and do not pass through the NewOrder
            // setter, so the change is raised by hand for the bindings to read the order again.
            OnPropertyChanged(nameof(NewOrder));
        }
        async Task ExecuteSaveNewOrderButtonClicked()
        {
            IsBusy = true;
            // Written just before the insert because only AddressDeliveryCountry tracks the
            // picker. No chosen country stores null.
            NewOrder.AddressDeliveryCountryId = AddressDeliveryCountry?.Id.ToString();
            await _orderDataService.InsertOrderAsync(NewOrder);
            IsBusy = false;
            // The busy state is cleared before navigating home; the argument true is passed to
            // HomeAsync.
            await HomeAsync(true);
        }
        #endregion
    }
}
