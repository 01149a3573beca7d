/*
 * Drives the main screen after login. InitializeAsync opens the staff member's database if needed,
 * reads the profile settings and licences, restores the saved filters, the active order and the
 * team, and builds the overview tabs. Many values live in App's static properties (active order,
 * active team, chosen filters, mainViewLoad* flags), which other pages set and ReloadOnAppearing,
 * CheckForActiveOrder and LoadTeam read back. ExecuteRefreshAll runs from the sync button and
 * every five minutes from the sync timer; it pushes local changes, pulls the server's, and reloads
 * only what is already shown. Bookings flow from LoadWages into UpdateDayButtons, and a team
 * leader's day begin first opens a member selection that ExecuteSetTeamMembersButtonClicked
 * completes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using NortaTro.Converters;
using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Helpers;
using NortaTro.Models;
using NortaTro.Services;
using NortaTro.Services.Connection;
using NortaTro.Services.Data;
using NortaTro.Services.Database;
using NortaTro.Services.Dialog;
using NortaTro.Services.HttpRequest;
using NortaTro.Services.Message;
using NortaTro.Views;
using Plugin.NFC;
using Syncfusion.SfCalendar.XForms;
using Syncfusion.XForms.TabView;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NortaTro.ViewModels
{
    /// <summary>
    /// The main screen: the overview tabs (dashboard, orders, wage account, appointments, recently
    /// used items), the actions, the info panel, the sync and the logout. Its other pieces hold the
    /// booking, wage-detail, appointment-search, NFC and archive handlers.
    /// </summary>
    public partial class MainViewModel : ViewModelBase
    {
        #region VARIABLES
        /// <summary>
        /// Passed, together with the method name, to every WriteLogAsync call in this file's catch
        /// blocks, so log entries name where they came from.
        /// </summary>
        private const string filePath = "C:\\TFS_Projects\\GarrilixMobilApp\\NortaTro\\ViewModels\\MainViewModel.cs";
        private const string pauseText = "Pause";
        /// <summary>
        /// PauseButtonText switches between this and pauseEndText; UpdateDayButtons picks the end
        /// text while a running booking is on the pause order.
        /// </summary>
        private const string pauseStartText = "Pause starten";
        private const string pauseEndText = "Pause beenden";
        /// <summary>
        /// Minutes between two syncs of the sync timer.
        /// </summary>
        private const int syncTimerMinutes = 5;

        /// <summary>
        /// Order ids held as text and compared with a wage's GarrilixOrderId?.ToString(). While
        /// dayBeginOrderGarrilixIdString is empty, GetOrderToStart skips the day-begin order; a
        /// wage without order id gives null, which never equals an empty string.
        /// </summary>
        private string dayBeginOrderGarrilixIdString = string.Empty;
        private string dayEndOrderGarrilixIdString = string.Empty;
        private string pauseOrderGarrilixIdString = string.Empty;
        private bool beginDayButtonEnabledSave;
        private bool endDayButtonEnabledSave;
        /// <summary>
        /// The day the dashboard was loaded for; CheckDateChange compares it with today to notice
        /// midnight.
        /// </summary>
        private DateTime loadedDay = DateTime.Today;
        /// <summary>
        /// Every order read by the last LoadOrders before filtering;
        /// ExecuteChangeOrderFavoriteStatusClicked keeps the favourite flag of its copies in step.
        /// </summary>
        private List<OrderModel> allOrders = new List<OrderModel>();
        /// <summary>
        /// All valid appointments as models, unfiltered, from the last LoadSchedulerTasks.
        /// </summary>
        private List<AppointmentModel> AllAppointments = new List<AppointmentModel>();
        /// <summary>
        /// The filtered and sorted appointments as LoadSchedulerTasks leaves them, before a search
        /// text narrows them.
        /// </summary>
        private List<AppointmentModel> AppointmentsSave = new List<AppointmentModel>();
        /// <summary>
        /// Maps each calendar mark to its appointment, so a tapped mark
        /// (ExecuteInlineAppointmentTapped) finds its appointment; rebuilt from scratch by
        /// PrepareCalendarInlineEvents.
        /// </summary>
        private readonly Dictionary<CalendarInlineEvent, AppointmentModel> inlineEventAppointments = new Dictionary<CalendarInlineEvent, AppointmentModel>();
        /// <summary>
        /// Set once LoadAppointments has filled the filter lists; ExecuteRefreshAll refreshes the
        /// appointments only after that.
        /// </summary>
        public bool appointmentsIsInitialized;

        /// <summary>
        /// Overlay views kept between uses: each ShowOverlay call gets the stored view and its
        /// result is stored back, so later calls reuse what it returned.
        /// </summary>
        private TeamSelectionView teamSelectionView;
        private DateSelectionCalendarView dateSelectionCalendarView;
        private WageDetailView wageDetailView;
        private InfoView infoView;
        private OrderDetailView orderDetailView;
        private OrderContactView orderContactView;
        private OrderMembersView orderMembersView;
        private AppointmentDetailView appointmentDetailView;
        private StaffDaysDetailView staffDaysDetailView;
        private TemplateOrderSelectionView templateOrderSelectionView;

        /// <summary>
        /// Short alias of the base class's client id.
        /// </summary>
        private int clientId => _clientId;
        /// <summary>
        /// German culture for the weekday and month names in the date labels.
        /// </summary>
        private static readonly System.Globalization.CultureInfo german = new System.Globalization.CultureInfo("de-DE");
        #endregion

        #region SERVICES
        private IDbService _dbService { get; }
        public MobileProfileDataService _mobileProfileDataService { get; }
        private SyncDataService _syncDataService { get; }
        private LicenseDataService _licenseDataService { get; }
        private ConnectionService _connectionService { get; }
        private StaffDataService _staffDataService { get; }
        private GetOrderDataService _getOrderDataService { get; }
        private OrderDataService _orderDataService { get; }
        private WageDataService _wageDataService { get; }
        private WageTypeDataService _wageTypeDataService { get; }
        private WageGroupDataService _wageGroupDataService { get; }
        private StaffDayDataService _staffDayDataService { get; }
        private WageAccountDataService _wageAccountDataService { get; }
        private TeamDataService _teamDataService { get; }
        private AppointmentDataService _appointmentDataService { get; }
        private RecentlyUsedItemsDataService _recentlyUsedItemsDataService { get; }
        private ComObjectDataService _comObjectDataService { get; }
        #endregion

        #region CONSTRUCTOR
        public MainViewModel(IDialogService dialogService, INavigationService navigationService, IHttpRequestService httpRequestService, IMessageService messageService, LogService logService,
            IDbService dbService, MobileProfileDataService mobileProfileDataService, SyncDataService syncDataService, LicenseDataService licenseDataService, ConnectionService connectionService,
            StaffDataService staffDataService, GetOrderDataService getOrderDataService, OrderDataService orderDataService, WageDataService wageDataService, WageTypeDataService wageTypeDataService,
            WageGroupDataService wageGroupDataService, StaffDayDataService staffDayDataService, WageAccountDataService wageAccountDataService, TeamDataService teamDataService,
            AppointmentDataService appointmentDataService, RecentlyUsedItemsDataService recentlyUsedItemsDataService, ComObjectDataService comObjectDataService)
            : base(dialogService, navigationService, httpRequestService, messageService, logService)
        {
            _dbService = dbService;
            _mobileProfileDataService = mobileProfileDataService;
            _syncDataService = syncDataService;
            _licenseDataService = licenseDataService;
            _connectionService = connectionService;
            _staffDataService = staffDataService;
            _getOrderDataService = getOrderDataService;
            _orderDataService = orderDataService;
            _wageDataService = wageDataService;
            _wageTypeDataService = wageTypeDataService;
            _wageGroupDataService = wageGroupDataService;
            _staffDayDataService = staffDayDataService;
            _wageAccountDataService = wageAccountDataService;
            _teamDataService = teamDataService;
            _appointmentDataService = appointmentDataService;
            _recentlyUsedItemsDataService = recentlyUsedItemsDataService;
            _comObjectDataService = comObjectDataService;

            // The app's version for the info panel, from the executing assembly.
            VersionString = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // A null CrossNFC.Current compares as not true, so it counts as unavailable, as does
            // an unsupported device.
            NfcIsAvailable = CrossNFC.IsSupported && CrossNFC.Current?.IsAvailable == true;
        }
        #endregion

        #region PROPERTIES: settings of the mobile profile
        /// <summary>
        /// Backing fields of the profile settings below; LoadSettings fills them all and sync calls
        /// it again when the server reports changed settings.
        /// </summary>
        private bool _settingAllTeamMembersSelectedByDefault, _settingAllowBookingOnCompletedOrders, _settingCheckBoxAfterEffort, _settingCheckBoxBillable, _settingCreateOrders,
            _settingDayBeginOrderOption, _settingDeleteAppointment, _settingEditAppointment, _settingDeleteWage, _settingEditWages, _settingDisplayOrderPartialGroup,
            _settingEditForeignWagesCreatedByForeignUsers, _settingEnableTempTeams, _settingFieldBilling, _settingFieldDescription, _settingFieldDescriptionOrder, _settingFieldInfo,
            _settingFieldInfoBilling, _settingHideStaffMonthOverview;
        private string _settingDMSCall1, _settingDMSCall2, _settingDMSCall3, _settingDMSCallName1, _settingDMSCallName2, _settingDMSCallName3, _settingFieldDescriptionName,
            _settingFieldDescriptionOrderName, _settingFieldInfoName, _settingFieldInfoOrderName, _settingOrderPartialGroupName, _settingWageGroup1Name, _settingWageGroup2Name,
            _settingWageGroup3Name, _settingWageTypeVisible = string.Empty;
        private int _settingEditAmountDaysInPast, _settingWageTypeDefault;
        /// <summary>
        /// Twenty-one slots so the index equals the account number 1 to 20; slot 0 stays null.
        /// </summary>
        private readonly string[] _settingNameAccounts = new string[21];

        public bool settingAllTeamMembersSelectedByDefault { get => _settingAllTeamMembersSelectedByDefault; set => SetProperty(ref _settingAllTeamMembersSelectedByDefault, value); }
        public bool settingAllowBookingOnCompletedOrders { get => _settingAllowBookingOnCompletedOrders; set => SetProperty(ref _settingAllowBookingOnCompletedOrders, value); }
        public bool settingCheckBoxAfterEffort { get => _settingCheckBoxAfterEffort; set => SetProperty(ref _settingCheckBoxAfterEffort, value); }
        public bool settingCheckBoxBillable { get => _settingCheckBoxBillable; set => SetProperty(ref _settingCheckBoxBillable, value); }
        public bool settingCreateOrders { get => _settingCreateOrders; set => SetProperty(ref _settingCreateOrders, value); }
        public bool settingDayBeginOrderOption { get => _settingDayBeginOrderOption; set => SetProperty(ref _settingDayBeginOrderOption, value); }
        public bool settingDeleteAppointment { get => _settingDeleteAppointment; set => SetProperty(ref _settingDeleteAppointment, value); }
        public bool settingEditAppointment { get => _settingEditAppointment; set => SetProperty(ref _settingEditAppointment, value); }
        public bool settingDeleteWage { get => _settingDeleteWage; set => SetProperty(ref _settingDeleteWage, value); }
        public bool settingEditWages { get => _settingEditWages; set => SetProperty(ref _settingEditWages, value); }
        public bool settingDisplayOrderPartialGroup { get => _settingDisplayOrderPartialGroup; set => SetProperty(ref _settingDisplayOrderPartialGroup, value); }
        public bool settingEditForeignWagesCreatedByForeignUsers { get => _settingEditForeignWagesCreatedByForeignUsers; set => SetProperty(ref _settingEditForeignWagesCreatedByForeignUsers, value); }
        public bool settingEnableTempTeams { get => _settingEnableTempTeams; set => SetProperty(ref _settingEnableTempTeams, value); }
        public bool settingFieldBilling { get => _settingFieldBilling; set => SetProperty(ref _settingFieldBilling, value); }
        public bool settingFieldDescription { get => _settingFieldDescription; set => SetProperty(ref _settingFieldDescription, value); }
        public bool settingFieldDescriptionOrder { get => _settingFieldDescriptionOrder; set => SetProperty(ref _settingFieldDescriptionOrder, value); }
        public bool settingFieldInfo { get => _settingFieldInfo; set => SetProperty(ref _settingFieldInfo, value); }
        public bool settingFieldInfoBilling { get => _settingFieldInfoBilling; set => SetProperty(ref _settingFieldInfoBilling, value); }
        public bool settingHideStaffMonthOverview { get => _settingHideStaffMonthOverview; set => SetProperty(ref _settingHideStaffMonthOverview, value); }
        public string settingDMSCall1 { get => _settingDMSCall1; set => SetProperty(ref _settingDMSCall1, value); }
        public string settingDMSCall2 { get => _settingDMSCall2; set => SetProperty(ref _settingDMSCall2, value); }
        public string settingDMSCall3 { get => _settingDMSCall3; set => SetProperty(ref _settingDMSCall3, value); }
        public string settingDMSCallName1 { get => _settingDMSCallName1; set => SetProperty(ref _settingDMSCallName1, value); }
        public string settingDMSCallName2 { get => _settingDMSCallName2; set => SetProperty(ref _settingDMSCallName2, value); }
        public string settingDMSCallName3 { get => _settingDMSCallName3; set => SetProperty(ref _settingDMSCallName3, value); }
        public string settingFieldDescriptionName { get => _settingFieldDescriptionName; set => SetProperty(ref _settingFieldDescriptionName, value); }
        public string settingFieldDescriptionOrderName { get => _settingFieldDescriptionOrderName; set => SetProperty(ref _settingFieldDescriptionOrderName, value); }
        public string settingFieldInfoName { get => _settingFieldInfoName; set => SetProperty(ref _settingFieldInfoName, value); }
        public string settingFieldInfoOrderName { get => _settingFieldInfoOrderName; set => SetProperty(ref _settingFieldInfoOrderName, value); }
        public string settingOrderPartialGroupName { get => _settingOrderPartialGroupName; set => SetProperty(ref _settingOrderPartialGroupName, value); }
        /// <summary>
        /// The group's display flag is derived from its name, so its change is raised with every
        /// name change.
        /// </summary>
        public string settingWageGroup1Name { get => _settingWageGroup1Name; set { SetProperty(ref _settingWageGroup1Name, value); OnPropertyChanged(nameof(settingWageGroup1DisplayBool)); } }
        public string settingWageGroup2Name { get => _settingWageGroup2Name; set { SetProperty(ref _settingWageGroup2Name, value); OnPropertyChanged(nameof(settingWageGroup2DisplayBool)); } }
        public string settingWageGroup3Name { get => _settingWageGroup3Name; set { SetProperty(ref _settingWageGroup3Name, value); OnPropertyChanged(nameof(settingWageGroup3DisplayBool)); } }
        /// <summary>
        /// A wage group is shown only when the profile gives it a name; an empty or missing name
        /// hides it.
        /// </summary>
        public bool settingWageGroup1DisplayBool => !string.IsNullOrEmpty(settingWageGroup1Name);
        public bool settingWageGroup2DisplayBool => !string.IsNullOrEmpty(settingWageGroup2Name);
        public bool settingWageGroup3DisplayBool => !string.IsNullOrEmpty(settingWageGroup3Name);
        /// <summary>
        /// Comma-separated ids of the wage types the staff member may edit.
        /// </summary>
        public string settingWageTypeVisible { get => _settingWageTypeVisible; set => SetProperty(ref _settingWageTypeVisible, value ?? string.Empty); }
        /// <summary>
        /// Parsed from the profile with TryParse, so a missing or non-numeric value is 0.
        /// </summary>
        public int settingEditAmountDaysInPast { get => _settingEditAmountDaysInPast; set => SetProperty(ref _settingEditAmountDaysInPast, value); }
        public int settingWageTypeDefault { get => _settingWageTypeDefault; set => SetProperty(ref _settingWageTypeDefault, value); }

        /// <summary>
        /// Names of the wage accounts 1 to 20 (the wage account types by their account number).
        /// </summary>
        public string settingNameAccount1 => _settingNameAccounts[1];
        public string settingNameAccount2 => _settingNameAccounts[2];
        public string settingNameAccount3 => _settingNameAccounts[3];
        public string settingNameAccount4 => _settingNameAccounts[4];
        public string settingNameAccount5 => _settingNameAccounts[5];
        public string settingNameAccount6 => _settingNameAccounts[6];
        public string settingNameAccount7 => _settingNameAccounts[7];
        public string settingNameAccount8 => _settingNameAccounts[8];
        public string settingNameAccount9 => _settingNameAccounts[9];
        public string settingNameAccount10 => _settingNameAccounts[10];
        public string settingNameAccount11 => _settingNameAccounts[11];
        public string settingNameAccount12 => _settingNameAccounts[12];
        public string settingNameAccount13 => _settingNameAccounts[13];
        public string settingNameAccount14 => _settingNameAccounts[14];
        public string settingNameAccount15 => _settingNameAccounts[15];
        public string settingNameAccount16 => _settingNameAccounts[16];
        public string settingNameAccount17 => _settingNameAccounts[17];
        public string settingNameAccount18 => _settingNameAccounts[18];
        public string settingNameAccount19 => _settingNameAccounts[19];
        public string settingNameAccount20 => _settingNameAccounts[20];

        /// <summary>
        /// Per account number 1 to 20: true hides its column (no account of that number).
        /// </summary>
        public bool[] StaffDaysVisibility { get; private set; } = Enumerable.Repeat(true, 21).ToArray();
        #endregion

        #region PROPERTIES: licences
        /// <summary>
        /// Backing fields of the licence flags; LoadLicenses sets them from App's licence strings.
        /// </summary>
        private bool _licenseWage, _licenseWageOrder, _licenseWagePersonal, _licenseDeliveryNote, _licenseProofOfPerformance, _licenseDocumentation, _licenseAppointments, _licenseOrderPartialGroups;
        public bool LicenseWage { get => _licenseWage; set => SetProperty(ref _licenseWage, value); }
        public bool LicenseWageOrder { get => _licenseWageOrder; set => SetProperty(ref _licenseWageOrder, value); }
        public bool LicenseWagePersonal { get => _licenseWagePersonal; set => SetProperty(ref _licenseWagePersonal, value); }
        public bool LicenseDeliveryNote { get => _licenseDeliveryNote; set => SetProperty(ref _licenseDeliveryNote, value); }
        public bool LicenseProofOfPerformance { get => _licenseProofOfPerformance; set => SetProperty(ref _licenseProofOfPerformance, value); }
        public bool LicenseDocumentation { get => _licenseDocumentation; set => SetProperty(ref _licenseDocumentation, value); }
        public bool LicenseAppointments { get => _licenseAppointments; set => SetProperty(ref _licenseAppointments, value); }
        public bool LicenseOrderPartialGroups { get => _licenseOrderPartialGroups; set => SetProperty(ref _licenseOrderPartialGroups, value); }
        #endregion

        #region PROPERTIES: session, info panel, sync, offline mode
        private Staff _loggedInStaff;
        private string _profil, _versionString, _activeOrder;
        private OrderModel _activeOrderModel;
        private DateTime? _lastSyncDateTime, _offlineModeSetAutomTime;
        private bool _syncIsBusy, _offlineModeIsChecked, _loadingViewIsVisible, _nfcIsAvailable, _deviceIsListening, _messageReceivedIsBusy;
        /// <summary>
        /// Green until UpdateOfflineMode sets the colour from the offline mode and the network
        /// state.
        /// </summary>
        private Color _connectionBadgeColor = Color.Green;

        public Staff LoggedInStaff { get => _loggedInStaff; set => SetProperty(ref _loggedInStaff, value); }
        public string Profil { get => _profil; set => SetProperty(ref _profil, value); }
        public string VersionString { get => _versionString; set => SetProperty(ref _versionString, value); }
        /// <summary>
        /// "number: name" of the active order, as the title bar shows it.
        /// </summary>
        public string ActiveOrder { get => _activeOrder; set => SetProperty(ref _activeOrder, value); }
        public OrderModel ActiveOrderModel { get => _activeOrderModel; set => SetProperty(ref _activeOrderModel, value); }
        public DateTime? LastSyncDateTime { get => _lastSyncDateTime; set => SetProperty(ref _lastSyncDateTime, value); }
        /// <summary>
        /// The last sync as the sync timer records it; the view shows it when it appears again.
        /// </summary>
        public DateTime? LastSyncDateTimeNoUI { get; set; }
        public bool SyncIsBusy { get => _syncIsBusy; set => SetProperty(ref _syncIsBusy, value); }
        /// <summary>
        /// Created by StartSyncTimerTasks and set back to null by StopSyncTimer.
        /// </summary>
        public Timer SyncTimer { get; private set; }
        public bool OfflineModeIsChecked { get => _offlineModeIsChecked; set => SetProperty(ref _offlineModeIsChecked, value); }
        /// <summary>
        /// Since when the automatic offline mode is on; null while it is off.
        /// </summary>
        public DateTime? OfflineModeSetAutomTime { get => _offlineModeSetAutomTime; set => SetProperty(ref _offlineModeSetAutomTime, value); }
        public Color ConnectionBadgeColor { get => _connectionBadgeColor; set => SetProperty(ref _connectionBadgeColor, value); }
        public bool LoadingViewIsVisible { get => _loadingViewIsVisible; set => SetProperty(ref _loadingViewIsVisible, value); }
        public bool NfcIsAvailable { get => _nfcIsAvailable; set => SetProperty(ref _nfcIsAvailable, value); }
        public bool DeviceIsListening { get => _deviceIsListening; set => SetProperty(ref _deviceIsListening, value); }
        public bool MessageReceivedIsBusy { get => _messageReceivedIsBusy; set => SetProperty(ref _messageReceivedIsBusy, value); }
        #endregion

        #region PROPERTIES: tabs
        private int _selectedMainTabIndex, _selectedOverviewTabIndex;
        private TabItemCollection _overViewTabItemCollection;
        private bool _overViewTabItemCollIsInitialized;

        public int SelectedMainTabIndex { get => _selectedMainTabIndex; set => SetProperty(ref _selectedMainTabIndex, value); }
        public int SelectedOverviewTabIndex { get => _selectedOverviewTabIndex; set => SetProperty(ref _selectedOverviewTabIndex, value); }
        /// <summary>
        /// The overview's top tabs, in the order of App's tab indices; MainView gives each its
        /// content when it is first selected.
        /// </summary>
        public TabItemCollection OverViewTabItemCollection { get => _overViewTabItemCollection; set => SetProperty(ref _overViewTabItemCollection, value); }
        /// <summary>
        /// InitializeAsync sets this false before replacing the tab collection and true after it,
        /// so a view can tell when the tabs are ready.
        /// </summary>
        public bool OverViewTabItemCollIsInitialized { get => _overViewTabItemCollIsInitialized; set => SetProperty(ref _overViewTabItemCollIsInitialized, value); }
        #endregion

        #region PROPERTIES: orders
        private ObservableCollection<OrderModel> _orders = new ObservableCollection<OrderModel>();
        private ObservableCollection<OrderModel> _templateOrders = new ObservableCollection<OrderModel>();
        private ObservableCollection<FilterItem> _orderFilters, _orderSubTypeFilters, _orderSortChoices;
        private FilterItem _selectedOrderFilter, _selectedOrderSubTypeFilter, _selectedOrderSortChoice;
        private string _searchedOrdersText, _searchedOrderTemplateText, _ordersFilterButtonName, _ordersSubTypeFilterButtonName, _ordersSortChoiceButtonName;
        private bool _ordersFilterPickerIsOpen, _ordersSubTypeFilterPickerIsOpen, _ordersSortChoicePickerIsOpen;
        private OrderModel _selectedOrderListItem, _orderForDetails, _orderForContacting;
        private ObservableCollection<AddressComObjectModel> _orderComObjects = new ObservableCollection<AddressComObjectModel>();
        private ObservableCollection<MemberModel> _orderMembers = new ObservableCollection<MemberModel>();

        public ObservableCollection<OrderModel> Orders { get => _orders; set => SetProperty(ref _orders, value); }
        public ObservableCollection<OrderModel> TemplateOrders { get => _templateOrders; set => SetProperty(ref _templateOrders, value); }
        public ObservableCollection<FilterItem> OrderFilters { get => _orderFilters; set => SetProperty(ref _orderFilters, value); }
        public ObservableCollection<FilterItem> OrderSubTypeFilters { get => _orderSubTypeFilters; set => SetProperty(ref _orderSubTypeFilters, value); }
        public ObservableCollection<FilterItem> OrderSortChoices { get => _orderSortChoices; set => SetProperty(ref _orderSortChoices, value); }
        public FilterItem SelectedOrderFilter { get => _selectedOrderFilter; set => SetProperty(ref _selectedOrderFilter, value); }
        public FilterItem SelectedOrderSubTypeFilter { get => _selectedOrderSubTypeFilter; set => SetProperty(ref _selectedOrderSubTypeFilter, value); }
        public FilterItem SelectedOrderSortChoice { get => _selectedOrderSortChoice; set => SetProperty(ref _selectedOrderSortChoice, value); }
        public string SearchedOrdersText { get => _searchedOrdersText; set => SetProperty(ref _searchedOrdersText, value); }
        /// <summary>
        /// Setting the text filters the templates at once, on every change of the search box.
        /// </summary>
        public string SearchedOrderTemplateText { get => _searchedOrderTemplateText; set { SetProperty(ref _searchedOrderTemplateText, value); SearchTemplateOrders(); } }
        public string OrdersFilterButtonName { get => _ordersFilterButtonName; set => SetProperty(ref _ordersFilterButtonName, value); }
        public string OrdersSubTypeFilterButtonName { get => _ordersSubTypeFilterButtonName; set => SetProperty(ref _ordersSubTypeFilterButtonName, value); }
        public string OrdersSortChoiceButtonName { get => _ordersSortChoiceButtonName; set => SetProperty(ref _ordersSortChoiceButtonName, value); }
        public bool OrdersFilterPickerIsOpen { get => _ordersFilterPickerIsOpen; set => SetProperty(ref _ordersFilterPickerIsOpen, value); }
        public bool OrdersSubTypeFilterPickerIsOpen { get => _ordersSubTypeFilterPickerIsOpen; set => SetProperty(ref _ordersSubTypeFilterPickerIsOpen, value); }
        public bool OrdersSortChoicePickerIsOpen { get => _ordersSortChoicePickerIsOpen; set => SetProperty(ref _ordersSortChoicePickerIsOpen, value); }
        public OrderModel SelectedOrderListItem { get => _selectedOrderListItem; set => SetProperty(ref _selectedOrderListItem, value); }
        public OrderModel OrderForDetails { get => _orderForDetails; set => SetProperty(ref _orderForDetails, value); }
        public OrderModel OrderForContacting { get => _orderForContacting; set => SetProperty(ref _orderForContacting, value); }
        public ObservableCollection<AddressComObjectModel> OrderComObjects { get => _orderComObjects; set => SetProperty(ref _orderComObjects, value); }
        public ObservableCollection<MemberModel> OrderMembers { get => _orderMembers; set => SetProperty(ref _orderMembers, value); }
        /// <summary>
        /// Label of the order's info field in the detail overlay.
        /// </summary>
        public string InfoFieldName => "Info";
        #endregion

        #region PROPERTIES: dashboard, bookings, day begin and end
        private ObservableCollection<WageModel> _wages = new ObservableCollection<WageModel>();
        private WageModel _selectedWageListItem;
        private DateTime _calendarSelectedDate = DateTime.Today;
        /// <summary>
        /// The dashboard's booking list starts as list view and extended; InitializeAsync then
        /// applies the saved view choice.
        /// </summary>
        private bool _dashboardWageViewIsGrid, _dashboardWageViewIsList = true, _wagesFrameIsExtended = true, _wageFrameExtensionSymbolIsVisible = true;
        private bool _showBeginEndButtonGrid, _beginDayButtonIsVisible, _endDayButtonIsVisible, _pauseButtonIsVisible, _beginDayButtonEnabled = true, _endDayButtonEnabled, _pauseButtonEnabled;
        private bool _dayBeginOrEndIsBusy, _pauseIsBusy, _isWageOnAppointment, _orderPartialGroupDetailViewIsVisible;
        private bool? _startPause;
        /// <summary>
        /// A pause can be started until UpdateDayButtons finds a running pause booking.
        /// </summary>
        private string _pauseButtonText = pauseStartText;
        private string _staffDayHours, _staffDayTargetHours, _staffDayDifference;
        private Color _staffDayDifferenceColor = Color.Black;
        private bool _staffDayIsProofed;
        private ObservableCollection<DateTime> _proofedDays = new ObservableCollection<DateTime>();

        public ObservableCollection<WageModel> Wages { get => _wages; set => SetProperty(ref _wages, value); }
        public WageModel SelectedWageListItem { get => _selectedWageListItem; set => SetProperty(ref _selectedWageListItem, value); }
        /// <summary>
        /// The day the dashboard and the wage account show.
        /// </summary>
        public DateTime CalendarSelectedDate
        {
            get => _calendarSelectedDate;
            set
            {
                // SetProperty reports true only for a changed value, and the value is cut to its
                // date, so a new time on the same day raises none of the derived changes below.
                if (SetProperty(ref _calendarSelectedDate, value.Date))
                {
                    OnPropertyChanged(nameof(SelectDateButtonName));
                    OnPropertyChanged(nameof(GoForthCalendarSelectedDayButtonIsEnabled));
                    OnPropertyChanged(nameof(GoBackCalendarSelectedDayButtonIsEnabled));
                }
            }
        }
        /// <summary>
        /// Short German weekday followed by day, month and year.
        /// </summary>
        public string SelectDateButtonName => CalendarSelectedDate.ToString("ddd dd.MM.yyyy", german);
        /// <summary>
        /// Forward is offered only for days before today; ChangeCalendarSelectedDate also caps
        /// later dates at today.
        /// </summary>
        public bool GoForthCalendarSelectedDayButtonIsEnabled => CalendarSelectedDate < DateTime.Today;
        public bool GoBackCalendarSelectedDayButtonIsEnabled => true;
        /// <summary>
        /// The icon depends on this flag, so its change is raised here as well.
        /// </summary>
        public bool DashboardWageViewIsGrid { get => _dashboardWageViewIsGrid; set { SetProperty(ref _dashboardWageViewIsGrid, value); OnPropertyChanged(nameof(ChangeDashboardWageViewIcon)); } }
        public bool DashboardWageViewIsList { get => _dashboardWageViewIsList; set => SetProperty(ref _dashboardWageViewIsList, value); }
        /// <summary>
        /// One glyph while the grid is shown, the other while the list is.
        /// </summary>
        public string ChangeDashboardWageViewIcon => DashboardWageViewIsGrid ? "\uf03a" : "\uf00a";
        public bool WagesFrameIsExtended { get => _wagesFrameIsExtended; set { SetProperty(ref _wagesFrameIsExtended, value); OnPropertyChanged(nameof(WagesFrameExtensionSymbol)); } }
        /// <summary>
        /// One glyph while the booking frame is extended, the other while it is collapsed.
        /// </summary>
        public string WagesFrameExtensionSymbol => WagesFrameIsExtended ? "\uf077" : "\uf078";
        public bool WageFrameExtensionSymbolIsVisible { get => _wageFrameExtensionSymbolIsVisible; set => SetProperty(ref _wageFrameExtensionSymbolIsVisible, value); }
        public bool ShowBeginEndButtonGrid { get => _showBeginEndButtonGrid; set => SetProperty(ref _showBeginEndButtonGrid, value); }
        public bool BeginDayButtonIsVisible { get => _beginDayButtonIsVisible; set => SetProperty(ref _beginDayButtonIsVisible, value); }
        public bool EndDayButtonIsVisible { get => _endDayButtonIsVisible; set => SetProperty(ref _endDayButtonIsVisible, value); }
        public bool PauseButtonIsVisible { get => _pauseButtonIsVisible; set => SetProperty(ref _pauseButtonIsVisible, value); }
        public bool BeginDayButtonEnabled { get => _beginDayButtonEnabled; set => SetProperty(ref _beginDayButtonEnabled, value); }
        public bool EndDayButtonEnabled { get => _endDayButtonEnabled; set => SetProperty(ref _endDayButtonEnabled, value); }
        public bool PauseButtonEnabled { get => _pauseButtonEnabled; set => SetProperty(ref _pauseButtonEnabled, value); }
        public string PauseButtonText { get => _pauseButtonText; set => SetProperty(ref _pauseButtonText, value); }
        public bool DayBeginOrEndIsBusy { get => _dayBeginOrEndIsBusy; set => SetProperty(ref _dayBeginOrEndIsBusy, value); }
        public bool PauseIsBusy { get => _pauseIsBusy; set => SetProperty(ref _pauseIsBusy, value); }
        /// <summary>
        /// true: the pause path starts a pause; false: it ends one; null: neither runs.
        /// </summary>
        public bool? StartPause { get => _startPause; set => SetProperty(ref _startPause, value); }
        /// <summary>
        /// A booking started now is linked to the selected appointment.
        /// </summary>
        public bool IsWageOnAppointment { get => _isWageOnAppointment; set => SetProperty(ref _isWageOnAppointment, value); }
        public bool OrderPartialGroupDetailViewIsVisible { get => _orderPartialGroupDetailViewIsVisible; set => SetProperty(ref _orderPartialGroupDetailViewIsVisible, value); }
        public string StaffDayHours { get => _staffDayHours; set => SetProperty(ref _staffDayHours, value); }
        public string StaffDayTargetHours { get => _staffDayTargetHours; set => SetProperty(ref _staffDayTargetHours, value); }
        public string StaffDayDifference { get => _staffDayDifference; set => SetProperty(ref _staffDayDifference, value); }
        public Color StaffDayDifferenceColor { get => _staffDayDifferenceColor; set => SetProperty(ref _staffDayDifferenceColor, value); }
        public bool StaffDayIsProofed { get => _staffDayIsProofed; set => SetProperty(ref _staffDayIsProofed, value); }
        /// <summary>
        /// Days already proofed; the calendar offers them no more.
        /// </summary>
        public ObservableCollection<DateTime> ProofedDays { get => _proofedDays; set => SetProperty(ref _proofedDays, value); }
        #endregion

        #region PROPERTIES: team
        private TeamModel _activeTeam;
        private ObservableCollection<StaffModel> _teamMembersForPicker = new ObservableCollection<StaffModel>();
        private ObservableCollection<StaffModel> _teamMembersForSelection = new ObservableCollection<StaffModel>();
        private List<StaffModel> AllTeamMembersForSelection = new List<StaffModel>();
        private List<StaffModel> _selectedTeamMembersForBooking = new List<StaffModel>();
        private StaffModel _selectedTeamMember;
        private bool _teamMemberButtonIsVisible, _teamLeaderIsSelected, _teamMemberPickerIsOpen, _isDayBeginBookingForTeam, _isDayEndBookingForTeam;
        private string _teamSelectionModeText, _searchedTeamMembersText;

        public TeamModel ActiveTeam { get => _activeTeam; set => SetProperty(ref _activeTeam, value); }
        public ObservableCollection<StaffModel> TeamMembersForPicker { get => _teamMembersForPicker; set => SetProperty(ref _teamMembersForPicker, value); }
        public ObservableCollection<StaffModel> TeamMembersForSelection { get => _teamMembersForSelection; set => SetProperty(ref _teamMembersForSelection, value); }
        public List<StaffModel> SelectedTeamMembersForBooking { get => _selectedTeamMembersForBooking; set => SetProperty(ref _selectedTeamMembersForBooking, value); }
        public StaffModel SelectedTeamMember { get => _selectedTeamMember; set => SetProperty(ref _selectedTeamMember, value); }
        public bool TeamMemberButtonIsVisible { get => _teamMemberButtonIsVisible; set => SetProperty(ref _teamMemberButtonIsVisible, value); }
        /// <summary>
        /// The team leader books for the team; otherwise bookings are for the selected member.
        /// </summary>
        public bool TeamLeaderIsSelected { get => _teamLeaderIsSelected; set => SetProperty(ref _teamLeaderIsSelected, value); }
        public bool TeamMemberPickerIsOpen { get => _teamMemberPickerIsOpen; set => SetProperty(ref _teamMemberPickerIsOpen, value); }
        public bool IsDayBeginBookingForTeam { get => _isDayBeginBookingForTeam; set => SetProperty(ref _isDayBeginBookingForTeam, value); }
        public bool IsDayEndBookingForTeam { get => _isDayEndBookingForTeam; set => SetProperty(ref _isDayEndBookingForTeam, value); }
        public string TeamSelectionModeText { get => _teamSelectionModeText; set => SetProperty(ref _teamSelectionModeText, value); }
        public string SearchedTeamMembersText { get => _searchedTeamMembersText; set { SetProperty(ref _searchedTeamMembersText, value); SearchTeamMembers(); } }
        /// <summary>
        /// These three are derived from TeamMembersForSelection;
        /// ExecuteTeamMemberCheckboxClickedCommand raises their changes after each selection
        /// change.
        /// </summary>
        public bool SelectAllTeamMembersButtonIsEnabled => TeamMembersForSelection.Any(i => !i.IsSelectedForTeamBooking);
        public bool SelectNoTeamMembersButtonIsEnabled => TeamMembersForSelection.Any(i => i.IsSelectedForTeamBooking);
        /// <summary>
        /// Shows the count of members selected, e.g. three ticked members give "Übernehmen (3)".
        /// </summary>
        public string SetTeamMembersButtonText => $"Übernehmen ({SelectedTeamMembersForBooking.Count})";
        #endregion

        #region PROPERTIES: wage account
        private ObservableCollection<StaffWageAccount> _staffWageAccounts = new ObservableCollection<StaffWageAccount>();
        private ObservableCollection<StaffDayModel> _staffDaysMonthView = new ObservableCollection<StaffDayModel>();
        private ObservableCollection<WageModel> _wagesStaffDayDetailView = new ObservableCollection<WageModel>();
        private bool _staffWageAccountGridIsVisible, _wageAccountSumIsSelected = true;
        private string _staffWageAccountHeader, _staffDaysDetailViewHeader, _staffMonthHours, _staffMonthTargetHours, _staffMonthDifference;
        private Color _staffMonthDifferenceColor = Color.Black;
        /// <summary>
        /// First day of the shown month; ExecuteSwitchMonthWageAccountMonthView switches it between
        /// the current and the previous month only.
        /// </summary>
        private DateTime _shownMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);

        public ObservableCollection<StaffWageAccount> StaffWageAccounts { get => _staffWageAccounts; set => SetProperty(ref _staffWageAccounts, value); }
        public bool StaffWageAccountGridIsVisible { get => _staffWageAccountGridIsVisible; set => SetProperty(ref _staffWageAccountGridIsVisible, value); }
        public string StaffWageAccountHeader { get => _staffWageAccountHeader; set => SetProperty(ref _staffWageAccountHeader, value); }
        public bool WageAccountSumIsSelected
        {
            get => _wageAccountSumIsSelected;
            set
            {
                // The month flag, the button text and the title are all derived from this one
                // value, so all three changes are raised with it.
                SetProperty(ref _wageAccountSumIsSelected, value);
                OnPropertyChanged(nameof(WageAccountMonthIsSelected));
                OnPropertyChanged(nameof(ChangeWageAccountViewButtonText));
                OnPropertyChanged(nameof(WageAccountViewTitle));
            }
        }
        public bool WageAccountMonthIsSelected => !WageAccountSumIsSelected;
        public string ChangeWageAccountViewButtonText => WageAccountSumIsSelected ? "Monatsübersicht" : "Zeitkonten";
        public string WageAccountViewTitle => WageAccountSumIsSelected ? "Zeitkonten" : "Monatsübersicht";
        public ObservableCollection<StaffDayModel> StaffDaysMonthView { get => _staffDaysMonthView; set => SetProperty(ref _staffDaysMonthView, value); }
        /// <summary>
        /// Month name and year in German for the shown month.
        /// </summary>
        public string CurrentMonthLabel => _shownMonth.ToString("MMMM yyyy", german);
        /// <summary>
        /// Shows the other month: back to the previous while the current is shown, else forward.
        /// </summary>
        public string SwitchMonthIcon => _shownMonth.Month == DateTime.Today.Month && _shownMonth.Year == DateTime.Today.Year ? "\uf053" : "\uf054";
        public string StaffMonthHours { get => _staffMonthHours; set => SetProperty(ref _staffMonthHours, value); }
        public string StaffMonthTargetHours { get => _staffMonthTargetHours; set => SetProperty(ref _staffMonthTargetHours, value); }
        public string StaffMonthDifference { get => _staffMonthDifference; set => SetProperty(ref _staffMonthDifference, value); }
        public Color StaffMonthDifferenceColor { get => _staffMonthDifferenceColor; set => SetProperty(ref _staffMonthDifferenceColor, value); }
        public ObservableCollection<WageModel> WagesStaffDayDetailView { get => _wagesStaffDayDetailView; set => SetProperty(ref _wagesStaffDayDetailView, value); }
        public string StaffDaysDetailViewHeader { get => _staffDaysDetailViewHeader; set => SetProperty(ref _staffDaysDetailViewHeader, value); }
        #endregion

        #region PROPERTIES: appointments and calendar
        private ObservableCollection<AppointmentModel> _appointments = new ObservableCollection<AppointmentModel>();
        private ObservableCollection<FilterItem> _appointmentFilters, _appointmentsSortChoices;
        private FilterItem _selectedAppointmentFilter, _selectedAppointmentsSortChoice;
        private ObservableCollection<StaffModel> _appointmentStaffFilters = new ObservableCollection<StaffModel>();
        private StaffModel _selectedAppointmentStaffFilter;
        private ObservableCollection<AppointmentState> _appointmentStateFilters = new ObservableCollection<AppointmentState>();
        private AppointmentState _selectedAppointmentStateFilter;
        private ObservableCollection<AppointmentType> _appointmentTypes = new ObservableCollection<AppointmentType>();
        private AppointmentType _selectedAppointmentTypeFilter;
        private string _searchedAppointmentsText;
        private bool _appointmentFiltersVisible = true, _appointmentsFilterPickerIsOpenScheduler, _appointmentsStaffFilterPickerIsOpen, _appointmentsStateFilterPickerIsOpen,
            _appointmentsTypeFilterPickerIsOpen, _appointmentsSortChoicePickerIsOpen, _appointmentStatePickerIsOpen, _appointmentStaffPickerIsOpen;
        private AppointmentModel _selectedAppointmentListItem, _selectedCalendarAppointment;
        private ObservableCollection<AppointmentState> _appointmentStates = new ObservableCollection<AppointmentState>();
        private ObservableCollection<StaffModel> _appointmentStaffs = new ObservableCollection<StaffModel>();
        private AppointmentState _selectedAppointmentState;
        private StaffModel _selectedAppointmentStaff;
        private OrderModel _orderFromAppointment;
        private CalendarEventCollection _calendarInlineEvents = new CalendarEventCollection();
        private ObservableCollection<AppointmentModel> _calendarAppointments = new ObservableCollection<AppointmentModel>();
        private DateTime _calendarTabViewSelectedDate = DateTime.Today;

        public ObservableCollection<AppointmentModel> Appointments { get => _appointments; set => SetProperty(ref _appointments, value); }
        public ObservableCollection<FilterItem> AppointmentFilters { get => _appointmentFilters; set => SetProperty(ref _appointmentFilters, value); }
        public FilterItem SelectedAppointmentFilter { get => _selectedAppointmentFilter; set { SetProperty(ref _selectedAppointmentFilter, value); OnPropertyChanged(nameof(AppointmentsFilterButtonName)); } }
        /// <summary>
        /// Null while no filter is chosen; the setter above raises its change with every new
        /// filter.
        /// </summary>
        public string AppointmentsFilterButtonName => SelectedAppointmentFilter?.Name;
        public ObservableCollection<FilterItem> AppointmentsSortChoices { get => _appointmentsSortChoices; set => SetProperty(ref _appointmentsSortChoices, value); }
        public FilterItem SelectedAppointmentsSortChoice { get => _selectedAppointmentsSortChoice; set => SetProperty(ref _selectedAppointmentsSortChoice, value); }
        public ObservableCollection<StaffModel> AppointmentStaffFilters { get => _appointmentStaffFilters; set => SetProperty(ref _appointmentStaffFilters, value); }
        public StaffModel SelectedAppointmentStaffFilter { get => _selectedAppointmentStaffFilter; set => SetProperty(ref _selectedAppointmentStaffFilter, value); }
        public ObservableCollection<AppointmentState> AppointmentStateFilters { get => _appointmentStateFilters; set => SetProperty(ref _appointmentStateFilters, value); }
        public AppointmentState SelectedAppointmentStateFilter { get => _selectedAppointmentStateFilter; set => SetProperty(ref _selectedAppointmentStateFilter, value); }
        public ObservableCollection<AppointmentType> AppointmentTypes { get => _appointmentTypes; set => SetProperty(ref _appointmentTypes, value); }
        public AppointmentType SelectedAppointmentTypeFilter { get => _selectedAppointmentTypeFilter; set => SetProperty(ref _selectedAppointmentTypeFilter, value); }
        public string SearchedAppointmentsText { get => _searchedAppointmentsText; set => SetProperty(ref _searchedAppointmentsText, value); }
        public bool AppointmentFiltersVisible { get => _appointmentFiltersVisible; set => SetProperty(ref _appointmentFiltersVisible, value); }
        public bool AppointmentsFilterPickerIsOpenScheduler { get => _appointmentsFilterPickerIsOpenScheduler; set => SetProperty(ref _appointmentsFilterPickerIsOpenScheduler, value); }
        public bool AppointmentsStaffFilterPickerIsOpen { get => _appointmentsStaffFilterPickerIsOpen; set => SetProperty(ref _appointmentsStaffFilterPickerIsOpen, value); }
        public bool AppointmentsStateFilterPickerIsOpen { get => _appointmentsStateFilterPickerIsOpen; set => SetProperty(ref _appointmentsStateFilterPickerIsOpen, value); }
        public bool AppointmentsTypeFilterPickerIsOpen { get => _appointmentsTypeFilterPickerIsOpen; set => SetProperty(ref _appointmentsTypeFilterPickerIsOpen, value); }
        public bool AppointmentsSortChoicePickerIsOpen { get => _appointmentsSortChoicePickerIsOpen; set => SetProperty(ref _appointmentsSortChoicePickerIsOpen, value); }
        public AppointmentModel SelectedAppointmentListItem { get => _selectedAppointmentListItem; set => SetProperty(ref _selectedAppointmentListItem, value); }
        public ObservableCollection<AppointmentState> AppointmentStates { get => _appointmentStates; set => SetProperty(ref _appointmentStates, value); }
        public ObservableCollection<StaffModel> AppointmentStaffs { get => _appointmentStaffs; set => SetProperty(ref _appointmentStaffs, value); }
        /// <summary>
        /// Saved only while the state picker is open, so ShowAppointmentDetails can preset the
        /// state without writing it. The save runs unawaited and then refreshes the list; it needs
        /// SelectedAppointmentListItem to be set.
        /// </summary>
        public AppointmentState SelectedAppointmentState { get => _selectedAppointmentState; set { if (SetProperty(ref _selectedAppointmentState, value) && AppointmentStatePickerIsOpen) _ = SaveAppointmentChange(_appointmentDataService.SetAppointmentState(SelectedAppointmentListItem.Id, value.GarrilixId)); } }
        /// <summary>
        /// Same rule as the state: a change is saved only while the staff picker is open. The
        /// button name is raised in every case because it shows the selected staff member.
        /// </summary>
        public StaffModel SelectedAppointmentStaff { get => _selectedAppointmentStaff; set { if (SetProperty(ref _selectedAppointmentStaff, value) && AppointmentStaffPickerIsOpen) _ = SaveAppointmentChange(_appointmentDataService.SetAppointmentStaff(SelectedAppointmentListItem.Id, value.GarrilixId)); OnPropertyChanged(nameof(SelectedAppointmentStaffButtonName)); } }
        public string SelectedAppointmentStaffButtonName => SelectedAppointmentStaff?.Name;
        public bool AppointmentStatePickerIsOpen { get => _appointmentStatePickerIsOpen; set => SetProperty(ref _appointmentStatePickerIsOpen, value); }
        public bool AppointmentStaffPickerIsOpen { get => _appointmentStaffPickerIsOpen; set => SetProperty(ref _appointmentStaffPickerIsOpen, value); }
        public OrderModel OrderFromAppointment { get => _orderFromAppointment; set => SetProperty(ref _orderFromAppointment, value); }
        public CalendarEventCollection CalendarInlineEvents { get => _calendarInlineEvents; set => SetProperty(ref _calendarInlineEvents, value); }
        public ObservableCollection<AppointmentModel> CalendarAppointments { get => _calendarAppointments; set => SetProperty(ref _calendarAppointments, value); }
        /// <summary>
        /// Only the date is kept, so a calendar value with a time still matches the day comparisons
        /// in PrepareCalendarAppointments.
        /// </summary>
        public DateTime CalendarTabViewSelectedDate { get => _calendarTabViewSelectedDate; set => SetProperty(ref _calendarTabViewSelectedDate, value.Date); }
        public AppointmentModel SelectedCalendarAppointment { get => _selectedCalendarAppointment; set => SetProperty(ref _selectedCalendarAppointment, value); }
        #endregion

        #region PROPERTIES: recently used items
        private ObservableCollection<RecentlyUsedItemModel> _recentlyUsedItems = new ObservableCollection<RecentlyUsedItemModel>();
        private ObservableCollection<FilterItem> _recentlyUsedItemTypes = new ObservableCollection<FilterItem>();
        private FilterItem _selectedRecentlyUsedItemType;
        private bool _recentlyUsedItemsTypeFilterPickerIsOpen;

        public ObservableCollection<RecentlyUsedItemModel> RecentlyUsedItems { get => _recentlyUsedItems; set => SetProperty(ref _recentlyUsedItems, value); }
        public ObservableCollection<FilterItem> RecentlyUsedItemTypes { get => _recentlyUsedItemTypes; set => SetProperty(ref _recentlyUsedItemTypes, value); }
        public FilterItem SelectedRecentlyUsedItemType { get => _selectedRecentlyUsedItemType; set => SetProperty(ref _selectedRecentlyUsedItemType, value); }
        public bool RecentlyUsedItemsTypeFilterPickerIsOpen { get => _recentlyUsedItemsTypeFilterPickerIsOpen; set => SetProperty(ref _recentlyUsedItemsTypeFilterPickerIsOpen, value); }
        #endregion

        #region COMMANDS
        // main screen, info panel, sync
        public ICommand CenterButtonTappedCommand => new Command(() => ExecuteCenterButtonTappedCommand());
        /// <summary>
        /// true marks a user-started sync, so an unreachable server or an active offline mode is
        /// reported to the user.
        /// </summary>
        public ICommand RefreshAll => new Command(async () => await ExecuteRefreshAll(true));
        public ICommand LogoutCommand => new Command(async () => await ExecuteLogoutCommand());
        public ICommand OfflineModeCheckboxChecked => new Command(() => ExecuteOfflineModeCheckboxChecked());
        /// <summary>
        /// Each navigating command clears the overlay first, so no overlay remains on the main page
        /// when the user comes back.
        /// </summary>
        public ICommand SettingsButtonClickedCommand => new Command(async () => { ClearOverlay(); await _navigationService.NavigateToAsync<SettingsViewModel>(); });
        public ICommand OpenScanButtonClicked => new Command(async () => { ClearOverlay(); await _navigationService.NavigateToAsync<BarcodeScanningViewModel>(); });
        public ICommand ShowOrderDetailsButtonClickedCommand => new Command(async () => await ExecuteShowOrderDetailsButtonClickedCommand());
        public ICommand EditOrderButtonClickedCommand => new Command(() => ExecuteEditOrderButtonClickedCommand());
        public ICommand NavigateToActiveOrderButtonClicked => new Command(async () => await ExecuteNavigateToOrder(ActiveOrderModel));
        /// <summary>
        /// The appointment's order wins over the contact overlay's order; with neither,
        /// ExecuteNavigateToOrder asks for an active order.
        /// </summary>
        public ICommand NavigateToSelectedOrderButtonClicked => new Command(async () => await ExecuteNavigateToOrder(OrderFromAppointment ?? OrderForContacting));
        public ICommand OpenDocumentOrderArchiveCommand => new Command<object>(async (call) => await ExecuteOpenDocumentOrderArchiveCommand(call));

        // actions
        public ICommand NewWageButtonClickedCommand => new Command(async () => { ClearOverlay(); await _navigationService.NavigateToAsync<WagesViewModel>(await _staffDataService.GetStaffByGarrilixIdAsync(GetShownStaffId())); });
        /// <summary>
        /// These actions need an active order; CheckForActiveOrder shows the alert when there is
        /// none.
        /// </summary>
        public ICommand GoToDeliveryNotesViewButtonClicked => new Command(async () => { if (await CheckForActiveOrder()) await _navigationService.NavigateToAsync<MaterialRecordViewModel>(); });
        public ICommand GoToProofOfPerformanceViewButtonClicked => new Command(async () => { if (await CheckForActiveOrder()) await _navigationService.NavigateToAsync<ProofOfPerformanceViewModel>(); });
        public ICommand GoToDocuButtonClicked => new Command(async () => { if (await CheckForActiveOrder()) { ClearOverlay(); await _navigationService.NavigateToAsync<DocuViewModel>(); } });
        public ICommand NavigateToOrderPartialGroupsButtonClicked => new Command(async () => await ExecuteNavigateToOrderPartialGroupsButtonClicked());
        public ICommand NfcScanStaffButtonClicked => new Command(async () => await ExecuteNfcScanStaffButtonClicked());

        // dashboard: day begin, day end, pause, bookings
        public ICommand DayBeginCommand => new Command(async () => await ExecuteDayBeginCommand());
        /// <summary>
        /// false is passed on as the pause choice of the day end.
        /// </summary>
        public ICommand DayEndCommand => new Command(async () => await ExecuteDayEndCommand(false));
        public ICommand PauseCommand => new Command(async () => await ExecutePauseCommand());
        public ICommand SelectAppointmentForBookingCommand => new Command<object>((e) => ExecuteSelectAppointmentForBooking(e));
        public ICommand ShowWageDetailsCommand => new Command<object>(async (e) => await ExecuteShowWageDetailsCommand(e));
        /// <summary>
        /// A command without parameter works on the selected booking.
        /// </summary>
        public ICommand EditWageButtonClickedCommand => new Command<object>(async (wage) => await EditWageButtonClicked(wage ?? SelectedWageListItem));
        /// <summary>
        /// Without a parameter, the selected booking is used.
        /// </summary>
        public ICommand DeleteWageButtonClickedCommand => new Command<object>(async (wage) => await ExecuteDeleteWageButtonClickedCommand((WageModel)wage ?? SelectedWageListItem));
        public ICommand ChangeDashboardWageViewCommand => new Command(async () => await ExecuteChangeDashboardWageViewCommand());
        public ICommand SortWagesCommand => new Command<object>((e) => ExecuteSortWagesCommand(e));
        public ICommand WagesHeaderLabelTappedCommand => new Command(() => WagesFrameIsExtended = !WagesFrameIsExtended);
        /// <summary>
        /// Back one day has no lower bound; forward is capped at today by
        /// ChangeCalendarSelectedDate.
        /// </summary>
        public ICommand GoBackCalendarSelectedDayCommand => new Command(async () => await ChangeCalendarSelectedDate(CalendarSelectedDate.AddDays(-1)));
        public ICommand GoForthCalendarSelectedDayCommand => new Command(async () => await ChangeCalendarSelectedDate(CalendarSelectedDate.AddDays(1)));
        public ICommand CalendarSelectTodayClicked => new Command(async () => await ChangeCalendarSelectedDate(DateTime.Today));
        public ICommand OpenCalendarButtonClickedCommand => new Command(() => ExecuteOpenCalendarButtonClickedCommand());
        /// <summary>
        /// Closing the calendar applies the date it left in CalendarSelectedDate, which clears the
        /// overlay and reloads the bookings and the staff day.
        /// </summary>
        public ICommand CloseCalendarView => new Command(async () => await ChangeCalendarSelectedDate(CalendarSelectedDate));
        /// <summary>
        /// Holding a booking opens the page that adds team members to that booking, with the
        /// booking as its parameter; holding anything else does nothing.
        /// </summary>
        public ICommand ShowAddTeamMembersToWageCommand => new Command<object>(async (e) => { if ((e as Syncfusion.ListView.XForms.ItemHoldingEventArgs)?.ItemData is WageModel wage) await _navigationService.NavigateToAsync<TempTeamViewModel>(wage); });

        // team
        public ICommand TeamMembersSelectionButtonClicked => new Command(() => TeamMemberPickerIsOpen = true);
        public ICommand TeamMemberPickerClosed => new Command(async () => await ExecuteTeamMemberPickerClosed());
        public ICommand TeamLeaderToggled => new Command(async () => await ExecuteTeamLeaderToggled());
        public ICommand TeamMemberCheckboxClickedCommand => new Command(() => ExecuteTeamMemberCheckboxClickedCommand());
        /// <summary>
        /// Tick every or no member in the team selection overlay; the parameter is ignored.
        /// </summary>
        public ICommand SelectAllTeamMembersButtonClicked => new Command<object>((e) => SelectTeamMembers(true));
        public ICommand SelectNoTeamMembersButtonClicked => new Command<object>((e) => SelectTeamMembers(false));
        public ICommand SetTeamMembersButtonClicked => new Command(async () => await ExecuteSetTeamMembersButtonClicked());

        // orders
        public ICommand SearchOrdersCommand => new Command<object>(async (text) => await ExecuteSearchOrdersCommand(text as string));
        public ICommand OrdersFilterButtonClicked => new Command(() => OrdersFilterPickerIsOpen = true);
        public ICommand OrdersSubTypeFilterButtonClicked => new Command(() => OrdersSubTypeFilterPickerIsOpen = true);
        public ICommand OrderSortChoiceButtonClickedCommand => new Command(() => OrdersSortChoicePickerIsOpen = true);
        /// <summary>
        /// All three order pickers close through one handler that saves every choice and reloads
        /// the list.
        /// </summary>
        public ICommand OrderFilterPickerClosedCommand => new Command(async () => await ExecuteOrderPickerClosed());
        public ICommand OrderSubTypeFilterPickerClosedCommand => new Command(async () => await ExecuteOrderPickerClosed());
        public ICommand OrderSortChoicePickerClosedCommand => new Command(async () => await ExecuteOrderPickerClosed());
        public ICommand ShowOrderContextMenuCommand => new Command<object>(async (e) => await ExecuteShowOrderContextMenuCommand(e));
        public ICommand AddOrderButtonClicked => new Command(async () => await ExecuteAddOrderButtonClicked());
        /// <summary>
        /// The tapped template goes to the new-order page; other event arguments pass null.
        /// </summary>
        public ICommand CreateNewOrderFromTemplate => new Command<object>(async (e) => { ClearOverlay(); await _navigationService.NavigateToAsync<NewOrderViewModel>((e as Syncfusion.ListView.XForms.ItemTappedEventArgs)?.ItemData); });
        public ICommand ChangeOrderFavoriteStatusClicked => new Command<object>(async (order) => await ExecuteChangeOrderFavoriteStatusClicked(order as OrderModel));
        public ICommand EditOrderMembersButtonClickedCommand => new Command(async () => { ClearOverlay(); await _navigationService.NavigateToAsync<EditOrderMembersViewModel>(SelectedOrderListItem); });
        public ICommand EstablishContactButtonClicked => new Command<object>(async (comObject) => await ExecuteEstablishContactButtonClicked(comObject as AddressComObjectModel));

        // wage account
        public ICommand WageAccountViewSelectionButtonClicked => new Command(() => WageAccountSumIsSelected = !WageAccountSumIsSelected);
        public ICommand SwitchMonthWageAccountMonthView => new Command(async () => await ExecuteSwitchMonthWageAccountMonthView());
        public ICommand ShowStaffDaysBookingsCommand => new Command<object>(async (e) => await ExecuteShowStaffDaysBookingsCommand(e));

        // appointments
        public ICommand AppointmentsFilterButtonClickedCommand => new Command(() => AppointmentsFilterPickerIsOpenScheduler = true);
        public ICommand AppointmentsStaffFilterButtonClickedCommand => new Command(() => AppointmentsStaffFilterPickerIsOpen = true);
        public ICommand AppointmentsStateFilterButtonClickedCommand => new Command(() => AppointmentsStateFilterPickerIsOpen = true);
        public ICommand AppointmentsTypeFilterButtonClickedCommand => new Command(() => AppointmentsTypeFilterPickerIsOpen = true);
        public ICommand AppointmentsSortChoiceButtonClickedCommand => new Command(() => AppointmentsSortChoicePickerIsOpen = true);
        /// <summary>
        /// All appointment filter and sort pickers share one close handler.
        /// </summary>
        public ICommand AppointmentFilterPickerClosedCommand => new Command(async () => await ExecuteAppointmentPickerClosed());
        public ICommand AppointmentStaffFilterPickerClosedCommand => new Command(async () => await ExecuteAppointmentPickerClosed());
        public ICommand AppointmentStateFilterPickerClosedCommand => new Command(async () => await ExecuteAppointmentPickerClosed());
        public ICommand AppointmentTypeFilterPickerClosedCommand => new Command(async () => await ExecuteAppointmentPickerClosed());
        public ICommand AppointmentsSortChoicePickerClosedCommand => new Command(async () => await ExecuteAppointmentPickerClosed());
        public ICommand SearchAppointmentsCommand => new Command(() => SearchAppointments());
        public ICommand RefreshAppointmentsCommand => new Command(async () => await ExecuteRefreshAppointmentsCommand());
        public ICommand ShowAppointmentContextMenuCommand => new Command<object>(async (e) => await ExecuteShowAppointmentContextMenuCommand(e));
        public ICommand InlineAppointmentTapped => new Command<object>(async (e) => await ExecuteInlineAppointmentTapped(e));
        public ICommand CalendarTabViewDateChanged => new Command<object>((e) => PrepareCalendarAppointments());
        public ICommand EditAppointmentButtonClickedCommand => new Command(async () => { ClearOverlay(); await _navigationService.NavigateToAsync<EditAppointmentViewModel>(SelectedAppointmentListItem); });
        /// <summary>
        /// Deleting asks first; after a yes the overlay closes and the list is read again once the
        /// deletion is done.
        /// </summary>
        public ICommand DeleteAppointmentButtonClickedCommand => new Command(async () => { if (await _messageService.ShowMessage("Löschen", "Termin löschen?", "Ja", "Nein")) { ClearOverlay(); await SaveAppointmentChange(_appointmentDataService.DeleteAppointmentAsync(SelectedAppointmentListItem.Id)); } });
        public ICommand SelectAppointmentStateButtonClicked => new Command(() => AppointmentStatePickerIsOpen = true);
        public ICommand SelectAppointmentStaffButtonClicked => new Command(() => AppointmentStaffPickerIsOpen = true);

        // recently used items
        public ICommand RecentlyUsedItemsTypeFilterClickedCommand => new Command(() => RecentlyUsedItemsTypeFilterPickerIsOpen = true);
        /// <summary>
        /// Closing the type picker reloads the list under the chosen type.
        /// </summary>
        public ICommand RecentlyUsedItemsTypeFilterPickerClosedCommand => new Command(async () => await LoadRecentlyUsedItems());
        public ICommand ShowRecentlyUsedItemContextMenuCommand => new Command<object>(async (e) => await ExecuteShowRecentlyUsedItemContextMenuCommand(e));
        #endregion

        #region INITIALIZE
        /// <summary>
        /// Opens the staff member's database when the app started with a stored login, then reads
        /// the profile settings, the licences, the special orders, the active order and team and
        /// the filters, and builds the overview tabs.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            try
            {
                IsBusy = true;
                // The base initialisation runs first, as the ids and services used below come from
                // it.
                await base.InitializeAsync(navigationData);

                if (string.IsNullOrEmpty(App.DbPath))
                {
                    // The database path is derived from the client id and the login name.
                    await _dbService.InitializeDatabase(_dbService.GetDbPath(_clientId, App.staffLoginName));
                }
                App.isLoggedIn = "true";

                // Removing before adding leaves exactly one handler, even when InitializeAsync
                // runs again on the same instance.
                _syncDataService.LogoutRequest -= SyncDataService_LogoutRequest;
                _syncDataService.LogoutRequest += SyncDataService_LogoutRequest;

                LoggedInStaff = await _staffDataService.GetStaffByGarrilixIdAsync(_garrilixStaffId);
                // Without a local staff record, the name stored at login is shown; the change is
                // raised explicitly for the bound name.
                Name = LoggedInStaff?.Name ?? App.staffName;
                OnPropertyChanged(nameof(Name));
                // The profile name is read only when the staff member has a profile id.
                if (LoggedInStaff?.GarrilixMobileSettingProfileId != null)
                {
                    Profil = (await _mobileProfileDataService.GetMobileSettingProfile((int)LoggedInStaff.GarrilixMobileSettingProfileId))?.Name;
                }

                // Settings come before licences because the loads that LoadLicenses starts read
                // settings such as the default team selection.
                await LoadSettings();
                await LoadLicenses();
                // Filters are restored before anything loads orders or appointments, which read
                // the selected filters.
                InitializeFilters();

                // false: the title bar is filled silently, without the no-active-order alert.
                await CheckForActiveOrder(false);

                // The view choice is stored as text; anything except "False", including an empty
                // or missing value, means the list view.
                DashboardWageViewIsList = App.dashboardWageViewIsList != "False";
                DashboardWageViewIsGrid = !DashboardWageViewIsList;
                CalendarSelectedDate = DateTime.Today;
                // Marks today as loaded so CheckDateChange notices the next change of day.
                loadedDay = DateTime.Today;
                UpdateOfflineMode();

                OverViewTabItemCollIsInitialized = false;
                // CreateOverviewTabs already applies the licence-based visibility, because
                // LoadLicenses ran while the tab collection was still null.
                OverViewTabItemCollection = CreateOverviewTabs();
                OverViewTabItemCollIsInitialized = true;

                // The login's first sync is done: from now on a failed connection check switches to
                // the automatic offline mode.
                App.isFirstStart = false;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, filePath, nameof(InitializeAsync));
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Reads the licences again (after a login, a start or a sync that changed them) and shows
        /// or hides what they unlock.
        /// </summary>
        public async Task LoadLicenses()
        {
            // Fills App's licence strings that are read below.
            await _licenseDataService.InitializeLicenses();

            // Each licence string is turned into a flag by the base class's string-to-bool
            // converter.
            LicenseWage = ToBool(App.LicenseWage);
            LicenseWageOrder = ToBool(App.LicenseWageOrder);
            LicenseWagePersonal = ToBool(App.LicenseWagePersonal);
            LicenseDeliveryNote = ToBool(App.LicenseDeliveryNote);
            LicenseProofOfPerformance = ToBool(App.LicenseProofOfPerformance);
            LicenseDocumentation = ToBool(App.LicenseDocumentation);
            LicenseAppointments = ToBool(App.LicenseAppointments);
            LicenseOrderPartialGroups = ToBool(App.LicenseOrderPartialGroups);

            // The type list is rebuilt and its first entry selected on every licence load.
            RecentlyUsedItemTypes = FilterItem.InitializeRecentlyUsedItemsTypeFilterCollection();
            SelectedRecentlyUsedItemType = RecentlyUsedItemTypes.FirstOrDefault();

            // Null during the first InitializeAsync, since the tabs are built afterwards; after a
            // sync the existing tabs are shown or hidden here.
            if (OverViewTabItemCollection != null)
            {
                SetOverviewTabVisibility(OverViewTabItemCollection);
            }

            // The special order ids and the team depend on the licences: LoadTeam loads a team
            // only with the wage licence.
            await RefreshDayBeginAndEndOrder();
            await LoadTeam();

            // What the licences unlock on the shown dashboard.
            if (IsTabLoaded(App.OverviewDashboardTabIndex))
            {
                // Only when the dashboard tab already has content; otherwise the data loads when
                // the tab is first shown.
                if (LicenseWage)
                    await LoadWages();
                if (LicenseWagePersonal)
                    await UpdateStaffDay(false);
                if (LicenseAppointments)
                    await LoadAppointments();
            }
        }

        private bool ToBool(string value)
        {
            // The converter returns an object, which is cast to bool.
            return (bool)_string2boolConverter.Convert(value, null, null, null);
        }

        /// <summary>
        /// The settings of the staff member's mobile profile.
        /// </summary>
        private async Task LoadSettings()
        {
            // Each boolean setting is read as text and converted; a setting missing from the
            // profile reads as an empty string first.
            settingAllTeamMembersSelectedByDefault = await GetBoolSetting(SysMobileSettingEnum.AllTeamMembersSelectedByDefault);
            settingAllowBookingOnCompletedOrders = await GetBoolSetting(SysMobileSettingEnum.AllowBookingOnCompletedOrders);
            settingCheckBoxAfterEffort = await GetBoolSetting(SysMobileSettingEnum.CheckBoxAfterEffort);
            settingCheckBoxBillable = await GetBoolSetting(SysMobileSettingEnum.CheckBoxBillable);
            settingCreateOrders = await GetBoolSetting(SysMobileSettingEnum.CreateOrders);
            settingDayBeginOrderOption = await GetBoolSetting(SysMobileSettingEnum.DayBeginOrderOption);
            settingDeleteAppointment = await GetBoolSetting(SysMobileSettingEnum.DeleteAppointment);
            settingEditAppointment = await GetBoolSetting(SysMobileSettingEnum.EditAppointment);
            settingDeleteWage = await GetBoolSetting(SysMobileSettingEnum.DeleteWage);
            settingEditWages = await GetBoolSetting(SysMobileSettingEnum.EditWages);
            settingDisplayOrderPartialGroup = await GetBoolSetting(SysMobileSettingEnum.DisplayOrderPartialGroup);
            settingEditForeignWagesCreatedByForeignUsers = await GetBoolSetting(SysMobileSettingEnum.EditForeignWagesCreatedByForeignUsers);
            settingEnableTempTeams = await GetBoolSetting(SysMobileSettingEnum.EnableTempTeams);
            settingFieldBilling = await GetBoolSetting(SysMobileSettingEnum.FieldBilling);
            settingFieldDescription = await GetBoolSetting(SysMobileSettingEnum.FieldDescription);
            settingFieldDescriptionOrder = await GetBoolSetting(SysMobileSettingEnum.FieldDescriptionOrder);
            settingFieldInfo = await GetBoolSetting(SysMobileSettingEnum.FieldInfo);
            settingFieldInfoBilling = await GetBoolSetting(SysMobileSettingEnum.FieldInfoBilling);
            settingHideStaffMonthOverview = await GetBoolSetting(SysMobileSettingEnum.HideStaffMonthOverview);

            // Text settings; a missing one is an empty string, never null, because GetSetting
            // replaces null.
            settingDMSCall1 = await GetSetting(SysMobileSettingEnum.DMSCall1);
            settingDMSCall2 = await GetSetting(SysMobileSettingEnum.DMSCall2);
            settingDMSCall3 = await GetSetting(SysMobileSettingEnum.DMSCall3);
            settingDMSCallName1 = await GetSetting(SysMobileSettingEnum.DMSCallName1);
            settingDMSCallName2 = await GetSetting(SysMobileSettingEnum.DMSCallName2);
            settingDMSCallName3 = await GetSetting(SysMobileSettingEnum.DMSCallName3);
            settingFieldDescriptionName = await GetSetting(SysMobileSettingEnum.FieldNameDescription);
            settingFieldDescriptionOrderName = await GetSetting(SysMobileSettingEnum.FieldNameDescriptionOrder);
            settingFieldInfoName = await GetSetting(SysMobileSettingEnum.FieldNameInfo);
            settingFieldInfoOrderName = await GetSetting(SysMobileSettingEnum.FieldNameInfoOrder);
            settingOrderPartialGroupName = await GetSetting(SysMobileSettingEnum.OrderPartialGroupName);
            settingWageGroup1Name = await GetSetting(SysMobileSettingEnum.WageGroup1Name);
            settingWageGroup2Name = await GetSetting(SysMobileSettingEnum.WageGroup2Name);
            settingWageGroup3Name = await GetSetting(SysMobileSettingEnum.WageGroup3Name);
            settingWageTypeVisible = await GetSetting(SysMobileSettingEnum.WageTypeVisible);

            // TryParse leaves 0 on failure: an empty setting gives 0, "7" gives 7.
            int.TryParse(await GetSetting(SysMobileSettingEnum.EditAmountDaysInPast), out int daysInPast);
            settingEditAmountDaysInPast = daysInPast;
            // The staff member's default wage type, read from the wage types rather than from the
            // profile.
            settingWageTypeDefault = await _wageTypeDataService.GetWageTypeIdDefault(_garrilixStaffId);

            // The rounding settings go to TimeRounding's static fields, shared with every place
            // that rounds booking times.
            int.TryParse(await GetSetting(SysMobileSettingEnum.RoundingToMinutes), out int roundingToMinutes);
            int.TryParse(await GetSetting(SysMobileSettingEnum.MinAmountRoundingDown), out int minAmountRoundingDown);
            TimeRounding.settingRoundingToMinutes = roundingToMinutes;
            TimeRounding.settingMinAmountRoundingDown = minAmountRoundingDown;
            TimeRounding.settingRoundingTimeFrom = await GetBoolSetting(SysMobileSettingEnum.RoundingTimeFrom);
            TimeRounding.settingRoundingTimeTo = await GetBoolSetting(SysMobileSettingEnum.RoundingTimeTo);
            // Location tracking is switched through the service from the view model locator, not
            // through a field of this class.
            Base.ViewModelLocator.Resolve<LocationTrackingService>().SetSettingTrackLocation(await GetBoolSetting(SysMobileSettingEnum.TrackLocation));

            var accountTypes = await _dbService.GetDbTable<WageAccountType>();
            // For each account number 1 to 20, the first valid account type with that number
            // supplies the name. With valid types only for numbers 1 and 3, slots 1 and 3 get
            // names, and StaffDaysVisibility[2] becomes true, which hides that column.
            for (int account = 1; account <= 20; account++)
            {
                var accountType = accountTypes.FirstOrDefault(i => i.AccountNumber == account && i.Valid);
                _settingNameAccounts[account] = accountType?.Name;
                StaffDaysVisibility[account] = accountType == null;
                // The property name is built from the number, so it must stay "settingNameAccount"
                // plus the number to match the properties above.
                OnPropertyChanged("settingNameAccount" + account);
            }
            // The array's elements changed in place, so the array property's change is raised once
            // after the loop.
            OnPropertyChanged(nameof(StaffDaysVisibility));
        }

        private async Task<string> GetSetting(SysMobileSettingEnum setting)
        {
            // A null setting value becomes an empty string, so callers can parse and convert
            // without null checks.
            return await _mobileProfileDataService.GetMobileSettingProfileSettingValue(setting) ?? string.Empty;
        }

        private async Task<bool> GetBoolSetting(SysMobileSettingEnum setting)
        {
            return ToBool(await GetSetting(setting));
        }

        private void InitializeFilters()
        {
            // Each saved id is compared as text with the item ids; an unknown or empty id falls
            // back to the first item. With the saved id "3", the filter with Id 3 is selected.
            OrderFilters = FilterItem.InitializeOrderStateFilterCollection();
            SelectedOrderFilter = OrderFilters.FirstOrDefault(i => i.Id.ToString() == App.selectedOrderFilterId) ?? OrderFilters.First();
            OrderSubTypeFilters = FilterItem.InitializeOrderSubFilterCollection();
            SelectedOrderSubTypeFilter = OrderSubTypeFilters.FirstOrDefault(i => i.Id.ToString() == App.selectedOrderSubTypeFilterId) ?? OrderSubTypeFilters.First();
            OrderSortChoices = FilterItem.InitializeOrderSortCollection();
            SelectedOrderSortChoice = OrderSortChoices.FirstOrDefault(i => i.Id.ToString() == App.selectedOrderSortId) ?? OrderSortChoices.First();
            SetOrderFilterButtonNames();

            AppointmentFilters = FilterItem.InitializeAppointmentFilterCollection();
            SelectedAppointmentFilter = AppointmentFilters.FirstOrDefault(i => i.Id.ToString() == App.selectedAppointmentFilterId) ?? AppointmentFilters.First();
            AppointmentsSortChoices = FilterItem.InitializeAppointmentSortCollection();
            SelectedAppointmentsSortChoice = AppointmentsSortChoices.FirstOrDefault(i => i.Id.ToString() == App.selectedAppointmentSortChoiceId) ?? AppointmentsSortChoices.First();
        }

        private void SetOrderFilterButtonNames()
        {
            // The button labels follow the selected items; a missing selection gives a null label.
            OrdersFilterButtonName = SelectedOrderFilter?.Name;
            OrdersSubTypeFilterButtonName = SelectedOrderSubTypeFilter?.Name;
            OrdersSortChoiceButtonName = SelectedOrderSortChoice?.Name;
        }

        /// <summary>
        /// One top tab per App overview index (dashboard, orders, wage account, calendar, then the
        /// recently used items); their content comes from MainView when first selected.
        /// </summary>
        private TabItemCollection CreateOverviewTabs()
        {
            // The order of these items is what App's overview tab indices point to.
            var tabs = new TabItemCollection
            {
                new SfTabItem { Title = "Dashboard", TitleFontColor = Color.White, SelectionColor = Color.White },
                new SfTabItem { Title = "Aufträge", TitleFontColor = Color.White, SelectionColor = Color.White },
                new SfTabItem { Title = "Zeitkonto", TitleFontColor = Color.White, SelectionColor = Color.White },
                new SfTabItem { Title = "Termine", TitleFontColor = Color.White, SelectionColor = Color.White },
                new SfTabItem { Title = "Zuletzt", TitleFontColor = Color.White, SelectionColor = Color.White }
            };
            SetOverviewTabVisibility(tabs);
            return tabs;
        }

        private void SetOverviewTabVisibility(TabItemCollection tabs)
        {
            // Only the wage account and the calendar tab depend on licences; the other tabs stay
            // visible. The indices are stored as text and converted.
            tabs[Convert.ToInt32(App.OverviewWageAccountTabIndex)].IsVisible = LicenseWagePersonal;
            tabs[Convert.ToInt32(App.OverviewCalendarTabIndex)].IsVisible = LicenseAppointments;
        }

        /// <summary>
        /// When the page shows again: the day may have changed, another page may have changed the
        /// active order, the bookings, the team or the orders.
        /// </summary>
        public async Task ReloadOnAppearing()
        {
            // The active order may have been changed on another page, so it is read again without
            // the alert.
            await CheckForActiveOrder(false);
            UpdateOfflineMode();

            // Other pages raise these App flags (the day team page sets mainViewLoadTeam). Each
            // flag is cleared before its load runs.
            if (App.mainViewLoadTeam)
            {
                App.mainViewLoadTeam = false;
                await LoadTeam();
            }
            // Bookings reload with the wage licence when flagged, when some are already shown, or
            // when the dashboard has content.
            if (LicenseWage && (App.mainViewLoadWages || Wages.Count > 0 || IsTabLoaded(App.OverviewDashboardTabIndex)))
            {
                App.mainViewLoadWages = false;
                await LoadWages();
            }
            // Orders reload only when another page flagged them.
            if (App.mainViewLoadOrders)
            {
                App.mainViewLoadOrders = false;
                await LoadOrders(true);
            }
        }

        private bool IsTabLoaded(string tabIndex)
        {
            // A tab whose content is still null has never been shown; a missing tab collection
            // also yields false, since null is not unequal to null.
            return OverViewTabItemCollection?[Convert.ToInt32(tabIndex)].Content != null;
        }

        /// <summary>
        /// After midnight the dashboard goes on to the new day.
        /// </summary>
        public async Task CheckDateChange()
        {
            // Runs only on the first check after midnight: it reloads the special order ids, then
            // moves the dashboard to today.
            if (loadedDay != DateTime.Today)
            {
                loadedDay = DateTime.Today;
                await RefreshDayBeginAndEndOrder();
                await ChangeCalendarSelectedDate(DateTime.Today);
            }
        }

        /// <summary>
        /// Starts the timer that syncs every few minutes while the app runs.
        /// </summary>
        public void StartSyncTimerTasks()
        {
            // Five minutes is 300000 ms; AutoReset repeats the tick until StopSyncTimer.
            SyncTimer = new Timer(TimeSpan.FromMinutes(syncTimerMinutes).TotalMilliseconds) { AutoReset = true };
            // Elapsed fires off the main thread, so each tick is passed to the main thread before
            // it touches bound properties.
            SyncTimer.Elapsed += (s, e) => Device.BeginInvokeOnMainThread(async () =>
            {
                // A main page that was replaced (after a logout) syncs no more.
                if ((Application.Current?.MainPage as NavigationPage)?.RootPage?.BindingContext != this)
                {
                    // The timer stops itself when this instance is no longer the binding context
                    // of the main page's root.
                    StopSyncTimer();
                    return;
                }
                // false: a timer sync shows no alert when the server cannot be reached.
                await ExecuteRefreshAll(false);
            });
            SyncTimer.Start();
        }

        private void StopSyncTimer()
        {
            // Does nothing when no timer was started; afterwards a new StartSyncTimerTasks is
            // needed to sync again.
            SyncTimer?.Stop();
            SyncTimer?.Dispose();
            SyncTimer = null;
        }

        public override void OnKeyDown(string key)
        {
            if (key == "Escape")
            {
                // Escape closes whatever overlay or picker is open.
                CloseDetailViews();
            }
        }

        /// <summary>
        /// Closes an open overlay or picker; true when one was open.
        /// </summary>
        public new bool CloseDetailViews()
        {
            // Computed before the flags are cleared, so the result tells whether anything was
            // open. The method hides the base method of the same name.
            bool open = OverlayIsVisible || TeamMemberPickerIsOpen || OrdersFilterPickerIsOpen || OrdersSubTypeFilterPickerIsOpen || OrdersSortChoicePickerIsOpen
                || RecentlyUsedItemsTypeFilterPickerIsOpen || AppointmentStatePickerIsOpen || AppointmentStaffPickerIsOpen;
            TeamMemberPickerIsOpen = false;
            OrdersFilterPickerIsOpen = false;
            OrdersSubTypeFilterPickerIsOpen = false;
            OrdersSortChoicePickerIsOpen = false;
            RecentlyUsedItemsTypeFilterPickerIsOpen = false;
            AppointmentStatePickerIsOpen = false;
            AppointmentStaffPickerIsOpen = false;
            if (OverlayIsVisible)
            {
                // ClearOverlay only when an overlay shows; the pickers are closed by the flags
                // above.
                ClearOverlay();
            }
            return open;
        }

        public override void CheckOverlayClosingActions()
        {
            // When an overlay closes, the team selection loses its begin or end mode, so a later
            // confirmation cannot start or end bookings.
            IsDayBeginBookingForTeam = false;
            IsDayEndBookingForTeam = false;
            DayBeginOrEndIsBusy = false;
        }
        #endregion

        #region SYNC, OFFLINE MODE, LOGOUT
        /// <summary>
        /// Pushes the local changes, then pulls the server's; re-reads licences and settings when
        /// the sync says they changed and reloads what is shown. userStarted: the sync button (it
        /// reports an unreachable server), else the timer.
        /// </summary>
        public async Task ExecuteRefreshAll(bool userStarted)
        {
            // A tick arriving during a running sync (or a second button press) returns at once
            // instead of syncing twice.
            if (SyncIsBusy)
                return;

            try
            {
                SyncIsBusy = true;

                // UpdateOfflineMode reads ConnectionState after the check, so the badge shows the
                // state as the check left it.
                var connection = await _connectionService.CheckConnection();
                UpdateOfflineMode();
                if (!connection.IsConnectAble)
                {
                    if (userStarted)
                    {
                        // The message says whether offline mode or the unreachable server stopped
                        // the sync.
                        string reason = OfflineModeIsChecked ? "Der offline-Modus ist aktiv." : "Der Garrilix mobil Server ist nicht erreichbar.";
                        await _dialogService.ShowAlertAsync(reason, "Synchronisation", "OK");
                    }
                    return;
                }

                // Local changes are pushed before the server's data is pulled, so the pull already
                // includes them.
                await _syncDataService.SyncToGarrilixMobile();
                var syncResult = await _syncDataService.SyncGetData(_garrilixStaffId, SyncType.SyncCommon);

                // Settings are read again before the licences, in the same order as in
                // InitializeAsync.
                if (syncResult.MobileSettingsModified)
                {
                    await LoadSettings();
                }
                if (syncResult.LicensesModified)
                {
                    await LoadLicenses();
                }

                // The time is kept both in the property without change notice and in the bound
                // one.
                LastSyncDateTimeNoUI = DateTime.Now;
                LastSyncDateTime = LastSyncDateTimeNoUI;

                // Only what is loaded is refreshed: the team when teams changed, the bookings with
                // the wage licence, the wage account and orders when their tabs have content,
                // appointments once initialised.
                if (syncResult.TeamsModified)
                    await LoadTeam();
                if (LicenseWage)
                    await LoadWages();
                if (LicenseWagePersonal && IsTabLoaded(App.OverviewWageAccountTabIndex))
                {
                    await UpdateStaffDay(false);
                    await UpdateStaffWageAccount();
                    await LoadStaffMonthSummary();
                }
                if (IsTabLoaded(App.OverviewOrderTabIndex))
                    await LoadOrders(false);
                if (LicenseAppointments && appointmentsIsInitialized)
                    await ExecuteRefreshAppointmentsCommand();
                // The active order may have changed on the server, so the title bar is read again.
                await CheckForActiveOrder(false);
            }
            catch (Exception ex)
            {
                // A failed sync is logged; the finally still clears SyncIsBusy so the next sync
                // can run.
                await _logService.WriteLogAsync(ex, filePath, nameof(ExecuteRefreshAll));
            }
            finally
            {
                SyncIsBusy = false;
            }
        }

        /// <summary>
        /// The switch in the info panel turns the manual offline mode on or off.
        /// </summary>
        private void ExecuteOfflineModeCheckboxChecked()
        {
            // The manual mode changes only when the switch differs from the current offline state;
            // when it matches, only the display is refreshed.
            if (OfflineModeIsChecked != ConnectionState.AnyOfflineModeIsActive())
            {
                ConnectionState.SetManualOfflineMode(OfflineModeIsChecked);
            }
            UpdateOfflineMode();
        }

        /// <summary>
        /// Shows the offline mode (manual or automatic) and the connection badge.
        /// </summary>
        private void UpdateOfflineMode()
        {
            // The automatic offline mode may be reset here before its time and the switch state
            // are read.
            ConnectionState.TryResetAutomOfflineMode();
            OfflineModeSetAutomTime = ConnectionState.AutomOfflineModeSetTime;
            OfflineModeIsChecked = ConnectionState.AnyOfflineModeIsActive();
            // Red when any offline mode is on or the device has no internet access, e.g. offline
            // mode off but only local network; green otherwise. The red comes from the app's
            // colour resources.
            ConnectionBadgeColor = OfflineModeIsChecked || Connectivity.NetworkAccess != NetworkAccess.Internet ? (Color)Application.Current.Resources["Garrilix_red"] : Color.Green;
        }

        /// <summary>
        /// Any change of connectivity redraws the offline switch and the badge.
        /// </summary>
        public void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            UpdateOfflineMode();
        }

        private void SyncDataService_LogoutRequest(object sender, EventArgs e)
        {
            // The logout runs on the main thread because it navigates.
            Device.BeginInvokeOnMainThread(async () => await Logout());
        }

        private async Task ExecuteLogoutCommand()
        {
            // A logout from the menu asks first; a logout requested by the sync service does not.
            var logout = await _messageService.ShowMessage("Abmelden", "Wollen Sie sich wirklich abmelden?", "Ja", "Nein");
            if (logout)
            {
                await Logout();
            }
        }

        /// <summary>
        /// Back to the login; the login page keeps the client and asks for the password again.
        /// </summary>
        private async Task Logout()
        {
            // The overlay closes, the timer stops and the sync handler is removed before the login
            // page opens, so nothing of this screen keeps running.
            ClearOverlay();
            StopSyncTimer();
            _syncDataService.LogoutRequest -= SyncDataService_LogoutRequest;
            await _navigationService.NavigateToAsync<LoginViewModel>(new LogoutParameter { Logout = true });
        }
        #endregion

        #region INFO PANEL, ACTIVE ORDER
        /// <summary>
        /// The centre button opens the info panel, or closes it when it shows.
        /// </summary>
        private void ExecuteCenterButtonTappedCommand()
        {
            // A second tap on the centre button closes the info panel; a tap while another overlay
            // shows replaces it with the info panel.
            if (OverlayIsVisible && OverlayContent == infoView)
            {
                ClearOverlay();
                return;
            }
            UpdateOfflineMode();
            infoView = ShowOverlay(infoView);
        }

        /// <summary>
        /// Reads the active order from the app's properties. Without one, showMessage tells the
        /// user to choose an order first; returns whether there is one.
        /// </summary>
        public async Task<bool> CheckForActiveOrder(bool showMessage = true)
        {
            OrderModel order = null;
            // A new order of this app has no server id yet (0) and is active under that.
            if (int.TryParse(App.activeOrderId, out int activeOrderGarrilixId))
            {
                // An unparseable or empty App.activeOrderId leaves order null, which means no
                // active order.
                order = await _getOrderDataService.GetOrderModelByGarrilixId(activeOrderGarrilixId);
            }

            ActiveOrderModel = order;
            // Title-bar text, document number and first name line, e.g. "4711: Meier"; without an
            // order it shows the no-order text.
            ActiveOrder = order == null ? "kein aktiver Auftrag" : order.DocumentNumber + ": " + order.Name1;

            if (order == null && showMessage)
            {
                await _dialogService.ShowAlertAsync("Bitte wählen Sie zuerst einen Auftrag aus.", "kein aktiver Auftrag", "OK");
            }
            // The bool lets the actions stop when there is no active order.
            return order != null;
        }

        /// <summary>
        /// Makes the order the active one, which the title bar and the actions work with.
        /// </summary>
        public async Task SetActiveOrder(OrderModel order)
        {
            // A null order changes nothing.
            if (order == null)
                return;

            // The order's id, name and number go to App's stored properties, from which
            // CheckForActiveOrder reads the active order back.
            await App.SetProperties("active_orderid", order.GarrilixId.ToString());
            await App.SetProperties("active_ordername", order.Name1 ?? string.Empty);
            await App.SetProperties("active_ordernumber", order.DocumentNumber ?? string.Empty);
            // The active order is recorded among the staff member's recent orders, which filter 3
            // of LoadOrders uses.
            await _orderDataService.UpdateRecentOrders(_garrilixStaffId, order.GarrilixId, "ActiveOrder");
            await CheckForActiveOrder(false);
        }

        private async Task ExecuteShowOrderDetailsButtonClickedCommand()
        {
            if (await CheckForActiveOrder())
            {
                OrderForDetails = ActiveOrderModel;
                orderDetailView = ShowOverlay(orderDetailView);
            }
        }

        /// <summary>
        /// To the orders list, as the title bar's order info does.
        /// </summary>
        private void ExecuteEditOrderButtonClickedCommand()
        {
            ClearOverlay();
            // Main tab 0, then the orders tab of the overview.
            SelectedMainTabIndex = 0;
            SelectedOverviewTabIndex = Convert.ToInt32(App.OverviewOrderTabIndex);
        }

        /// <summary>
        /// Opens the route to the order's delivery address in the device's maps.
        /// </summary>
        private async Task ExecuteNavigateToOrder(OrderModel order)
        {
            if (order == null)
            {
                // Without an order only the no-active-order alert is shown.
                await CheckForActiveOrder();
                return;
            }
            var address = order.AddressDeliveryTextLine;
            if (string.IsNullOrWhiteSpace(address))
            {
                await _dialogService.ShowAlertAsync("Der Auftrag hat keine Adresse.", "Navigation", "OK");
                return;
            }
            // The address is escaped and passed as the geo query, e.g. spaces become %20.
            await Launcher.OpenAsync("geo:0,0?q=" + Uri.EscapeDataString(address));
        }

        /// <summary>
        /// NFC badges of staff members: listens until a tag is read (Current_OnMessageReceived).
        /// </summary>
        private async Task ExecuteNfcScanStaffButtonClicked()
        {
            // Nothing happens on a device without NFC; a second tap while listening stops
            // listening.
            if (!NfcIsAvailable)
                return;
            if (DeviceIsListening)
            {
                await NFCStopListening();
                return;
            }
            // Removing before adding leaves one handler, so a tag is not handled twice after
            // several starts.
            CrossNFC.Current.OnMessageReceived -= Current_OnMessageReceived;
            CrossNFC.Current.OnMessageReceived += Current_OnMessageReceived;
            CrossNFC.Current.StartListening();
            DeviceIsListening = true;
        }

        private Task NFCStopListening()
        {
            // Listening stops and the flag is cleared at once; the method completes synchronously.
            CrossNFC.Current.StopListening();
            DeviceIsListening = false;
            return Task.CompletedTask;
        }
        #endregion

        #region ORDERS
        /// <summary>
        /// Reads the orders from the database again, with reload or without (the pull-to-refresh
        /// passes false and waits for the reload), and shows them under the chosen filter, order
        /// type, search words and sort.
        /// </summary>
        public async Task LoadOrders(bool reload)
        {
            try
            {
                // Without a selected filter, filter 1 applies, which filters nothing. Filter 7
                // reads the internal orders instead of all orders; a null result becomes an empty
                // list.
                int filterId = SelectedOrderFilter?.Id ?? 1;
                allOrders = (filterId == 7 ? await _getOrderDataService.GetInternalOrdersAsync() : await _getOrderDataService.GetAllOrdersAsync()) ?? new List<OrderModel>();

                IEnumerable<OrderModel> orders = allOrders;
                // 2: favourites; 3: orders the logged-in staff member used recently; 4: orders to
                // do with no valid booking; 5: all orders to do; any other id: no filter.
                switch (filterId)
                {
                    case 2:
                        orders = orders.Where(i => i.IsFavorite);
                        break;
                    case 3:
                        var recentOrderIds = (await _dbService.GetDbTable<RecentOrder>()).Where(i => i.garrilixStaffId == _garrilixStaffId).Select(i => i.OrderGarrilixId).ToList();
                        orders = orders.Where(i => recentOrderIds.Contains(i.GarrilixId));
                        break;
                    case 4:
                        var bookedOrderIds = (await _wageDataService.GetAllWagesAsync()).Where(i => i.Valid).Select(i => i.GarrilixOrderId).ToList();
                        orders = orders.Where(i => i.State == (int)OrderState.ToDo && !bookedOrderIds.Contains(i.GarrilixId));
                        break;
                    case 5:
                        orders = orders.Where(i => i.State == (int)OrderState.ToDo);
                        break;
                }

                // Sub-type 0 means every type.
                int subTypeId = SelectedOrderSubTypeFilter?.Id ?? 0;
                if (subTypeId != 0)
                {
                    orders = orders.Where(i => i.SubType == subTypeId);
                }

                // Every word of the search must be found in one of the fields.
                if (!string.IsNullOrWhiteSpace(SearchedOrdersText))
                {
                    // The search is lower-cased and split at spaces, and every word adds its own
                    // condition. "müller 12" keeps orders where "müller" and "12" each appear in
                    // number, name, subject or delivery address.
                    foreach (var word in SearchedOrdersText.ToLower().Split(' ').Where(i => i != string.Empty))
                    {
                        orders = orders.Where(i => (i.DocumentNumber ?? "").ToLower().Contains(word) || (i.Name1 ?? "").ToLower().Contains(word)
                            || (i.Subject ?? "").ToLower().Contains(word) || i.AddressDeliveryTextLine.ToLower().Contains(word));
                    }
                }

                // Without a sort choice, 0 applies: by name ascending; 2 and 3 sort by date, 4 and
                // 5 by document number.
                switch (SelectedOrderSortChoice?.Id ?? 0)
                {
                    case 0:
                        orders = orders.OrderBy(i => i.Name1);
                        break;
                    case 1:
                        orders = orders.OrderByDescending(i => i.Name1);
                        break;
                    case 2:
                        orders = orders.OrderBy(i => i.Date);
                        break;
                    case 3:
                        orders = orders.OrderByDescending(i => i.Date);
                        break;
                    case 4:
                        orders = orders.OrderBy(i => i.DocumentNumber);
                        break;
                    case 5:
                        orders = orders.OrderByDescending(i => i.DocumentNumber);
                        break;
                }

                // A new collection replaces the old one, so the list redraws from the changed
                // property.
                Orders = new ObservableCollection<OrderModel>(orders);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, filePath, nameof(LoadOrders));
            }
        }

        private async Task ExecuteSearchOrdersCommand(string text)
        {
            // A null parameter keeps the current search text and only reloads.
            if (text != null)
            {
                SearchedOrdersText = text;
            }
            await LoadOrders(false);
        }

        /// <summary>
        /// A filter, type or sort picker closed: keeps the choices and shows the orders again.
        /// </summary>
        private async Task ExecuteOrderPickerClosed()
        {
            // All three pickers close, because one handler serves them all.
            OrdersFilterPickerIsOpen = false;
            OrdersSubTypeFilterPickerIsOpen = false;
            OrdersSortChoicePickerIsOpen = false;
            SetOrderFilterButtonNames();

            // The choices are stored in App's properties, which InitializeFilters reads on the
            // next start.
            await App.SetProperties("selected_Order_Filter_Id", SelectedOrderFilter?.Id.ToString() ?? string.Empty);
            await App.SetProperties("selected_OrderSubTypeFilter_Id", SelectedOrderSubTypeFilter?.Id.ToString() ?? string.Empty);
            await App.SetProperties("selected_OrderSort_Id", SelectedOrderSortChoice?.Id.ToString() ?? string.Empty);
            await LoadOrders(true);
        }

        /// <summary>
        /// The menu of an order in the list (tapped or held).
        /// </summary>
        public async Task ExecuteShowOrderContextMenuCommand(object e)
        {
            // The order comes directly or from a Syncfusion tap or hold or a Telerik tap; any
            // other argument leaves null and ends here.
            OrderModel order = e as OrderModel;
            if (e is Syncfusion.ListView.XForms.ItemTappedEventArgs tapped)
                order = tapped.ItemData as OrderModel;
            else if (e is Syncfusion.ListView.XForms.ItemHoldingEventArgs holding)
                order = holding.ItemData as OrderModel;
            else if (e is Telerik.XamarinForms.DataControls.ListView.ItemTapEventArgs telerikTapped)
                order = telerikTapped.Item as OrderModel;

            if (order == null)
                return;

            SelectedOrderListItem = order;
            const string setActive = "als aktiven Auftrag setzen";
            const string details = "Details";
            const string contact = "Kontakt";
            const string members = "Beteiligte";
            // The favourite entry's label follows the order's state; the choice is compared by
            // label, so a cancel or an unknown label matches no branch.
            string favorite = order.IsFavorite ? "Favorit entfernen" : "als Favorit markieren";

            var choice = await _dialogService.ShowChoiceDialog(order.DocumentNumber + ": " + order.Name1, ChoiceDialogCancelButton, null, setActive, details, contact, members, favorite);
            if (choice == setActive)
            {
                await SetActiveOrder(order);
            }
            else if (choice == details)
            {
                OrderForDetails = order;
                orderDetailView = ShowOverlay(orderDetailView);
            }
            else if (choice == contact)
            {
                await ShowOrderContacts(order);
            }
            else if (choice == members)
            {
                // The order's members are read fresh each time the menu entry is chosen.
                OrderMembers = new ObservableCollection<MemberModel>(await _orderDataService.GetOrderMembersAsync(order.GarrilixId));
                orderMembersView = ShowOverlay(orderMembersView);
            }
            else if (choice == favorite)
            {
                await ExecuteChangeOrderFavoriteStatusClicked(order);
            }
        }

        /// <summary>
        /// The customer's phone numbers and e-mail addresses, each with its contact button.
        /// </summary>
        private async Task ShowOrderContacts(OrderModel order)
        {
            // Com types turn the entities into models with their type names; every entry also gets
            // its address record.
            var comTypes = await _comObjectDataService.GetAllComTypesAsync();
            var sysComTypes = await _comObjectDataService.GetAllSysComTypesAsync();
            var comObjects = new List<AddressComObjectModel>();
            foreach (var comObject in await _comObjectDataService.GetComObjectsForAddress(order.DebitorId) ?? new List<AddressComObject>())
            {
                var model = new AddressComObjectModel().ConvertFromEntity(comObject, comTypes.FirstOrDefault(i => i.GarrilixId == comObject.ComTypeId), sysComTypes);
                // The contact button shows only for entries with a value.
                model.ContactButtonIsVisible = !string.IsNullOrEmpty(model.Value);
                model.Address = await _dbService.GetItemByGarrilixIdAsync<Address>(comObject.AddressId);
                comObjects.Add(model);
            }
            OrderForContacting = order;
            OrderComObjects = new ObservableCollection<AddressComObjectModel>(comObjects);
            orderContactView = ShowOverlay(orderContactView);
        }

        /// <summary>
        /// Calls a phone number or writes to an e-mail address.
        /// </summary>
        private async Task ExecuteEstablishContactButtonClicked(AddressComObjectModel comObject)
        {
            if (string.IsNullOrEmpty(comObject?.Value))
                return;
            // A value with "@" is written to; any other is dialled with its spaces removed, e.g.
            // "0123 456" becomes "tel:0123456".
            string uri = comObject.Value.Contains("@") ? "mailto:" + comObject.Value : "tel:" + comObject.Value.Replace(" ", "");
            await Launcher.OpenAsync(uri);
        }

        /// <summary>
        /// Favourite orders are kept locally and go to the server as staff settings with the next
        /// sync.
        /// </summary>
        private async Task ExecuteChangeOrderFavoriteStatusClicked(OrderModel order)
        {
            if (order == null)
                return;

            // The flag is toggled on the stored order, then copied to the tapped model and to
            // every other copy of the order in allOrders.
            var entity = await _dbService.GetItemByGarrilixIdAsync<Order>(order.GarrilixId);
            if (entity != null)
            {
                entity.IsFavorite = !entity.IsFavorite;
                await _dbService.UpdateDbEntry(entity);
                order.IsFavorite = entity.IsFavorite;
                foreach (var listed in allOrders.Where(i => i.GarrilixId == order.GarrilixId && i != order))
                {
                    listed.IsFavorite = entity.IsFavorite;
                }
                // With the favourites filter, a removed favourite has to leave the list, so the
                // list is loaded again.
                if (SelectedOrderFilter?.Id == 2)
                {
                    await LoadOrders(false);
                }
            }
        }

        /// <summary>
        /// A new order starts from a template when there are templates; the templates are shown to
        /// choose from.
        /// </summary>
        private async Task ExecuteAddOrderButtonClicked()
        {
            // The backing field is cleared directly so the setter's search does not run before the
            // templates are loaded; the change is raised by hand.
            _searchedOrderTemplateText = string.Empty;
            OnPropertyChanged(nameof(SearchedOrderTemplateText));
            await LoadTemplateOrders();
            // With no templates, the new-order page opens directly; otherwise the template overlay
            // shows.
            if (allTemplateOrders.Count == 0)
                await _navigationService.NavigateToAsync<NewOrderViewModel>();
            else
                templateOrderSelectionView = ShowOverlay(templateOrderSelectionView);
        }

        private List<OrderModel> allTemplateOrders = new List<OrderModel>();

        private async Task LoadTemplateOrders()
        {
            // Templates are converted to models once per add; SearchTemplateOrders filters this
            // list.
            allTemplateOrders = (await _getOrderDataService.GetTemplateOrders()).Select(i => new OrderModel().ConvertFromEntity(i)).ToList();
            SearchTemplateOrders();
        }

        private void SearchTemplateOrders()
        {
            // An empty search shows every template; otherwise number, name or subject must contain
            // the text.
            var text = SearchedOrderTemplateText?.ToLower() ?? string.Empty;
            TemplateOrders = new ObservableCollection<OrderModel>(allTemplateOrders.Where(i => text == string.Empty
                || (i.DocumentNumber ?? "").ToLower().Contains(text) || (i.Name1 ?? "").ToLower().Contains(text) || (i.Subject ?? "").ToLower().Contains(text)));
        }
        #endregion

        #region DASHBOARD: bookings, day begin and end
        /// <summary>
        /// The staff members whose bookings are shown: the whole team for its leader, the chosen
        /// member in team mode, else the logged-in staff member.
        /// </summary>
        private List<int> GetShownStaffIds()
        {
            // A team leader in team mode sees every member's bookings; in team mode otherwise the
            // selected member's; outside team mode the logged-in staff member's. A team of members
            // 5 and 8 under its leader gives [5, 8].
            if (TeamMemberButtonIsVisible && TeamLeaderIsSelected && TeamMembersForPicker.Count > 0)
                return TeamMembersForPicker.Select(i => i.GarrilixId).ToList();
            if (TeamMemberButtonIsVisible && SelectedTeamMember != null)
                return new List<int> { SelectedTeamMember.GarrilixId };
            return new List<int> { _garrilixStaffId };
        }

        /// <summary>
        /// The bookings of the selected day, with their order, wage type and group names and
        /// their edit and delete rights.
        /// </summary>
        public async Task LoadWages()
        {
            try
            {
                // Bookings of the selected day for the shown staff; the day buttons are derived
                // from the same list.
                var wages = await _wageDataService.GetWagesByDateAsync(CalendarSelectedDate, GetShownStaffIds());
                Wages = new ObservableCollection<WageModel>(await PrepareWageModels(wages));

                // Only the time-booking kinds among the wage types matter to the buttons.
                var wageTypes = await _wageTypeDataService.GetWageTypesAsync() ?? new List<WageType>();
                UpdateDayButtons(wages, GetShownStaffIds(), wageTypes);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, filePath, nameof(LoadWages));
            }
        }

        /// <summary>
        /// The bookings as shown, in time order, with their staff member, wage type and group
        /// names and their edit and delete rights.
        /// </summary>
        private async Task<List<WageModel>> PrepareWageModels(List<Wage> wages)
        {
            var wageTypes = await _wageTypeDataService.GetWageTypesAsync() ?? new List<WageType>();
            var wageGroups = await _wageGroupDataService.GetWageGroups() ?? new List<WageGroup>();
            // The staff records are read once for the distinct staff ids of all bookings.
            var staffs = await _staffDataService.GetMultipleStaffsById(wages.Select(i => i.GarrilixStaffId).Distinct().ToList()) ?? new List<Staff>();

            var models = new List<WageModel>();
            foreach (var wage in wages)
            {
                var model = await PrepareWageModel(wage);
                // Type and group names come from the lists read above; a missing type or group
                // leaves the name null.
                var wageType = wageTypes.FirstOrDefault(i => i.GarrilixId == wage.WageTypeId);
                model.Kind = wageType?.Kind;
                model.WageTypeName = wageType?.Name;
                model.StaffName = staffs.FirstOrDefault(i => i.GarrilixId == wage.GarrilixStaffId)?.Name;
                model.WageGroup1Name = wageGroups.FirstOrDefault(i => i.GarrilixId == wage.GroupId1)?.Name;
                model.WageGroup2Name = wageGroups.FirstOrDefault(i => i.GarrilixId == wage.GroupId2)?.Name;
                model.WageGroup3Name = wageGroups.FirstOrDefault(i => i.GarrilixId == wage.GroupId3)?.Name;
                models.Add(model);
            }
            // Sorted by shown start time, and by Id when two start at the same time, so the order
            // stays fixed between reloads.
            return models.OrderBy(i => i.TimeFromDisplay).ThenBy(i => i.Id).ToList();
        }

        /// <summary>
        /// Per shown staff member, their running booking: day begin while any member has none; day end
        /// and pause while any has one; the pause button ends the pause when a running booking is the pause.
        /// </summary>
        private void UpdateDayButtons(List<Wage> wages, List<int> staffIds, List<WageType> wageTypes)
        {
            // Wage types of kind 0 count as time bookings.
            var timeTypeIds = wageTypes.Where(i => i.Kind == 0).Select(i => i.GarrilixId).ToList();
            // One entry per shown staff member: their latest running time booking (no end time or
            // end date, not on the day-end order), or null when they have none. Latest means the
            // newest start, then the highest Id.
            var openBookings = staffIds.Select(staffId => wages.Where(i => i.GarrilixStaffId == staffId && i.TimeTo == null && i.TimeToDate == null && timeTypeIds.Contains(i.WageTypeId) && i.GarrilixOrderId?.ToString() != dayEndOrderGarrilixIdString)
                .OrderByDescending(i => i.TimeFromDate).ThenByDescending(i => i.Id).FirstOrDefault()).ToList();

            // Staff [5, 8] where 5 has a running pause booking and 8 nothing gives [pause, null]:
            // begin, end and pause all enabled, and the pause button offers to end the pause.
            BeginDayButtonEnabled = openBookings.Any(i => i == null);
            EndDayButtonEnabled = openBookings.Any(i => i != null);
            PauseButtonEnabled = EndDayButtonEnabled;
            PauseButtonText = openBookings.Any(i => i != null && i.GarrilixOrderId?.ToString() == pauseOrderGarrilixIdString) ? pauseEndText : pauseStartText;
        }

        /// <summary>
        /// Starts a booking now: on the day-begin order, else on the order of the selected
        /// appointment or the active order. A team leader first chooses the members.
        /// </summary>
        private async Task ExecuteDayBeginCommand()
        {
            // A second tap while a begin runs is ignored.
            if (DayBeginOrEndIsBusy)
                return;

            try
            {
                DayBeginOrEndIsBusy = true;
                IsBusy = true;

                // A team leader in team mode first chooses members. Members already working are
                // left out, including those in a pause; the others are copied so the ticks do not
                // touch the picker's items.
                if (TeamMemberButtonIsVisible && SelectedTeamMember != null && TeamLeaderIsSelected)
                {
                    var working = (await FindTeamMembersWithOpenWages(false, true)).Select(i => i.GarrilixId).ToList();
                    TeamMembersForSelection = new ObservableCollection<StaffModel>(TeamMembersForPicker.Where(i => !working.Contains(i.GarrilixId)).Select(CopyStaffModel));
                    foreach (var staff in TeamMembersForSelection)
                    {
                        // Members start ticked or unticked according to the profile setting.
                        staff.IsSelectedForTeamBooking = settingAllTeamMembersSelectedByDefault;
                    }
                    // The full list is kept so that SearchTeamMembers can filter it.
                    AllTeamMembersForSelection = new List<StaffModel>(TeamMembersForSelection);
                    ExecuteTeamMemberCheckboxClickedCommand();

                    TeamSelectionModeText = "Buchung beginnen:";
                    teamSelectionView = ShowOverlay(teamSelectionView);
                    IsDayBeginBookingForTeam = true;
                    // StartPause null marks a plain start; the confirmation then starts bookings
                    // on the order from GetOrderToStart. The finally clears the busy flags while
                    // the overlay waits.
                    StartPause = null;
                    return;
                }

                // With no order to start, the method ends without booking.
                var order = await GetOrderToStart();
                if (order == null)
                    return;

                // In team mode a non-leader books for the selected member; outside team mode, for
                // the logged-in staff member.
                var staffToBook = TeamMemberButtonIsVisible && SelectedTeamMember != null ? SelectedTeamMember : null;
                int newWageId = await PrepareTransferStackStartBooking(order, staffToBook?.GarrilixId ?? _garrilixStaffId, staffToBook?.ClientId ?? _clientId);
                // A new booking id above 0 records the order as recently used.
                if (newWageId > 0)
                {
                    await _orderDataService.UpdateRecentOrders(_garrilixStaffId, order.GarrilixId, "Wage");
                }
                await LoadWages();
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, filePath, nameof(ExecuteDayBeginCommand));
            }
            finally
            {
                DayBeginOrEndIsBusy = false;
                IsBusy = false;
            }
        }

        private async Task<Order> GetOrderToStart()
        {
            // The selected appointment's order comes first, then the day-begin order when its id
            // is known, then the active order; without any, CheckForActiveOrder shows its alert
            // and null is returned.
            if (IsWageOnAppointment && SelectedAppointmentListItem?.OrderId != null)
            {
                return await _getOrderDataService.GetOrderByGarrilixIdAsync((int)SelectedAppointmentListItem.OrderId);
            }
            if (!string.IsNullOrEmpty(dayBeginOrderGarrilixIdString))
            {
                return await _getOrderDataService.GetDayBeginOrderAsync();
            }
            if (await CheckForActiveOrder())
            {
                return await _getOrderDataService.GetOrderByGarrilixIdAsync(ActiveOrderModel.GarrilixId);
            }
            return null;
        }

        /// <summary>
        /// An appointment tapped on the dashboard: the next booking starts on it.
        /// </summary>
        private void ExecuteSelectAppointmentForBooking(object e)
        {
            // A tapped item that is not an appointment clears the selection and the appointment
            // link.
            var appointment = (e as Syncfusion.ListView.XForms.ItemTappedEventArgs)?.ItemData as AppointmentModel;
            SelectedAppointmentListItem = appointment;
            IsWageOnAppointment = appointment != null;
        }

        private async Task ChangeCalendarSelectedDate(DateTime date)
        {
            // The team selection overlay stays open across a date change; any other overlay
            // closes.
            if (OverlayIsVisible && !(OverlayContent is TeamSelectionView))
            {
                ClearOverlay();
            }
            // A future date is capped at today.
            CalendarSelectedDate = date > DateTime.Today ? DateTime.Today : date;
            if (LicenseWage)
            {
                await LoadWages();
            }
            if (LicenseWagePersonal)
            {
                await UpdateStaffDay(false);
            }
        }

        private void ExecuteOpenCalendarButtonClickedCommand()
        {
            dateSelectionCalendarView = ShowOverlay(dateSelectionCalendarView);
        }
        #endregion

        #region TEAM
        /// <summary>
        /// The active team (chosen in the settings or the day team) with its members; the team
        /// leader books for the team.
        /// </summary>
        public async Task LoadTeam()
        {
            try
            {
                // Expired day teams are removed before the active team is looked up.
                await _teamDataService.RemoveExpiredTempTeams();

                Team team = null;
                // A team loads only with the wage licence and a non-zero saved team id.
                if (LicenseWage && int.TryParse(App.activeTeamGarrilixId, out int teamGarrilixId) && teamGarrilixId != 0)
                {
                    team = await _teamDataService.GetTeamByGarrilixId(teamGarrilixId);
                }
                ActiveTeam = team == null ? null : new TeamModel { Id = team.Id, GarrilixId = team.GarrilixId, ClientId = team.ClientId, Name = team.Name, TeamleaderStaffId = team.GarrilixTeamLeaderStaffId };

                // Without a team, the team controls are hidden and every booking is for the
                // logged-in staff member.
                if (team == null)
                {
                    TeamMembersForPicker = new ObservableCollection<StaffModel>();
                    TeamMemberButtonIsVisible = false;
                    TeamLeaderIsSelected = false;
                    SelectedTeamMember = null;
                    return;
                }

                var assigns = await _teamDataService.GetTeamAssignByGarrilixTeamId(team.GarrilixId) ?? new List<TeamAssign>();
                var staffs = await _staffDataService.GetMultipleStaffsById(assigns.Select(i => i.GarrilixStaffId).ToList()) ?? new List<Staff>();
                TeamMembersForPicker = new ObservableCollection<StaffModel>(staffs.OrderBy(i => i.Name).Select(i => new StaffModel { Id = i.Id, GarrilixId = i.GarrilixId, ClientId = i.ClientId, Name = i.Name, Number = i.Number }));
                // The active team and the picker share one collection.
                ActiveTeam.TeamMembers = TeamMembersForPicker;
                TeamMemberButtonIsVisible = true;

                // An unparseable saved member id gives 0, which matches no member.
                int.TryParse(App.selectedTeamMemberGarrilixId, out int selectedStaffId);
                // The saved member is preferred, then the logged-in staff member, then the first
                // member.
                SelectedTeamMember = TeamMembersForPicker.FirstOrDefault(i => i.GarrilixId == selectedStaffId)
                    ?? TeamMembersForPicker.FirstOrDefault(i => i.GarrilixId == _garrilixStaffId)
                    ?? TeamMembersForPicker.FirstOrDefault();
                // Leader mode is on only when the logged-in staff member leads the team and has
                // selected themselves.
                TeamLeaderIsSelected = team.GarrilixTeamLeaderStaffId == _garrilixStaffId && SelectedTeamMember?.GarrilixId == _garrilixStaffId;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, filePath, nameof(LoadTeam));
            }
        }

        private async Task ExecuteTeamMemberPickerClosed()
        {
            TeamMemberPickerIsOpen = false;
            // The choice is kept in App and leader mode recomputed, then the bookings of the
            // chosen member load.
            App.selectedTeamMemberGarrilixId = SelectedTeamMember?.GarrilixId.ToString();
            TeamLeaderIsSelected = ActiveTeam?.TeamleaderStaffId == _garrilixStaffId && SelectedTeamMember?.GarrilixId == _garrilixStaffId;
            await LoadWages();
            if (LicenseWagePersonal)
            {
                await UpdateStaffDay(false);
            }
        }

        /// <summary>
        /// The team leader switches between booking for the team and for himself.
        /// </summary>
        private async Task ExecuteTeamLeaderToggled()
        {
            // Only the team's leader can switch leader mode.
            if (ActiveTeam?.TeamleaderStaffId != _garrilixStaffId)
                return;
            TeamLeaderIsSelected = !TeamLeaderIsSelected;
            await LoadWages();
        }

        /// <summary>
        /// A fresh copy, so selection ticks on it do not change the original.
        /// </summary>
        private static StaffModel CopyStaffModel(StaffModel staff)
        {
            return new StaffModel { Id = staff.Id, GarrilixId = staff.GarrilixId, ClientId = staff.ClientId, Name = staff.Name, Number = staff.Number };
        }

        /// <summary>
        /// Team members with a running booking today. inPause: only those whose running booking
        /// is the pause; else includePause decides whether those in a pause count.
        /// </summary>
        private async Task<List<StaffModel>> FindTeamMembersWithOpenWages(bool inPause, bool includePause)
        {
            var result = new List<StaffModel>();
            // Only wage types of kind 0 count; the same running-booking rule as in
            // UpdateDayButtons, but always for today.
            var timeTypeIds = (await _wageTypeDataService.GetWageTypesAsync() ?? new List<WageType>()).Where(i => i.Kind == 0).Select(i => i.GarrilixId).ToList();

            foreach (var member in TeamMembersForPicker)
            {
                // One query per member, for today regardless of the day shown on the dashboard.
                var wages = await _wageDataService.GetWagesByDateAsync(DateTime.Today, new List<int> { member.GarrilixId });
                var openBooking = wages.Where(i => i.TimeTo == null && i.TimeToDate == null && timeTypeIds.Contains(i.WageTypeId) && i.GarrilixOrderId?.ToString() != dayEndOrderGarrilixIdString)
                    .OrderByDescending(i => i.TimeFromDate).ThenByDescending(i => i.Id).FirstOrDefault();
                if (openBooking == null)
                    continue;

                bool isPause = openBooking.GarrilixOrderId?.ToString() == pauseOrderGarrilixIdString;
                // inPause true keeps only members in a pause. inPause false with includePause true
                // keeps every running member; with both false, only running members not in a
                // pause.
                if (inPause ? isPause : (includePause || !isPause))
                {
                    result.Add(CopyStaffModel(member));
                }
            }
            return result;
        }

        private void ExecuteTeamMemberCheckboxClickedCommand()
        {
            // The selected list and the three derived button states are recomputed after each
            // tick.
            SelectedTeamMembersForBooking = TeamMembersForSelection.Where(i => i.IsSelectedForTeamBooking).ToList();
            OnPropertyChanged(nameof(SetTeamMembersButtonText));
            OnPropertyChanged(nameof(SelectAllTeamMembersButtonIsEnabled));
            OnPropertyChanged(nameof(SelectNoTeamMembersButtonIsEnabled));
        }

        private void SelectTeamMembers(bool selected)
        {
            foreach (var staff in TeamMembersForSelection)
            {
                staff.IsSelectedForTeamBooking = selected;
            }
            ExecuteTeamMemberCheckboxClickedCommand();
        }

        private void SearchTeamMembers()
        {
            var text = SearchedTeamMembersText?.ToLower() ?? string.Empty;
            // Filters the full list by name or number; the items keep their ticks because they are
            // the same objects.
            TeamMembersForSelection = new ObservableCollection<StaffModel>(AllTeamMembersForSelection.Where(i => (i.Name ?? "").ToLower().Contains(text) || (i.Number ?? "").ToLower().Contains(text)));
        }

        /// <summary>
        /// The team leader confirmed the members: their bookings begin, end or pause.
        /// </summary>
        private async Task ExecuteSetTeamMembersButtonClicked()
        {
            // The selection is read again before it is used.
            ExecuteTeamMemberCheckboxClickedCommand();
            var members = SelectedTeamMembersForBooking.ToList();

            // In end mode each selected member gets a day-end booking, then the day end runs with
            // the stored pause choice.
            if (IsDayEndBookingForTeam)
            {
                foreach (var member in members)
                {
                    await PrepareTransferStackDayEndBooking(member.ClientId, member.GarrilixId);
                }
                await ExecuteDayEndCommand(StartPause);
            }
            else if (IsDayBeginBookingForTeam)
            {
                // StartPause false resumes the team's last bookings instead of starting new ones.
                if (StartPause == false)
                {
                    await ExecuteResumeLastBookingForTeam();
                }
                else
                {
                    // One order for all; without an order no member is booked, but the bookings
                    // are still reloaded.
                    var order = await GetOrderToStart();
                    if (order != null)
                    {
                        foreach (var member in members)
                        {
                            await PrepareTransferStackStartBooking(order, member.GarrilixId, member.ClientId);
                        }
                    }
                    await LoadWages();
                }
                // Only the begin path closes the overlay here.
                ClearOverlay();
            }
            // Cleared in every case, so the next confirmation starts from no pause choice.
            StartPause = null;
        }
        #endregion

        #region WAGE ACCOUNT
        /// <summary>
        /// A single staff id: the selected member in team mode, else the logged-in staff member.
        /// </summary>
        private int GetShownStaffId() => TeamMemberButtonIsVisible && SelectedTeamMember != null ? SelectedTeamMember.GarrilixId : _garrilixStaffId;

        /// <summary>
        /// Hours, target and difference of the selected day; syncStaffData fetches the staff
        /// member's days and accounts from the server first.
        /// </summary>
        public async Task UpdateStaffDay(bool syncStaffData)
        {
            try
            {
                // Staff data is fetched only when asked and online; offline, the stored data is
                // shown.
                if (syncStaffData && !ConnectionState.AnyOfflineModeIsActive())
                {
                    await _syncDataService.SyncGetData(_garrilixStaffId, SyncType.SyncWage);
                }

                int staffId = GetShownStaffId();
                var staffDay = await _staffDayDataService.GetStaffDayByGarrilixStaffIdAndDateAsync(staffId, CalendarSelectedDate);
                StaffDayHours = FormatHours(staffDay?.Hours);
                StaffDayTargetHours = FormatHours(staffDay?.TargetHours);
                // No staff day gives no difference. Hours 7.5 and target 8 give -0.5, shown as
                // -0.50 in red.
                decimal? difference = staffDay == null ? (decimal?)null : (staffDay.Hours ?? 0) - (staffDay.TargetHours ?? 0);
                StaffDayDifference = FormatHours(difference);
                StaffDayDifferenceColor = difference < 0 ? (Color)Application.Current.Resources["Garrilix_red"] : Color.Black;
                // A day counts as proofed when its proofed icon is set.
                StaffDayIsProofed = !string.IsNullOrEmpty(staffDay?.ProofedIcon);

                // true asks for proofed days only; the calendar takes their dates.
                var proofedDays = await _staffDayDataService.GetStaffDaysAsync(staffId, true) ?? new List<StaffDay>();
                ProofedDays = new ObservableCollection<DateTime>(proofedDays.Select(i => i.Date));
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, filePath, nameof(UpdateStaffDay));
            }
        }

        private static string FormatHours(decimal? hours)
        {
            // Null becomes "-"; 7.5 becomes "7.50", with the current culture's decimal separator.
            return hours == null ? "-" : ((decimal)hours).ToString("0.00");
        }

        /// <summary>
        /// The staff member's wage accounts (holidays, overtime, ...).
        /// </summary>
        public async Task UpdateStaffWageAccount()
        {
            var accounts = await _wageAccountDataService.GetStaffWageAccount(GetShownStaffId()) ?? new List<StaffWageAccount>();
            // Accounts are shown by their sort value; with none, the grid hides and the header
            // says so.
            StaffWageAccounts = new ObservableCollection<StaffWageAccount>(accounts.OrderBy(i => i.Sort));
            StaffWageAccountGridIsVisible = StaffWageAccounts.Count > 0;
            StaffWageAccountHeader = StaffWageAccountGridIsVisible ? "Zeitkonten" : "keine Zeitkonten vorhanden";
        }

        /// <summary>
        /// The days of the shown month with their hours and accounts, and the month's sums.
        /// </summary>
        public async Task LoadStaffMonthSummary()
        {
            int staffId = GetShownStaffId();
            var days = await _staffDayDataService.GetStaffDaysByMonthAsync(_shownMonth.Year, _shownMonth.Month, staffId);
            // Days without a stored difference get hours minus target, e.g. 6 and 8 give -2.
            foreach (var day in days.Where(i => i.Difference == null))
            {
                day.Difference = (day.Hours ?? 0) - (day.TargetHours ?? 0);
            }
            StaffDaysMonthView = new ObservableCollection<StaffDayModel>(days);

            var month = (await _staffDayDataService.GetStaffMonthsByGarrilixStaffId(staffId) ?? new List<StaffMonth>())
                .FirstOrDefault(i => i.Year == _shownMonth.Year && i.Month == _shownMonth.Month);
            // The month record's sums win; without one, the days are added up: 7.5 plus 8 gives
            // 15.5 hours.
            decimal hours = month?.Hours ?? days.Sum(i => i.Hours ?? 0);
            decimal targetHours = month?.TargetHours ?? days.Sum(i => i.TargetHours ?? 0);
            StaffMonthHours = FormatHours(hours);
            StaffMonthTargetHours = FormatHours(targetHours);
            StaffMonthDifference = FormatHours(hours - targetHours);
            StaffMonthDifferenceColor = hours - targetHours < 0 ? (Color)Application.Current.Resources["Garrilix_red"] : Color.Black;
            // The label and the icon depend on the shown month, so their changes are raised.
            OnPropertyChanged(nameof(CurrentMonthLabel));
            OnPropertyChanged(nameof(SwitchMonthIcon));
        }

        /// <summary>
        /// Between the current and the previous month.
        /// </summary>
        private async Task ExecuteSwitchMonthWageAccountMonthView()
        {
            var currentMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            // From the current month to the previous one, and from any other back to the current.
            _shownMonth = _shownMonth == currentMonth ? currentMonth.AddMonths(-1) : currentMonth;
            await LoadStaffMonthSummary();
        }

        /// <summary>
        /// The bookings of a day tapped in the month overview.
        /// </summary>
        private async Task ExecuteShowStaffDaysBookingsCommand(object e)
        {
            // The day comes from a grid tap or is passed directly; anything else ends here.
            var staffDay = (e as Syncfusion.SfDataGrid.XForms.GridTappedEventArgs)?.RowData as StaffDayModel ?? e as StaffDayModel;
            if (staffDay == null)
                return;

            var wages = await _wageDataService.GetWagesByDateAsync(staffDay.Date, new List<int> { GetShownStaffId() });
            WagesStaffDayDetailView = new ObservableCollection<WageModel>(await PrepareWageModels(wages));
            StaffDaysDetailViewHeader = staffDay.Date.ToString("dddd, dd.MM.yyyy", german);
            staffDaysDetailView = ShowOverlay(staffDaysDetailView);
        }
        #endregion

        #region APPOINTMENTS
        /// <summary>
        /// States, types and staff for the filters, then the appointments and the calendar.
        /// </summary>
        public async Task LoadAppointments()
        {
            try
            {
                // Only valid, not deleted states. The state filter gets an "alle" entry with
                // GarrilixId 0 in front, which LoadSchedulerTasks treats as no filter.
                AppointmentStates = new ObservableCollection<AppointmentState>((await _appointmentDataService.GetAllAppointmentStatesAsync() ?? new List<AppointmentState>()).Where(i => i.Valid && !i.Deleted));
                AppointmentStateFilters = new ObservableCollection<AppointmentState>(new[] { new AppointmentState { GarrilixId = 0, Name = "alle" } }.Concat(AppointmentStates));
                // The saved state filter id is matched as text; an unknown one selects "alle".
                SelectedAppointmentStateFilter = AppointmentStateFilters.FirstOrDefault(i => i.GarrilixId.ToString() == App.selectedAppointmentStateFilterId) ?? AppointmentStateFilters.First();

                var types = (await _appointmentDataService.GetAllAppointmentTypesAsync() ?? new List<AppointmentType>()).Where(i => i.Valid && !i.Deleted);
                AppointmentTypes = new ObservableCollection<AppointmentType>(new[] { new AppointmentType { GarrilixId = 0, Name = "alle" } }.Concat(types));
                SelectedAppointmentTypeFilter = AppointmentTypes.FirstOrDefault(i => i.GarrilixId.ToString() == App.selectedAppointmentTypeFilterGarrilixId) ?? AppointmentTypes.First();

                // Only valid, not deleted staff members, sorted by name; the filter list gets
                // copies.
                var staffs = (await _staffDataService.GetAllStaffs() ?? new List<Staff>()).Where(i => i.Valid && !i.Deleted).OrderBy(i => i.Name)
                    .Select(i => new StaffModel { Id = i.Id, GarrilixId = i.GarrilixId, ClientId = i.ClientId, Name = i.Name, Number = i.Number }).ToList();
                AppointmentStaffs = new ObservableCollection<StaffModel>(staffs);
                AppointmentStaffFilters = new ObservableCollection<StaffModel>(new[] { new StaffModel { GarrilixId = 0, Name = "alle" } }.Concat(staffs.Select(CopyStaffModel)));
                // The staff filter starts at the logged-in staff member, else "alle".
                SelectedAppointmentStaffFilter = AppointmentStaffFilters.FirstOrDefault(i => i.GarrilixId == _garrilixStaffId) ?? AppointmentStaffFilters.First();

                await ExecuteRefreshAppointmentsCommand();
                // Set only after the filters and the list loaded; a failure leaves it false.
                appointmentsIsInitialized = true;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, filePath, nameof(LoadAppointments));
            }
        }

        /// <summary>
        /// The appointments under the date, staff, state and type filters and the sort; a search
        /// text narrows them further.
        /// </summary>
        private async Task LoadSchedulerTasks()
        {
            // Only valid, not deleted appointments are read.
            var entities = (await _appointmentDataService.GetAllAppointmentsAsync() ?? new List<Appointment>()).Where(i => i.Valid && !i.Deleted).ToList();
            var orders = new Dictionary<int, OrderModel>();
            var staffs = await _staffDataService.GetAllStaffs() ?? new List<Staff>();
            var types = await _appointmentDataService.GetAllAppointmentTypesAsync() ?? new List<AppointmentType>();

            var models = new List<AppointmentModel>();
            foreach (var entity in entities)
            {
                int orderId = entity.GarrilixOrderId ?? 0;
                // Each order is read once and kept in the dictionary for all its appointments.
                if (orderId > 0 && !orders.ContainsKey(orderId))
                {
                    orders[orderId] = await _getOrderDataService.GetOrderModelByGarrilixId(orderId);
                }
                models.Add(PrepareAppointmentModel(entity, orderId > 0 ? orders[orderId] : null, staffs, types));
            }
            AllAppointments = models;

            IEnumerable<AppointmentModel> shown = models;
            DateTime today = DateTime.Today;
            // Without a date filter, 4 applies: no filter. 1: running today; 2: begun by today; 3:
            // ending today or later.
            switch (SelectedAppointmentFilter?.Id ?? 4)
            {
                case 1:
                    shown = shown.Where(i => i.DateFrom.Date <= today && i.DateTo.Date >= today);
                    break;
                case 2:
                    shown = shown.Where(i => i.DateFrom.Date <= today);
                    break;
                case 3:
                    shown = shown.Where(i => i.DateTo.Date >= today);
                    break;
            }
            // A null filter makes the comparison false, so no filter applies; 0 ("alle") also
            // filters nothing.
            if (SelectedAppointmentStaffFilter?.GarrilixId > 0)
                shown = shown.Where(i => i.StaffId == SelectedAppointmentStaffFilter.GarrilixId);
            if (SelectedAppointmentStateFilter?.GarrilixId > 0)
                shown = shown.Where(i => i.StateId == SelectedAppointmentStateFilter.GarrilixId);
            if (SelectedAppointmentTypeFilter?.GarrilixId > 0)
                shown = shown.Where(i => i.TypeId == SelectedAppointmentTypeFilter.GarrilixId);

            // Without a sort choice, 2 applies: by start ascending.
            switch (SelectedAppointmentsSortChoice?.Id ?? 2)
            {
                case 0:
                    shown = shown.OrderBy(i => i.Subject);
                    break;
                case 1:
                    shown = shown.OrderByDescending(i => i.Subject);
                    break;
                case 2:
                    shown = shown.OrderBy(i => i.DateFrom);
                    break;
                case 3:
                    shown = shown.OrderByDescending(i => i.DateFrom);
                    break;
                case 4:
                    shown = shown.OrderBy(i => i.OrderNumber);
                    break;
                case 5:
                    shown = shown.OrderByDescending(i => i.OrderNumber);
                    break;
            }

            AppointmentsSave = shown.ToList();
            Appointments = new ObservableCollection<AppointmentModel>(AppointmentsSave);
            // A search text narrows the fresh list again.
            if (!string.IsNullOrEmpty(SearchedAppointmentsText))
            {
                await SearchAppointmentsCommandExecute();
            }
        }

        private AppointmentModel PrepareAppointmentModel(Appointment appointment, OrderModel order, List<Staff> staffs, List<AppointmentType> types)
        {
            // StateString comes from AppointmentStates, so that list must be loaded first, as
            // LoadAppointments does.
            return new AppointmentModel
            {
                Id = appointment.Id,
                GarrilixId = appointment.GarrilixId,
                ClientId = appointment.ClientId,
                AppointmentId = appointment.GarrilixId,
                TypeId = appointment.TypeId,
                Subject = appointment.Subject,
                Info = appointment.Info,
                AddressId = appointment.GarrilixAddressId,
                OrderId = appointment.GarrilixOrderId,
                DateFrom = appointment.DateFrom,
                DateTo = appointment.DateTo,
                DateFixed = appointment.DateFixed,
                Location = appointment.Location,
                AllDayEvent = appointment.AllDayEvent,
                ZipCode = appointment.ZipCode,
                Valid = appointment.Valid,
                Visible = appointment.Visible,
                Deleted = appointment.Deleted,
                OwnerStaffId = appointment.GarrilixOwnerStaffId,
                ImportantId = appointment.GarrilixImportantId,
                StateId = appointment.StateId,
                StaffId = appointment.GarrilixStaffId,
                ForeignId = appointment.ForeignId,
                EquipmentEventId = appointment.EquipmentEventId,
                Street = order?.Street,
                StaffName = staffs.FirstOrDefault(i => i.GarrilixId == appointment.GarrilixStaffId)?.Name,
                TypeString = types.FirstOrDefault(i => i.GarrilixId == appointment.TypeId)?.Name,
                StateString = AppointmentStates.FirstOrDefault(i => i.GarrilixId == appointment.StateId)?.Name,
                OrderNumber = order?.DocumentNumber,
                OrderName1 = order?.Name1,
                OrderSubject = order?.Subject,
                OrderAddressDeliveryTextLine = order?.AddressDeliveryTextLine,
                OrderAddressDeliveryTextBlock = order?.AddressDeliveryTextBlock
            };
        }

        /// <summary>
        /// The calendar's marks for the shown appointments and the list of the selected day.
        /// </summary>
        private Task PrepareCalendarInlineEvents()
        {
            // The map is cleared first, so marks of an older list no longer resolve.
            inlineEventAppointments.Clear();
            var events = new CalendarEventCollection();
            foreach (var appointment in Appointments)
            {
                var inlineEvent = new CalendarInlineEvent
                {
                    StartTime = appointment.DateFrom,
                    EndTime = appointment.DateTo,
                    Subject = appointment.Subject,
                    IsAllDay = appointment.AllDayEvent == true
                };
                inlineEventAppointments[inlineEvent] = appointment;
                events.Add(inlineEvent);
            }
            CalendarInlineEvents = events;
            PrepareCalendarAppointments();
            return Task.CompletedTask;
        }

        private void PrepareCalendarAppointments()
        {
            // The day's list holds every appointment that begins on or before the selected date
            // and ends on or after it.
            CalendarAppointments = new ObservableCollection<AppointmentModel>(Appointments.Where(i => i.DateFrom.Date <= CalendarTabViewSelectedDate && i.DateTo.Date >= CalendarTabViewSelectedDate));
        }

        /// <summary>
        /// A filter or the sort was chosen: kept for the next start, the list shown again.
        /// </summary>
        private async Task ExecuteAppointmentPickerClosed()
        {
            // All pickers close, since one handler serves them all.
            AppointmentsFilterPickerIsOpenScheduler = false;
            AppointmentsStaffFilterPickerIsOpen = false;
            AppointmentsStateFilterPickerIsOpen = false;
            AppointmentsTypeFilterPickerIsOpen = false;
            AppointmentsSortChoicePickerIsOpen = false;
            OnPropertyChanged(nameof(AppointmentsFilterButtonName));

            // The choices go to App's properties for the next start; the staff filter is not
            // stored.
            await App.SetProperties("selected_Appointment_Filter_Id", SelectedAppointmentFilter?.Id.ToString() ?? string.Empty);
            await App.SetProperties("selected_Appointment_StateFilter_Id", SelectedAppointmentStateFilter?.GarrilixId.ToString() ?? string.Empty);
            await App.SetProperties("selected_Appointment_TypeFilter_GarrilixId", SelectedAppointmentTypeFilter?.GarrilixId.ToString() ?? string.Empty);
            await App.SetProperties("selected_Appointment_SortChoice_Id", SelectedAppointmentsSortChoice?.Id.ToString() ?? string.Empty);
            await ExecuteRefreshAppointmentsCommand();
        }

        private async Task ExecuteShowAppointmentContextMenuCommand(object e)
        {
            // The appointment comes directly or from a tap or hold of the list.
            var appointment = e as AppointmentModel ?? (e as Syncfusion.ListView.XForms.ItemTappedEventArgs)?.ItemData as AppointmentModel
                ?? (e as Syncfusion.ListView.XForms.ItemHoldingEventArgs)?.ItemData as AppointmentModel;
            await ShowAppointmentDetails(appointment);
        }

        private async Task ExecuteInlineAppointmentTapped(object e)
        {
            // Only a mark found in the map opens details.
            if ((e as InlineItemTappedEventArgs)?.InlineEvent is CalendarInlineEvent inlineEvent && inlineEventAppointments.TryGetValue(inlineEvent, out var appointment))
            {
                await ShowAppointmentDetails(appointment);
            }
        }

        /// <summary>
        /// The detail overlay of an appointment with its order, state and staff member.
        /// </summary>
        private async Task ShowAppointmentDetails(AppointmentModel appointment)
        {
            if (appointment == null)
                return;

            SelectedAppointmentListItem = appointment;
            // An appointment without order or with order id 0 gets no order.
            OrderFromAppointment = appointment.OrderId > 0 ? await _getOrderDataService.GetOrderModelByGarrilixId((int)appointment.OrderId) : null;
            // Set while the pickers are closed, so their setters save nothing.
            SelectedAppointmentState = AppointmentStates.FirstOrDefault(i => i.GarrilixId == appointment.StateId);
            SelectedAppointmentStaff = AppointmentStaffs.FirstOrDefault(i => i.GarrilixId == appointment.StaffId);
            appointmentDetailView = ShowOverlay(appointmentDetailView);
        }

        /// <summary>
        /// A change made on the appointment's detail overlay is saved, then the list is shown again.
        /// </summary>
        private async Task SaveAppointmentChange(Task change)
        {
            // The list is read only after the change is done.
            await change;
            await ExecuteRefreshAppointmentsCommand();
        }
        #endregion

        #region RECENTLY USED ITEMS
        /// <summary>
        /// The items last worked on, of the chosen type.
        /// </summary>
        public async Task LoadRecentlyUsedItems()
        {
            try
            {
                RecentlyUsedItemsTypeFilterPickerIsOpen = false;
                // Type 0 when nothing is selected; a null result becomes empty.
                var entities = await _recentlyUsedItemsDataService.GetAllRecentlyUsedItems(SelectedRecentlyUsedItemType?.Id ?? 0) ?? new List<RecentlyUsedItems>();
                // Only types present in the filter list are shown, newest first.
                var allowed = RecentlyUsedItemTypes.Select(i => i.Id).ToList();
                var models = new List<RecentlyUsedItemModel>();
                foreach (var entity in entities.Where(i => allowed.Contains((int)i.ItemType)).OrderByDescending(i => i.LastUsed))
                {
                    models.Add(await new RecentlyUsedItemModel().ConvertFromEntity(entity, _dbService));
                }
                RecentlyUsedItems = new ObservableCollection<RecentlyUsedItemModel>(models);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, filePath, nameof(LoadRecentlyUsedItems));
            }
        }

        /// <summary>
        /// A tapped item: its order can be made the active one.
        /// </summary>
        private async Task ExecuteShowRecentlyUsedItemContextMenuCommand(object e)
        {
            var item = e as RecentlyUsedItemModel ?? (e as Syncfusion.ListView.XForms.ItemTappedEventArgs)?.ItemData as RecentlyUsedItemModel;
            // Items without an order offer nothing.
            if (item == null || item.OrderGarrilixId <= 0)
                return;

            const string setActive = "Auftrag als aktiven Auftrag setzen";
            var choice = await _dialogService.ShowChoiceDialog(item.ItemName + ": " + item.Description, ChoiceDialogCancelButton, null, setActive);
            if (choice == setActive)
            {
                await SetActiveOrder(await _getOrderDataService.GetOrderModelByGarrilixId(item.OrderGarrilixId));
            }
        }
        #endregion
    }
}
