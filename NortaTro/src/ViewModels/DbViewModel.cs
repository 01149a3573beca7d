/*
 * Lists the tables known to a SQLite connection on the app database file and lets the user pick
 * one. The chosen table's rows are loaded into one bindable collection of objects, and selected
 * rows can be deleted. The constructor opens its own connection, builds index and name pairs from
 * its table mappings sorted by name, and preselects TransferStack; InitializeAsync then loads that
 * table. Closing the table picker maps the chosen name through a switch to an entity type, fetches
 * that table through the db service and copies the rows into DataToShow. Deletion goes through the
 * private connection and then reloads the current table. Escape and the back button first close an
 * open picker or overlay.
 */
using NortaTro.Data.Entities;
using NortaTro.Models;
using NortaTro.Services;
using NortaTro.Services.Data;
using NortaTro.Services.Database;
using NortaTro.Services.Dialog;
using NortaTro.Services.HttpRequest;
using NortaTro.Services.Message;
using SQLite;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace NortaTro.ViewModels
{
    /// <summary>
    /// This ViewModel provides functionalities to display and manipulate data inside the app internal database
    /// </summary>
    public class DbViewModel : ViewModelBase
    {
        /// <summary>
        /// Private connection used for two things only: reading table mappings in the constructor
        /// and deleting rows. All reads for display go through _dbService instead.
        /// </summary>
        private readonly SQLiteConnection db;

        /// <summary>
        /// Rows are held as object so one collection type can carry whichever entity type the
        /// selected table maps to.
        /// </summary>
        private ObservableCollection<object> _dataToShow;
        private bool _tableSelectionIsOpen;
        /// <summary>
        /// Pairs of the table's position in name order and its table name. The key is only that
        /// running index.
        /// </summary>
        private List<KeyValuePair<int, string>> _tablesForSelectionItems;
        /// <summary>
        /// KeyValuePair is a struct, so when no table matches, this holds the default pair (0,
        /// null) rather than null.
        /// </summary>
        private KeyValuePair<int, string> _selectedTableToLoad;

        public ICommand SelectTableButtonClicked => new Command(() => ExecuteSelectTableButtonClicked());
        public ICommand TableSelectionClosed => new Command(async () => await ExecuteTableSelectionClosed());

        /// <summary>
        /// Replacing the whole collection and raising the notification is how the view picks up a
        /// newly loaded table.
        /// </summary>
        public ObservableCollection<object> DataToShow
        {
            get => _dataToShow;
            set
            {
                _dataToShow = value;
                OnPropertyChanged(nameof(DataToShow));
            }
        }

        /// <summary>
        /// Bound to the visibility of the table picker. It is opened by the select button and
        /// closed by ExecuteTableSelectionClosed or CloseDetailViews.
        /// </summary>
        public bool TableSelectionIsOpen
        {
            get => _tableSelectionIsOpen;
            set
            {
                _tableSelectionIsOpen = value;
                OnPropertyChanged(nameof(TableSelectionIsOpen));
            }
        }

        /// <summary>
        /// Notification fires only when a different list instance is assigned. Items added to the
        /// existing list raise none, so the list must be filled before the view reads it, as the
        /// constructor does.
        /// </summary>
        public List<KeyValuePair<int, string>> TablesForSelectionItems
        {
            get => _tablesForSelectionItems;
            set
            {
                if (_tablesForSelectionItems != value)
                {
                    _tablesForSelectionItems = value;
                    OnPropertyChanged(nameof(TablesForSelectionItems));
                }
            }
        }

        public KeyValuePair<int, string> SelectedTableToLoad
        {
            get => _selectedTableToLoad;
            set
            {
                _selectedTableToLoad = value;
                OnPropertyChanged(nameof(SelectedTableToLoad));
            }
        }
        private IDbService _dbService { get; }
        
        public DbViewModel(
            IDialogService dialogService,
            INavigationService navigationService,
            IHttpRequestService httpRequestService,
            IMessageService messageService,
            LogService logService,
            IDbService dbService) : base(dialogService, navigationService, httpRequestService, messageService, logService)
        {
            _dbService = dbService;

            // The list is assigned before the loop so the Add calls below have a target.
            TablesForSelectionItems = new List<KeyValuePair<int, string>>();

            // In sqlite-net the second argument is storeDateTimeAsTicks, so DateTime values on
            // this connection are read and written as ticks.
            db = new SQLiteConnection(App.DbPath, true);

            // set TablesForSelectionItems
            int i = 0;
            // Mappings are ordered by TableName so each key follows alphabetical order. For
            // example, the first name gets key 0 and the next gets key 1.
            foreach (var table in db.TableMappings.OrderBy(m => m.TableName))
            {
                TablesForSelectionItems.Add(new KeyValuePair<int, string>(i, table.TableName.ToString()));
                i++;
            }

            // set default table to show
            SelectedTableToLoad = TablesForSelectionItems.Where(t => t.Value == "TransferStack").FirstOrDefault();
        }
        
        /// <summary>
        /// ExecuteTableSelectionClosed already clears IsBusy when its load finishes, so the reset
        /// here only repeats that after the load returns.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            IsBusy = true;

            await base.InitializeAsync(navigationData);
            await ExecuteTableSelectionClosed();

            IsBusy = false;
        }

        /// <summary>
        /// Only the "Escape" key string has an effect; any other key is ignored.
        /// </summary>
        public void OnKeyDown(string key)
        {
            if (key == "Escape")
            {
                CloseDetailViews();
            }
        }

        /// <summary>
        /// The first back press only closes an open picker or overlay. Navigation to the settings
        /// view model happens only when nothing was open.
        /// </summary>
        public override async Task BackButtonPressed()
        {
            bool detailViewLoaded = CloseDetailViews();

            if (!detailViewLoaded)
            {
                await _navigationService.NavigateToAsync<SettingsViewModel>();
            }
        }

        /// <summary>
        /// Returns true when the picker or the base-class overlay was open, after closing both, and
        /// false when neither was open. The counter can only reach 0 or 1, because a single
        /// condition increments it.
        /// </summary>
        public bool CloseDetailViews()
        {
            int numOpenViews = 0;

            if (TableSelectionIsOpen || OverlayIsVisible)
            {
                numOpenViews++;
            }

            if (numOpenViews > 0)
            {
                TableSelectionIsOpen = false;

                // ClearOverlay is called even if only the picker was open, so both views end up
                // closed together.
                ClearOverlay();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Only opens the picker. The chosen table is loaded later, when the picker closes and
        /// ExecuteTableSelectionClosed runs.
        /// </summary>
        public void ExecuteSelectTableButtonClicked()
        {
            TableSelectionIsOpen = true;
        }

        /// <summary>
        /// Hides the picker first, then loads the table named by SelectedTableToLoad. The same
        /// method is reused for the initial load and for refreshing after deletes.
        /// </summary>
        public async Task ExecuteTableSelectionClosed()
        {
            IsBusy = true;
            TableSelectionIsOpen = false;

            // Case labels must match the table names from the mappings exactly, while the entity
            // types often have other names. For example, "Activities" loads Activity and
            // "OrdersPos" loads OrderPos. A table name with no case falls to default.
            switch (SelectedTableToLoad.Value)
            {
                case "AccessToken":
                    DataToShow = PrepareObjectList<AccessToken>(await _dbService.GetDbTable<AccessToken>());
                    break;
                case "Activities":
                    DataToShow = PrepareObjectList<Activity>(await _dbService.GetDbTable<Activity>());
                    break;
                case "ActivityTypes":
                    DataToShow = PrepareObjectList<ActivityType>(await _dbService.GetDbTable<ActivityType>());
                    break;
                case "AddressComObjects":
                    DataToShow = PrepareObjectList<AddressComObject>(await _dbService.GetDbTable<AddressComObject>());
                    break;
                case "Addresses":
                    DataToShow = PrepareObjectList<Address>(await _dbService.GetDbTable<Address>());
                    break;
                case "AppointmentResources":
                    DataToShow = PrepareObjectList<AppointmentResource>(await _dbService.GetDbTable<AppointmentResource>());
                    break;
                case "AppointmentStaffAssign":
                    DataToShow = PrepareObjectList<AppointmentStaffAssign>(await _dbService.GetDbTable<AppointmentStaffAssign>());
                    break;
                case "AppointmentStates":
                    DataToShow = PrepareObjectList<AppointmentState>(await _dbService.GetDbTable<AppointmentState>());
                    break;
                case "AppointmentTypes":
                    DataToShow = PrepareObjectList<AppointmentType>(await _dbService.GetDbTable<AppointmentType>());
                    break;
                case "Appointments":
                    DataToShow = PrepareObjectList<Appointment>(await _dbService.GetDbTable<Appointment>());
                    break;
                case "ArticleGroupAssigns":
                    DataToShow = PrepareObjectList<ArticleGroupAssign>(await _dbService.GetDbTable<ArticleGroupAssign>());
                    break;
                case "ArticleGroups":
                    DataToShow = PrepareObjectList<ArticleGroup>(await _dbService.GetDbTable<ArticleGroup>());
                    break;
                case "Articles":
                    DataToShow = PrepareObjectList<Article>(await _dbService.GetDbTable<Article>());
                    break;
                case "ChecklistFields":
                    DataToShow = PrepareObjectList<ChecklistField>(await _dbService.GetDbTable<ChecklistField>());
                    break;
                case "Checklists":
                    DataToShow = PrepareObjectList<Checklist>(await _dbService.GetDbTable<Checklist>());
                    break;
                case "Clients":
                    DataToShow = PrepareObjectList<Client>(await _dbService.GetDbTable<Client>());
                    break;
                case "ComTypes":
                    DataToShow = PrepareObjectList<ComType>(await _dbService.GetDbTable<ComType>());
                    break;
                case "CustomTextBlocks":
                    DataToShow = PrepareObjectList<CustomTextBlock>(await _dbService.GetDbTable<CustomTextBlock>());
                    break;
                case "DeliveryNotePos":
                    DataToShow = PrepareObjectList<DeliveryNotePos>(await _dbService.GetDbTable<DeliveryNotePos>());
                    break;
                case "DeliveryNotes":
                    DataToShow = PrepareObjectList<DeliveryNote>(await _dbService.GetDbTable<DeliveryNote>());
                    break;
                case "Docu":
                    DataToShow = PrepareObjectList<Docu>(await _dbService.GetDbTable<Docu>());
                    break;
                // This name is loaded with the DocuAddressAssign entity type.
                case "DocuAddressAssign":
                    DataToShow = PrepareObjectList<DocuAddressAssign>(await _dbService.GetDbTable<DocuAddressAssign>());
                    break;
                case "DocuAttribute":
                    DataToShow = PrepareObjectList<DocuAttribute>(await _dbService.GetDbTable<DocuAttribute>());
                    break;
                case "DocuAttributeAssign":
                    DataToShow = PrepareObjectList<DocuAttributeAssign>(await _dbService.GetDbTable<DocuAttributeAssign>());
                    break;
                case "DocuFile":
                    DataToShow = PrepareObjectList<DocuFile>(await _dbService.GetDbTable<DocuFile>());
                    break;
                case "DocuState":
                    DataToShow = PrepareObjectList<DocuState>(await _dbService.GetDbTable<DocuState>());
                    break;
                case "DocuType":
                    DataToShow = PrepareObjectList<DocuType>(await _dbService.GetDbTable<DocuType>());
                    break;
                case "DocumentOrderMemberAssign":
                    DataToShow = PrepareObjectList<DocumentOrderMemberAssign>(await _dbService.GetDbTable<DocumentOrderMemberAssign>());
                    break;
                case "GarrilixSetting":
                    DataToShow = PrepareObjectList<GarrilixSetting>(await _dbService.GetDbTable<GarrilixSetting>());
                    break;
                case "Log":
                    DataToShow = PrepareObjectList<Log>(await _dbService.GetDbTable<Log>());
                    break;
                case "MemberType":
                    DataToShow = PrepareObjectList<MemberType>(await _dbService.GetDbTable<MemberType>());
                    break;
                case "MobileSettingProfileSettings":
                    DataToShow = PrepareObjectList<MobileSettingProfileSetting>(await _dbService.GetDbTable<MobileSettingProfileSetting>());
                    break;
                case "MobileSettingProfiles":
                    DataToShow = PrepareObjectList<MobileSettingProfile>(await _dbService.GetDbTable<MobileSettingProfile>());
                    break;
                case "Orders":
                    DataToShow = PrepareObjectList<Order>(await _dbService.GetDbTable<Order>());
                    break;
                case "OrderPartialGroups":
                    DataToShow = PrepareObjectList<OrderPartialGroup>(await _dbService.GetDbTable<OrderPartialGroup>());
                    break;
                case "OrdersPos":
                    DataToShow = PrepareObjectList<OrderPos>(await _dbService.GetDbTable<OrderPos>());
                    break;
                case "ProofOfPerformanceChecklistAssigns":
                    DataToShow = PrepareObjectList<ProofOfPerformanceChecklistAssign>(await _dbService.GetDbTable<ProofOfPerformanceChecklistAssign>());
                    break;
                case "ProofOfPerformancePos":
                    DataToShow = PrepareObjectList<ProofOfPerformancePos>(await _dbService.GetDbTable<ProofOfPerformancePos>());
                    break;
                case "ProofOfPerformances":
                    DataToShow = PrepareObjectList<ProofOfPerformance>(await _dbService.GetDbTable<ProofOfPerformance>());
                    break;
                case "RecentOrders":
                    DataToShow = PrepareObjectList<RecentOrder>(await _dbService.GetDbTable<RecentOrder>());
                    break;
                case "ScheduleTask":
                    DataToShow = PrepareObjectList<ScheduleTask>(await _dbService.GetDbTable<ScheduleTask>());
                    break;
                case "Setting":
                    DataToShow = PrepareObjectList<Setting>(await _dbService.GetDbTable<Setting>());
                    break;
                case "StaffDays":
                    DataToShow = PrepareObjectList<StaffDay>(await _dbService.GetDbTable<StaffDay>());
                    break;
                case "StaffLocation":
                    DataToShow = PrepareObjectList<StaffLocation>(await _dbService.GetDbTable<StaffLocation>());
                    break;
                case "StaffLocalSetting":
                    DataToShow = PrepareObjectList<StaffLocalSetting>(await _dbService.GetDbTable<StaffLocalSetting>());
                    break;
                case "StaffMonths":
                    DataToShow = PrepareObjectList<StaffMonth>(await _dbService.GetDbTable<StaffMonth>());
                    break;
                case "StaffWageAccounts":
                    DataToShow = PrepareObjectList<StaffWageAccount>(await _dbService.GetDbTable<StaffWageAccount>());
                    break;
                case "StaffLicense":
                    DataToShow = PrepareObjectList<StaffLicense>(await _dbService.GetDbTable<StaffLicense>());
                    break;
                case "Staffs":
                    DataToShow = PrepareObjectList<Staff>(await _dbService.GetDbTable<Staff>());
                    break;
                case "SysComTypes":
                    DataToShow = PrepareObjectList<SysComType>(await _dbService.GetDbTable<SysComType>());
                    break;
                case "SysMobileSettings":
                    DataToShow = PrepareObjectList<SysMobileSetting>(await _dbService.GetDbTable<SysMobileSetting>());
                    break;
                case "TeamAssigns":
                    DataToShow = PrepareObjectList<TeamAssign>(await _dbService.GetDbTable<TeamAssign>());
                    break;
                case "Teams":
                    DataToShow = PrepareObjectList<Team>(await _dbService.GetDbTable<Team>());
                    break;
                case "TextBlock":
                    DataToShow = PrepareObjectList<TextBlock>(await _dbService.GetDbTable<TextBlock>());
                    break;
                case "TextBlockGroup":
                    DataToShow = PrepareObjectList<TextBlockGroup>(await _dbService.GetDbTable<TextBlockGroup>());
                    break;
                case "TimeModels":
                    DataToShow = PrepareObjectList<TimeModel>(await _dbService.GetDbTable<TimeModel>());
                    break;
                case "TransferStack":
                    DataToShow = PrepareObjectList<TransferStack>(await _dbService.GetDbTable<TransferStack>());
                    break;
                case "WageAccountTypes":
                    DataToShow = PrepareObjectList<WageAccountType>(await _dbService.GetDbTable<WageAccountType>());
                    break;
                case "WageGroups":
                    DataToShow = PrepareObjectList<WageGroup>(await _dbService.GetDbTable<WageGroup>());
                    break;
                case "WageTypes":
                    DataToShow = PrepareObjectList<WageType>(await _dbService.GetDbTable<WageType>());
                    break;
                case "Wages":
                    DataToShow = PrepareObjectList<Wage>(await _dbService.GetDbTable<Wage>());
                    break;
                default:
                    // ObservableCollection<dynamic> is ObservableCollection<object> at runtime, so
                    // it can be assigned to DataToShow and shows an empty list.
                    DataToShow = new ObservableCollection<dynamic>();
                    break;
            }
            IsBusy = false;
        }

        /// <summary>
        /// Copies each entity into a new collection of object in list order, which lets every typed
        /// table share the one DataToShow type. An empty list gives an empty collection.
        /// </summary>
        private ObservableCollection<object> PrepareObjectList<T>(List<T> entitiesList)
        {
            ObservableCollection<object> result = new ObservableCollection<object>();
            foreach (var entity in entitiesList)
            {
                result.Add(entity);
            }

            return result;
        }

        /// <summary>
        /// sqlite-net's Delete(object) removes the row matching the object's mapped primary key in
        /// the table mapped for its runtime type. Each selected item is deleted one by one. The
        /// current table is then reloaded, so DataToShow is replaced by the rows that remain.
        /// </summary>
        public async void ExecuteDeleteElementCommand(ObservableCollection<object> selectedItems)
        {
            foreach (var item in selectedItems)
            {
                db.Delete(item);
            }

            await ExecuteTableSelectionClosed();
        }
    }
}
