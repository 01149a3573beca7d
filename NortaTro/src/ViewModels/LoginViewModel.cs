/*
 * Drives the login screen: it checks that a connector URL is set, loads or restores the client
 * (tenant) to sign in to, checks the user's credentials against the staff list fetched from the
 * server, and prepares the local database before it opens the main view. InitializeAsync runs
 * first and fills Clients, SelectedClient and ClientSelectionIsVisible; SignInAsync later reads
 * those same properties to pick the client id. The signed-in user's data is written both to
 * App.SetProperties and to static fields on App, and SelectedClient writes App.clientId directly.
 * After a successful login the order is fixed: persist the user, open or create the database, seed
 * settings, sync common data, load licenses, then navigate.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using NortaTro.Services.Data;
using NortaTro.Services.Database;
using Xamarin.Forms;
using NortaTro;
using KPMCryptography;
using NortaTro.Data.Entities;
using NortaTro.Services.Dialog;
using NortaTro.Models;
using NortaTro.Views;
using NortaTro.Enums;
using NortaTro.Services;
using NortaTro.Services.HttpRequest;
using NortaTro.Services.Message;
using NortaTro.Services.Connection;
using System.IO;
using System.Reflection;

namespace NortaTro.ViewModels
{
    public class LoginViewModel : ViewModelBase
    {
        private string _userName;
        /// <summary>
        /// Raw client list from the server, filled in InitializeAsync when there is no logout
        /// parameter; it is read again for the count checks and for the selection that follows.
        /// </summary>
        private List<Client> clients;
        /// <summary>
        /// Staff list from the last sign-in attempt; it is replaced by every call to SignInAsync.
        /// </summary>
        private List<StaffModel> staffs;
        private ObservableCollection<Client> _clients = new ObservableCollection<Client>();
        private bool _clientSelectionIsVisible;
        private bool _clientSelectionPickerIsOpen;
        private Client _selectedClient;
        private bool _passwordIsInvalid;
        private bool _userNameHasError;
        private string _userNameErrorText;
        private bool _connectionWarningIsVisible ;
        private string _baseAddressString;
        private string _versionString;

        public string UserName
        {
            get { return _userName; }
            set
            {
                if (_userName != value)
                {
                    _userName = value;
                    OnPropertyChanged("UserName");
                }
            }
        }

        /// <summary>
        /// Expression-bodied properties, so each read returns a new Command instance that wraps the
        /// matching Execute method.
        /// </summary>
        public ICommand OpenClientPickerCommand => new Command(() => ExecuteOpenClientPickerCommand());
        public ICommand CloseClientPickerCommand => new Command(async () => await ExecuteCloseClientPickerCommand());

        private ClientDataService _clientDataService { get; }
        private StaffDataService _staffDataService { get; }
        private IDbService _dbService { get;  }
        private SyncDataService _syncDataService { get; }
        private SettingDataService _settingDataService { get; }
        private LicenseDataService _licenseDataService { get; }
        private ConnectionService _connectionService { get; }

        public LoginViewModel(IDialogService dialogService, INavigationService navigationService, IHttpRequestService httpRequestService, IMessageService messageService, LogService logService,
            ClientDataService clientDataService, StaffDataService staffDataService, IDbService dbService, SyncDataService syncDataService, SettingDataService settingDataService, LicenseDataService licenseDataService, ConnectionService connectionService)  
            : base(dialogService, navigationService, httpRequestService, messageService, logService)
        {
            VersionString = $"Version {Assembly.GetExecutingAssembly().GetName().Version.ToString()}";
            _clientDataService = clientDataService;
            _staffDataService = staffDataService;
            _dbService = dbService;
            _syncDataService = syncDataService;
            _settingDataService = settingDataService;
            _licenseDataService = licenseDataService;
            _connectionService = connectionService;
        }

        /// <summary>
        /// The getter creates an empty collection if the value is null, so bindings never receive
        /// null even after Clients is set to null.
        /// </summary>
        public ObservableCollection<Client> Clients
        {
            get
            {
                if (_clients == null)
                {
                    _clients = new ObservableCollection<Client>();
                }

                return _clients;
            }
            set
            {
                _clients = value;
                OnPropertyChanged("Clients");
            }
        }

        public bool ClientSelectionIsVisible { get { return _clientSelectionIsVisible; } set { _clientSelectionIsVisible = value; OnPropertyChanged("ClientSelectionIsVisible"); } }
        public bool ClientSelectionPickerIsOpen { get { return _clientSelectionPickerIsOpen; } set { _clientSelectionPickerIsOpen = value; OnPropertyChanged("ClientSelectionPickerIsOpen"); } }

        /// <summary>
        /// A non-null selection also updates the app-wide App.clientId, which InitializeAsync reads
        /// on later visits; setting null leaves the previous App.clientId in place.
        /// </summary>
        public Client SelectedClient { get { return _selectedClient;  } set { _selectedClient = value; if (_selectedClient != null) { App.clientId = _selectedClient.Id; }  RaisePropertyChanged(() => SelectedClient); }}
        public bool PasswordIsInvalid { get => _passwordIsInvalid; set { _passwordIsInvalid = value; RaisePropertyChanged(() => PasswordIsInvalid); } }
        public bool UserNameHasError { get => _userNameHasError; set { _userNameHasError = value; RaisePropertyChanged(() => UserNameHasError); } }
        public string UserNameErrorText { get => _userNameErrorText; set { _userNameErrorText = value; RaisePropertyChanged(() => UserNameErrorText); } }
        public bool ConnectionWarningIsVisible
        {
            get => _connectionWarningIsVisible; set
            {
                // Change notification is raised on every set, including when the value is
                // unchanged.
                if (_connectionWarningIsVisible != value)
                    _connectionWarningIsVisible = value;
                OnPropertyChanged("ConnectionWarningIsVisible");
            }
        }

        /// <summary>
        /// The command parameter carries the entered password, which SignInAsync casts to string.
        /// </summary>
        public ICommand SignInCommand => new Command<object>(async (e) => await SignInAsync(e));
       
        /// <summary>
        /// Marks the user as logged out before anything else, so any return path below leaves
        /// is_LoggedIn at "false".
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            await base.InitializeAsync(navigationData);
            
            // Set login to false
            await App.SetProperties("is_LoggedIn", "false");

            // With no connector URL there is no server to load clients from, so the user is sent
            // to URL entry and the rest of initialization is skipped.
            if (string.IsNullOrEmpty(_httpRequestService.GarrilixConnectorUrl))
            {
                await _navigationService.NavigateToAsync<ConnectorUrlEntryViewModel>();
                return;
            }

            BaseAddressString = _httpRequestService.GarrilixConnectorUrl;

            // A LogoutParameter with Logout true restores the previously used client without
            // contacting the server for the client list; a LogoutParameter with Logout false does
            // nothing further.
            if (navigationData is LogoutParameter)
            {
                if (((LogoutParameter)navigationData).Logout)
                {
                    // A client id of 0 means no client was ever chosen, so the connector setup
                    // screen is opened instead.
                    if (App.clientId == 0)
                    {
                        await _navigationService.NavigateToAsync<ConnectorUrlEntryViewModel>();
                        return;
                    }

                    var clients = await _clientDataService.GetClientsAsync();
                    // Looks up the stored client by id and hides the picker, so the user signs in
                    // to the same client again.
                    SelectedClient = clients.Where(i => i.Id == _clientId).FirstOrDefault();
                    ClientSelectionIsVisible = false;
                }
                else
                    return;
            }
            else
            {
                IsBusy = true;
                await _logService.WriteLogAsync("kplusconnectorurl", _httpRequestService.GarrilixConnectorUrl, LogLevel.Info);
                // An unreachable server ends initialization with an error alert, and the client
                // list is then not loaded.
                var connection = await CheckConnection();
                if (!connection.IsConnectAble)
                {
                    await _dialogService.ShowAlertAsync("Fehler beim Herstellen einer Verbindung zum Garrilix mobil Server", "Fehler", "OK");
                    IsBusy = false;
                    return;
                }
                else
                {
                    var deliveredClients = await _clientDataService.GetGarrilixMobileClients();
                    clients = deliveredClients;
                }

                if (clients.Count == 0)
                {
                    await _navigationService.NavigateToAsync<ConnectorUrlEntryViewModel>();
                }

                // Read before any assignment to SelectedClient below, because that setter
                // overwrites App.clientId.
                var previousClientId = App.clientId;
                if (previousClientId == 0 && ((clients == null || clients.Count == 0) && !connection.IsConnectAble))
                {
                    ConnectionWarningIsVisible = true;
                    IsBusy = false;
                    return;
                }

                // A known client id (for example 5) selects client 5 from the server list and
                // hides the picker; with id 0 every client is offered and the first one is
                // preselected.
                if (previousClientId > 0)
                {
                    SelectedClient = clients.Where(i => i.Id == previousClientId).FirstOrDefault();
                    ClientSelectionIsVisible = false;
                }
                else
                {
                    Clients = new ObservableCollection<Client>(clients);
                    SelectedClient = Clients.FirstOrDefault();
                    ClientSelectionIsVisible = true;
                }

                IsBusy = false;
            }
        }

        /// <summary>
        /// Executes the SiginInCommand
        /// </summary>
        /// <param name="e">Password</param>
        /// <returns></returns>
        private async Task SignInAsync(object e)
        {
            // Clears the error flags from any earlier attempt so only the errors found in this run
            // are shown.
            IsBusy = true;
            UserNameHasError = false;
            PasswordIsInvalid = false;
            string password = e as string;

            int clientId;

            // The client id comes from _clientId when it is positive, otherwise from the current
            // selection in Clients; with neither, the attempt stops with an alert that no clients
            // exist.
            if (_clientId > 0)
                clientId = _clientId;
            else if (Clients != null && Clients.Count > 0)
                clientId = Clients.Where(i => i.Id == SelectedClient.Id).FirstOrDefault().Id;
            else
            {
                // Login failed! No clients given!
                await _dialogService.ShowAlertAsync("Keine Mandanten vorhanden.", "Login fehlgeschlagen", "OK");
                IsBusy = false;
                return;
            }

            StaffModel staff = new StaffModel();
            bool isValid = true;

            // The picker is visible only on a first login, so only then are the chosen client and
            // the connector URL saved for later starts.
            if (ClientSelectionIsVisible)
            {
                if (SelectedClient != null)
                    await App.SetProperties("client_id", clientId.ToString());

                if (string.IsNullOrEmpty(_httpRequestService.GarrilixConnectorUrl) || string.IsNullOrEmpty(Xamarin.Forms.Application.Current.Properties["kplusconnectorurl"] as string))
                {
                    await App.SetProperties("kplusconnectorurl", BaseAddressString);
                    _httpRequestService.GarrilixConnectorUrl = BaseAddressString;
                }
            }

            // Get all staffs of selected client via api (kplusconnectorurl)
            staffs = await _staffDataService.GetGarrilixMobileStaffs(clientId, BaseAddressString);

            bool isAuthenticated = false;

            // Get all valid staffs of selected client with password
            List<StaffModel> validStaffsWithPassword = new List<StaffModel>();
            // Only staff entries that have a password and are marked valid can sign in; the result
            // is null when the staff request returned null.
            validStaffsWithPassword = staffs?.Where(p => p.Password != null && p.Valid == true).ToList();

            if (SelectedClient != null)
                await App.SetProperties("client_id", SelectedClient.Id.ToString());
            
            // An empty user name is reported before any staff lookup, and isAuthenticated stays
            // false.
            if (string.IsNullOrEmpty(UserName))
            {
                UserNameHasError = true;
                UserNameErrorText = "Benutzername erforderlich!";
            }
            else if (isValid && staffs != null)
            {
                try
                {
                    // Matching ignores surrounding spaces and letter case: " ADMIN " is trimmed to
                    // "ADMIN" and compared as "admin", so it matches the login name "Admin".
                    var trimUserName = UserName.Trim();
                    // Three lookups with growing conditions decide which error is shown: login
                    // name alone, then login name plus mobile profile, then also the encrypted
                    // password.
                    var staffWithLoginName = validStaffsWithPassword.FirstOrDefault(u => u.LoginName.ToLower().Equals(trimUserName.ToLower()) && u.Valid == true);
                    var staffWithMobileProfile = validStaffsWithPassword.FirstOrDefault(u => u.LoginName.ToLower().Equals(trimUserName.ToLower()) && u.MobileSettingProfileId != null && u.Valid == true);
                    string encrPW = Cryptography.EncryptLoginPassword(password);
                    // The password is compared in encrypted form, so the entered text is encrypted
                    // the same way as the stored value before the comparison.
                    staff = validStaffsWithPassword.Where(u => u.LoginName.ToLower() == trimUserName.ToLower() && u.Password == encrPW && u.MobileSettingProfileId != null && u.Valid == true).FirstOrDefault();

                    // The first failing check wins: an unknown or inactive name reports the name,
                    // a name without a mobile profile reports missing permission, and only a wrong
                    // password sets PasswordIsInvalid.
                    if (staffWithLoginName == null)
                    {
                        UserNameHasError = true;
                        UserNameErrorText = "Benutzername nicht vorhanden oder inaktiv.";
                    }
                    else if (staffWithMobileProfile == null)
                    {
                        UserNameHasError = true;
                        UserNameErrorText = "Benutzer hat keine Berechtigung für Garrilix mobil.";
                    }
                    else if (staff == null)
                    {
                        // Password not valid
                        PasswordIsInvalid = true;
                        isAuthenticated = false;
                    }
                    else
                    {
                        var staffId = staff.Id;
                        var staffName = staff.Name;
                        var staffNumber = staff.Number;
                        var loginName = staff.LoginName;

                        // The client id is taken from the staff record, and the login data is both
                        // persisted and copied into App's static fields for use elsewhere in the
                        // running app.
                        await App.SetProperties("client_id", staff.ClientId.ToString());
                        await App.SetProperties("garrilix_staff_id", staffId.ToString());
                        await App.SetProperties("staff_name", staffName);
                        await App.SetProperties("staff_number", staffNumber);
                        await App.SetProperties("is_LoggedIn", "true");
                        await App.SetProperties("staff_login_name", loginName);
                        // Only the encrypted password is stored, never the plain text from the
                        // command parameter.
                        await App.SetProperties("staff_login_password", Cryptography.EncryptLoginPassword(password));

                        App.clientId = staff.ClientId;
                        App.garrilixStaffId = staffId;
                        App.staffName = staffName;
                        App.staffNumber = staffNumber;
                        App.isLoggedIn = "true";
                        App.staffLoginName = loginName;
                        App.staffLoginPassword = Cryptography.EncryptLoginPassword(password);

                        // A failure to save the properties is only logged, so login still succeeds
                        // with the values held in memory.
                        try
                        {
                            App.SaveAppProperties();
                        }
                        catch (Exception exc)
                        {
                            await _logService.WriteLogAsync(exc);
                        }

                        isAuthenticated = true;
                    }
                }
                catch (Exception exc)
                {
                    // Any exception during the checks is logged and leaves isAuthenticated false,
                    // so IsBusy is reset below without an alert.
                    await _logService.WriteLogAsync(exc);
                }
            }
            else
            {
                isAuthenticated = false;
            }

            if (isAuthenticated)
            {
                // Initialize local db

                var dbPath = _dbService.GetDbPath(staff.ClientId, staff.LoginName);
                // The database path depends on the staff's client id and login name, so each user
                // of each client gets a separate local database.
                App.DbPath = dbPath;
                App.isFirstStart = true;

                bool needForInit = false;

                // A missing file means a first login on this device: notifications are held off
                // and the database is created, and needForInit avoids initializing it a second
                // time below.
                if (!File.Exists(dbPath))
                {
                    App.showAppointmentNotifications = false;
                    await _dbService.InitializeDatabase(dbPath);
                    needForInit = true;
                }

                // Checked again after creation, so a database that could not be created leads to
                // the error alert with its path instead of the sync.
                if (File.Exists(dbPath))
                {
                    if (!needForInit)
                        await _dbService.InitializeDatabase(dbPath);

                    // An empty Setting table gets default settings before the first sync.
                    var settings = await _dbService.GetDbTable<Setting>();
                    if (settings.Count == 0)
                    {
                        await _settingDataService.InitializeSetting();
                    }

                    // Sync common data
                    await _syncDataService.SyncGetData(staff.Id, SyncType.SyncCommon, true, true);
                    // Notifications are switched back on only after common data has been synced.
                    App.showAppointmentNotifications = true;

                    await _licenseDataService.InitializeLicenses();

                    // Navigate to main view model
                    var garrilixStaff = await _staffDataService.GetStaffByGarrilixIdAsync(staff.Id);
                    // The staff must exist in the local database after the sync; its stored id
                    // replaces the garrilix_staff_id saved earlier, and App.InitializeProperties
                    // reloads the app properties before the main view opens.
                    if (garrilixStaff != null)
                    {
                        var garrilixStaffId = garrilixStaff.GarrilixId;
                        await App.SetProperties("garrilix_staff_id", garrilixStaffId.ToString()); 
                        App.InitializeProperties();
                        IsBusy = false;
                        await _navigationService.NavigateToAsync<MainViewModel>("LoginViewModel");
                    }
                    else
                    {
                        // If the staff is not found locally, the connection warning is shown and
                        // the user stays on the login screen.
                        ConnectionWarningIsVisible = true;
                        IsBusy = false;
                    }
                }
                else
                {
                    await _dialogService.ShowAlertAsync("Fehler beim Laden der Datenbank: " + dbPath, "Fehler", "OK");
                    IsBusy = false;
                }
            }
            else
            {
                IsBusy = false;
            }           
        }
        
        public string BaseAddressString { get => _baseAddressString; set { _baseAddressString = value; OnPropertyChanged("BaseAddressString"); } }
        public string VersionString { get => _versionString; set { _versionString = value; OnPropertyChanged("VersionString"); } }

        public async Task<ConnectionResult> CheckConnection()
        {
            // If the connection check throws, the error is logged and this freshly constructed
            // result is returned instead.
            ConnectionResult connectionResult = new ConnectionResult();
            try
            {
                connectionResult = await _connectionService.CheckConnection();
            }
            catch (Exception exc)
            {
                await _logService.WriteLogAsync(exc);
            }

            return connectionResult;
        }

        /// <summary>
        /// Opening and closing only toggle ClientSelectionPickerIsOpen, and the bound picker
        /// follows that flag.
        /// </summary>
        public void ExecuteOpenClientPickerCommand()
        {
            ClientSelectionPickerIsOpen = true;
        }

        public async Task ExecuteCloseClientPickerCommand()
        {
            ClientSelectionPickerIsOpen = false;
        }

        /// <summary>
        /// Only the Escape key has an effect, and it closes open detail views; every other key is
        /// ignored.
        /// </summary>
        public void OnKeyDown(string key)
        {
            switch (key)
            {
                case "Escape":
                    CloseDetailViews();
                    break;
                default:
                    break;
            }
        }

        public bool CloseDetailViews()
        {
            var openDetailViews = 0;

            // The client picker and the overlay count as open detail views; the return value is
            // true only if one of them was open and has been closed.
            if (ClientSelectionPickerIsOpen || OverlayIsVisible)
                openDetailViews++;

            if (openDetailViews > 0)
            {
                ClientSelectionPickerIsOpen = false;
                ClearOverlay();
                return true;
            }

            return false;
        }

        /// <summary>
        /// An empty override, so the back button does nothing on the login screen.
        /// </summary>
        public override async Task BackButtonPressed()
        {
        }
    }
}
