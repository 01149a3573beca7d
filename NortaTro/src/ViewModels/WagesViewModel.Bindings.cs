/*
 * Holds the bindable state, commands and injected services of the wages booking view model. Most
 * setters store a value and raise OnPropertyChanged only when the value differs from the stored
 * one. Several setters do more work. SelectedTeamMembersForBooking rebuilds its description label
 * and decides whether the start time may be edited. AmountString validates the text and parses it
 * into WageToEdit. The two search-text setters start a search, and Orders rebuilds OrdersHeader.
 * Every ICommand property builds a new Command that forwards to an Execute method. The constructor
 * only stores the injected services.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;

using NortaTro.Data.Entities;
using NortaTro.Models;
using NortaTro.Services;
using NortaTro.Services.Data;
using NortaTro.Services.Database;
using NortaTro.Services.Dialog;
using NortaTro.Services.Message;
using NortaTro.Services.HttpRequest;
using NortaTro.Views;

using Xamarin.Forms;

namespace NortaTro.ViewModels
{
    public partial class WagesViewModel : ViewModelBase
    {
        /// <summary>
        /// Starts as true, so the start time counts as editable until something turns it off.
        /// </summary>
        private bool _timeFromIsEnabled = true;

        private bool _settingEditTime = true;

        /// <summary>
        /// These are public fields, not properties. Assigning them raises no change notification,
        /// so a bound view will not refresh from them on its own.
        /// </summary>
        public string _settingWageGroup1Display = string.Empty;
        public string _settingWageGroup2Display = string.Empty;
        public string _settingWageGroup3Display = string.Empty;

        /// <summary>
        /// Each wage group collection starts empty rather than null, so bindings and item lookups
        /// have a list to work with before any groups are loaded.
        /// </summary>
        private ObservableCollection<WageGroup> _wage1Groups = new ObservableCollection<WageGroup>();


        private ObservableCollection<WageGroup> _wage2Groups = new ObservableCollection<WageGroup>();


        private ObservableCollection<WageGroup> _wage3Groups = new ObservableCollection<WageGroup>();



        /// <summary>
        /// These are private auto-properties that hold view instances for reuse; nothing in this
        /// class section creates or assigns them.
        /// </summary>
        private TeamSelectionView teamSelectionView { get; set; }

        private DateSelectionCalendarView dateSelectionCalendarView { get; set; }

        public string SelectDateString
        {
            // Falls back to _selectDateButtonName whenever the stored string is null or empty. For
            // example, setting "" stores "" and raises a notification, and the getter then returns
            // the button name.
            get => string.IsNullOrEmpty(_selectDateString) ? _selectDateButtonName : _selectDateString;
            set
            {
                if (_selectDateString != value)
                {
                    _selectDateString = value;
                    OnPropertyChanged();
                }
            }
        }

        public int CustomerInternalState
        {
            get => _customerInternalState;
            set
            {
                if (_customerInternalState != value)
                {
                    _customerInternalState = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsNavigationFromEditProofOfPerformance
        {
            get => _isNavigationFromEditProofOfPerformance;
            set
            {
                if (_isNavigationFromEditProofOfPerformance != value)
                {
                    _isNavigationFromEditProofOfPerformance = value;
                    // Writes the backing field instead of the OrderSelectionIsVisible property.
                    // Order selection is hidden when navigation comes from editing a proof of
                    // performance, but only this property's change notification is raised, not
                    // OrderSelectionIsVisible's.
                    _orderSelectionIsVisible = !_isNavigationFromEditProofOfPerformance;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The field initializer reads today's date when the view model is created. With the
        /// minimum and maximum both set to that day, only that one date is selectable until the
        /// bounds are changed.
        /// </summary>
        private DateTime _minimumSelectableDate = DateTime.Today.Date;

        public DateTime MinimumSelectableDate
        {
            get => _minimumSelectableDate;
            set
            {
                if (_minimumSelectableDate != value)
                {
                    _minimumSelectableDate = value;
                    OnPropertyChanged();
                }
            }
        }

        private DateTime _maximumSelectableDate = DateTime.Today.Date;

        public DateTime MaximumSelectableDate
        {
            get => _maximumSelectableDate;
            set
            {
                if (_maximumSelectableDate != value)
                {
                    _maximumSelectableDate = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// This is a plain auto-property, so replacing the list raises no change notification.
        /// </summary>
        public List<DateTime> ProofedDays { get; set; }

        public bool OrderSelectionIsVisible
        {
            get => _orderSelectionIsVisible;
            set
            {
                if (_orderSelectionIsVisible != value)
                {
                    _orderSelectionIsVisible = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The equality check compares references. Assigning a different collection notifies the
        /// view, while adding to or removing from the current collection relies on the collection's
        /// own change events.
        /// </summary>
        public ObservableCollection<Wage> ExistingWagesForSelectedDate
        {
            get => _existingWagesForSelectedDate;
            set
            {
                if (_existingWagesForSelectedDate != value)
                {
                    _existingWagesForSelectedDate = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// This is a plain auto-property, so setting it raises no notification.
        /// </summary>
        public Wage LastBooking { get; set; }

        public string Title
        {
            get => _title;
            set
            {
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged();
                }
            }
        }

        public WageModel WageToEdit
        {
            get => _wageToEdit;
            set
            {
                if (_wageToEdit != value)
                {
                    _wageToEdit = value;
                    OnPropertyChanged();
                }
            }
        }

        ObservableCollection<StaffModel> selectedTeamMembersForBooking = new ObservableCollection<StaffModel>();

        /// <summary>
        /// This setter has no equality check. Every assignment, even of the same collection,
        /// rebuilds the label, re-evaluates TimeFromIsEnabled and notifies the view.
        /// </summary>
        public ObservableCollection<StaffModel> SelectedTeamMembersForBooking
        {
            get => selectedTeamMembersForBooking;
            set
            {
                selectedTeamMembersForBooking = value;

                // The description label is refreshed first, before TimeFromIsEnabled is worked out
                // from the new selection.
                SetSelectedTeamMembersDescriptionLabel();

                //  check number of datasets of the same team to check wheather time from is editable or not
                if (WageToEdit?.Id != 0 && SelectedTeamMembersForBooking != null)
                {
                    // The enclosing check also passes when WageToEdit is null, because null != 0
                    // is true; only an Id of exactly 0 skips the block and leaves
                    // TimeFromIsEnabled as it was. A single selected member can always edit the
                    // start time.
                    if (SelectedTeamMembersForBooking.Count == 1)
                    {
                        TimeFromIsEnabled = true;
                    }
                    else if (wagesWithoutEnd != null)
                    {

                        // The team-member ids are the selected members' GarrilixId, matched
                        // against GarrilixStaffId on the wages that have no end time.
                        var distinctStartTimeCount = wagesWithoutEnd
                            .Where(i => SelectedTeamMembersForBooking.Select(j => j.GarrilixId).Contains(i.GarrilixStaffId)) //If the input list contains the element's ID
                            .ToList()
                            .Select(i => i.TimeFrom)
                            .Distinct()
                            .Count();

                        // The start time stays editable only if every matching open wage shares
                        // one TimeFrom. For example, open wages starting at 07:00, 07:00 and 08:00
                        // give a count of 2, which disables the field. No matching wages gives 0,
                        // which also disables it.
                        if (distinctStartTimeCount == 1)
                        {
                            TimeFromIsEnabled = true;
                        }
                        else
                        {
                            TimeFromIsEnabled = false;
                        }
                    }
                    else
                    {
                        // With no list of open wages loaded, there is nothing to compare, so the
                        // start time is left editable.
                        TimeFromIsEnabled = true;
                    }
                }

                // The notification for this property is raised last, after the label and
                // TimeFromIsEnabled have been updated.
                OnPropertyChanged();
            }
        }

        public string SelectedTeamMembersDescriptionLabel
        {
            get => _selectedTeamMembersDescriptionLabel;
            set
            {
                if (_selectedTeamMembersDescriptionLabel != value)
                {
                    _selectedTeamMembersDescriptionLabel = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Unlike most setters here, this one notifies on every assignment, even when the value
        /// does not change.
        /// </summary>
        public bool TeamMembersIsVisible
        {
            get => teamMembersIsVisible;
            set
            {
                teamMembersIsVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts as an empty TeamModel rather than null, so bindings to its members have an object
        /// to read before a team is assigned.
        /// </summary>
        TeamModel activeTeam = new TeamModel();

        public TeamModel ActiveTeam
        {
            get => activeTeam;
            set
            {
                if (activeTeam != value)
                {
                    activeTeam = value;
                    OnPropertyChanged();
                }
            }
        }

        ObservableCollection<StaffModel> teamMembersForSelection = new ObservableCollection<StaffModel>();

        public ObservableCollection<StaffModel> TeamMembersForSelection
        {
            get => teamMembersForSelection;
            set
            {
                if (teamMembersForSelection != value)
                {
                    teamMembersForSelection = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// This is a plain auto-property, so assigning it raises no change notification.
        /// </summary>
        public List<StaffModel> TeamMembersForSelectionSave { get; set; }

        public string SetTeamMembersButtonText
        {
            get => setTeamMembersButtonText;
            set
            {
                if (setTeamMembersButtonText != value)
                {
                    setTeamMembersButtonText = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool SelectAllTeamMembersButtonIsEnabled
        {
            get => selectAllTeamMembersButtonIsEnabled;
            set
            {
                if (selectAllTeamMembersButtonIsEnabled != value)
                {
                    selectAllTeamMembersButtonIsEnabled = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool SelectNoTeamMembersButtonIsEnabled
        {
            get => selectNoTeamMembersButtonIsEnabled;
            set
            {
                if (selectNoTeamMembersButtonIsEnabled != value)
                {
                    selectNoTeamMembersButtonIsEnabled = value;
                    OnPropertyChanged();
                }
            }
        }

        public string SearchedTeamMembersText
        {
            get => searchedTeamMembersText;
            set
            {
                if (searchedTeamMembersText != value)
                {
                    searchedTeamMembersText = value;
                    OnPropertyChanged();
                    // The search runs after the change notification and only when the text
                    // actually changed. Assigning the same text again does not repeat the search.
                    this.ExecuteSearchTeamMembers();
                }
            }
        }

        public int ActiveTeamTeamMembersCount
        {
            get => activeTeamTeamMembersCount;
            set
            {
                if (activeTeamTeamMembersCount != value)
                {
                    activeTeamTeamMembersCount = value;
                    OnPropertyChanged();
                }
            }
        }

        public string TeamTitle
        {
            get => _teamTitle;
            set
            {
                if (_teamTitle != value)
                {
                    _teamTitle = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool TeamLeaderIsSelected
        {
            get => _teamLeaderIsSelected;
            set
            {
                if (_teamLeaderIsSelected != value)
                {
                    _teamLeaderIsSelected = value;
                    OnPropertyChanged();
                }
            }
        }

        public string MessageText
        {
            get => messageText;
            set
            {
                if (messageText != value)
                {
                    messageText = value;
                    OnPropertyChanged();
                }
            }
        }

        public ObservableCollection<AppointmentState> AppointmentStates
        {
            get => appointmentStates;
            set
            {
                if (appointmentStates != value)
                {
                    appointmentStates = value;
                    OnPropertyChanged();
                }
            }
        }

        public AppointmentState SelectedAppointmentState
        {
            get => selectedAppointmentState;
            set
            {
                if (selectedAppointmentState != value)
                {
                    selectedAppointmentState = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// These backing fields are initialized to empty objects rather than null.
        /// </summary>
        ObservableCollection<WageTypeModel> wageTypeList = new ObservableCollection<WageTypeModel>();

        WageTypeModel selectedWageType = new WageTypeModel();

        public string AmountOrderString
        {
            get => _amountOrderString;
            set
            {
                if (_amountOrderString != value)
                {
                    _amountOrderString = value;
                    OnPropertyChanged();
                }
            }
        }

        public string AmountString
        {
            get => _amountString;
            set
            {
                if (_amountString != value)
                {
                    // An error is flagged when the text is empty or made only of zeros. For
                    // example, "00" becomes "" after the zeros are removed and is flagged, while
                    // "0,5" leaves ",5" and passes. The validation flags are set before, and
                    // regardless of, the WageToEdit check below.
                    if ((IsWageNumericType && string.IsNullOrEmpty(value)) || string.IsNullOrEmpty(value.Replace("0", "")))
                    {
                        DurationError = true;
                        DurationErrorText = "Anzahl darf nicht leer und muss größer als 0 sein.";
                    }
                    else
                    {
                        DurationError = false;
                    }

                    // Without a WageToEdit, only the validation flags change. _amountString keeps
                    // its old value and no notification for this property is raised.
                    if (WageToEdit != null)
                    {


                        // Dots are turned into commas so that input using either decimal separator
                        // parses with the comma-based format below. For example, "1.5" becomes
                        // "1,5" and parses to 1.5.
                        value = value.Replace('.', ',');

                        if (decimal.TryParse(value, NumberStyles.Any, new NumberFormatInfo() { NumberDecimalSeparator = "," }, out decimal valueAmountDecimal))
                        {
                            WageToEdit.Amount = valueAmountDecimal;

                            // When this setting is on, the ordered amount mirrors the parsed
                            // amount, so both fields hold the same number.
                            if (settingSetAmountOrderToDuration)
                            {
                                WageToEdit.AmountOrder = WageToEdit.Amount;
                            }

                            // The stored text is the comma-normalized version, so a view bound to
                            // this property shows "1,5" after "1.5" was entered.
                            _amountString = value;
                        }
                        else
                        {
                            // Text that does not parse, such as "abc", clears both the entity's
                            // amount (to null) and the displayed text (to an empty string).
                            WageToEdit.Amount = null;
                            _amountString = string.Empty;
                        }

                        // The notification is raised only in this branch, after WageToEdit and
                        // _amountString have both been updated.
                        OnPropertyChanged();
                    }
                }
            }
        }

        public bool AllEditableDaysProofed { get; set; } = false;

        /// <summary>
        /// The team-member setter reads this list when more than one member is selected. While it
        /// is null, the start time stays editable.
        /// </summary>
        private List<Wage> wagesWithoutEnd { get; set; }

        private List<Wage> sameTeamWages { get; set; }

        //Calendar events
        private bool CalendarIsOpening { get; set; }

        private string _searchedOrdersText = "";
        public string SearchedOrdersText
        {
            get => _searchedOrdersText;
            set
            {
                // This setter has no equality check, so every assignment, including the same text,
                // notifies the view and reruns the order search.
                _searchedOrdersText = value;
                OnPropertyChanged();
                this.SearchOrdersCommandExecute();
            }
        }

        public ObservableCollection<CustomTextBlock> CustomTextBlocks
        {
            get => _customTextBlocks;
            set
            {
                if (_customTextBlocks != value)
                {
                    _customTextBlocks = value;
                    OnPropertyChanged();
                }
            }
        }

        private string textBlockTarget { get; set; }
        private string textBlockText { get; set; }

        public ObservableCollection<OrderModel> Orders
        {
            get => _orders;
            set
            {
                if (_orders != value)
                {
                    _orders = value;
                    OnPropertyChanged();
                    // The header is rebuilt from the count at the moment the collection is
                    // replaced. For example, three orders give "Aufträge (3)". Adding to or
                    // removing from the same collection later does not update the header.
                    OrdersHeader = "Aufträge (" + _orders.Count.ToString() + ")";
                }
            }
        }

        public OrderModel SelectedOrderListItem
        {
            get => _selectedOrderListItem;
            set
            {
                if (_selectedOrderListItem != value)
                {
                    _selectedOrderListItem = value;
                    OnPropertyChanged();
                }
            }
        }

        OrdersViewWages ordersViewWages { get; set; }

        public string OrdersHeader
        {
            get => _ordersHeader;
            set
            {
                if (_ordersHeader != value)
                {
                    _ordersHeader = value;
                    OnPropertyChanged();
                }
            }
        }

        //   services
        public MobileProfileDataService _mobileProfileDataService { get;}
        /// <summary>
        /// These are get-only auto-properties, so they can be set only in the constructor.
        /// </summary>
        private GetOrderDataService _getOrderDataService { get; }
        private DeliveryNoteDataService _deliveryNoteDataService { get; }
        private ProofOfPerformanceDataService _proofOfPerformanceDataService { get; }
        private WageTypeDataService _wageTypeDataService { get; }
        private WageDataService _wageDataService { get; }
        private DocuDataService _docuDataService { get; }
        private OrderDataService _orderDataService { get; }
        private StaffDataService _staffDataService { get; }
        private IDbService _dbService { get; }
        public StaffDayDataService _staffDayDataService { get; }
        private OrderPartialGroupDataService _orderPartialGroupDataService { get; }
        private TeamDataService _teamDataService { get; }
        private AppointmentDataService _appointmentDataService { get; }
        private WageGroupDataService _wageGroupDataService { get; }
        private CustomTextBlockDataService _customTextBlockDataService { get; }


        /// <summary>
        /// Each command property is expression-bodied, so every read creates a new Command
        /// instance. A binding keeps whichever instance it read.
        /// </summary>
        public ICommand TimeFromButtonClicked => new Command(() => ExecuteTimeFromButtonClicked());

        /// <summary>
        /// Passes null to the Execute method, which is the only argument this command path ever
        /// supplies.
        /// </summary>
        public ICommand SetStartTimeNowButtonClicked => new Command(() => ExecuteSetStartTimeNowButtonClicked(null));

        public ICommand SetEndTimeNowButtonClicked => new Command(() => ExecuteSetEndTimeNowButtonClicked(null));

        public ICommand SetEndTimeEmptyButtonClicked => new Command(() => ExecuteSetEndTimeEmptyButtonClicked());

        public ICommand TimeToButtonClicked => new Command(() => ExecuteTimeToButtonClicked());

        public ICommand TimeFromPickerChangedCommand => new Command(() => ExecuteTimeFromPickerChangedCommand());

        public ICommand TimeToPickerChangedCommand => new Command(() => ExecuteTimeToPickerChangedCommand());

        /// <summary>
        /// The async lambda is given to Command as a plain action. Command therefore returns at the
        /// first await and does not wait for the booking team edit to finish.
        /// </summary>
        public ICommand EditTeamForBookingButtonClicked => new Command(async () => await ExecuteEditTeamForBookingButtonClicked());

        public ICommand TeamMemberListSelectionChangedCommand => new Command(() => ExecuteTeamMemberListSelectionChangedCommand());

        public ICommand SetTeamMembersButtonClicked => new Command(() => ExecuteSetTeamMembersButtonClicked());

        public ICommand TeamMemberCheckboxClickedCommand => new Command(() => ExecuteTeamMemberCheckboxClickedCommand());

        /// <summary>
        /// The command parameter is accepted but ignored; both select buttons call their Execute
        /// methods without any argument.
        /// </summary>
        public ICommand SelectAllTeamMembersButtonClicked => new Command<object>((e) => ExecuteSelectAllTeamMembersButtonClicked());

        public ICommand SelectNoTeamMembersButtonClicked => new Command<object>((e) => ExecuteSelectNoTeamMembersButtonClicked());

        /// <summary>
        /// The binding's command parameter is passed on unchanged to the booking handler.
        /// </summary>
        public ICommand OnBookingCommand => new Command<object>(async (e) => await ExecuteOnBookingCommand(e));

        public ICommand WageTypeButtonClicked => new Command(() => ExecuteWageTypeButtonClicked());

        public ICommand WageTypePickerClosedCommand => new Command(() => ExecuteWageTypePickerClosedCommand());

        public ICommand WageGroup1ButtonClicked => new Command(() => ExecuteWageGroup1ButtonClicked());

        public ICommand WageGroup1PickerClosedCommand => new Command(() => ExecuteWageGroup1PickerClosedCommand());

        public ICommand WageGroup2ButtonClicked => new Command(() => ExecuteWageGroup2ButtonClicked());

        public ICommand WageGroup2PickerClosedCommand => new Command(() => ExecuteWageGroup2PickerClosedCommand());

        public ICommand WageGroup3ButtonClicked => new Command(() => ExecuteWageGroup3ButtonClicked());

        public ICommand WageGroup3PickerClosedCommand => new Command(() => ExecuteWageGroup3PickerClosedCommand());

        public ICommand AppointmentStateButtonClicked => new Command(() => ExecuteAppointmentStateButtonClicked());

        public ICommand OrderPartialGroupButtonClicked => new Command(() => ExecuteOrderPartialGroupButtonClicked());

        public ICommand TimeFromPickerClosedCommand => new Command(() => ExecuteTimeFromPickerClosedCommand());

        public ICommand TimeToPickerClosedCommand => new Command(() => ExecuteTimeToPickerClosedCommand());

        public ICommand TimeFromEditorUnfocusedCommand => new Command(() => ExecuteTimeFromEditorUnfocusedCommand());

        public ICommand TimeToEditorUnfocusedCommand => new Command(() => ExecuteTimeToEditorUnfocusedCommand());

        public ICommand DateEditorUnfocusedCommand => new Command(() => ExecuteDateEditorUnfocusedCommand());

        public ICommand AmountOrderEditorUnfocusedCommand => new Command(() => ExecuteAmountOrderEditorUnfocusedCommand());

        public ICommand OpenCalendarButtonClickedCommand => new Command(() => OpenCalendarButtonClicked());

        public ICommand CalendarSelectTodayClicked => new Command(() => ExecuteCalendarSelectTodayClicked());

        public ICommand PossiblyMandatoryFieldsChangedCommand => new Command(() => ExecutePossiblyMandatoryFieldsChangedCommand());

        public ICommand DeleteWageButtonClickedCommand => new Command(async () => await this.ExecuteDeleteWageButtonClickedCommand());

        public ICommand ContinueFromExistingWageButtonClicked => new Command(async () => await this.ExecuteContinueFromExistingWageButtonClicked());

        public ICommand GetTextBlockButtonClicked => new Command<object>(async (e) => await this.ExecuteGetTextBlockButtonClicked(e));

        public ICommand AddTextBlockButtonClicked => new Command<object>(async (e) => await this.ExecuteAddTextBlockButtonClicked(e));

        public ICommand PromptDialogCompletionButtonClicked => new Command(async () => await this.ExecutePromptDialogCompletionButtonClicked());

        public ICommand ChangeOrderFavoriteStatusClicked => new Command<object>(async (e) => await this.ExecuteChangeOrderFavoriteStatusClicked(e));

        /// <summary>
        /// Unlike most commands here, this one is synchronous and passes the command parameter on
        /// to the handler.
        /// </summary>
        public ICommand SetOrderButtonClicked => new Command<object>((e) => ExecuteSetOrderButtonClicked(e));

        public ICommand EditOrderButtonClickedCommand => new Command(async () => await this.ExecuteEditOrderButtonClickedCommand());

        /// <summary>
        /// The second lambda is the can-execute check. The command reports itself disabled whenever
        /// CalendarIsOpening is true at the moment CanExecute is queried.
        /// </summary>
        public ICommand CloseCalendarView => new Command(() => ExecuteCloseCalendarView(), () => !this.CalendarIsOpening);

        /// <summary>
        /// Five services go to the base class. The remaining data services are stored for use by
        /// the Execute methods, and no data is loaded at construction.
        /// </summary>
        public WagesViewModel(IDialogService dialogService,
                      Services.INavigationService navigationService,
                      IHttpRequestService httpRequestService,
                      IMessageService messageService,
                      LogService logService,
                      

                      MobileProfileDataService mobileProfileDataService,
                      GetOrderDataService getOrderDataService,
                      DeliveryNoteDataService deliveryNoteDataService,
                      ProofOfPerformanceDataService proofOfPerformanceDataService,
                      WageTypeDataService wageTypeDataService,
                      WageDataService wageDataService,
                      DocuDataService docuDataService,
                      OrderDataService orderDataService,
                      StaffDataService staffDataService,
                      IDbService dbService,
                      OrderPartialGroupDataService orderPartialGroupDataService,
                      StaffDayDataService staffDayDataService,
                      TeamDataService teamDataService,
                      AppointmentDataService appointmentDataService,
                      WageGroupDataService wageGroupDataService,
                      CustomTextBlockDataService customTextBlockDataService

            ) : base(dialogService, navigationService, httpRequestService, messageService, logService)
        {
            // Only references are stored here; no service is called during construction.
            _mobileProfileDataService = mobileProfileDataService;
            _orderDataService = orderDataService;
            _deliveryNoteDataService = deliveryNoteDataService;
            _proofOfPerformanceDataService = proofOfPerformanceDataService;
            _wageTypeDataService = wageTypeDataService;
            _wageDataService = wageDataService;
            _docuDataService = docuDataService;
            _orderDataService = orderDataService;
            _getOrderDataService = getOrderDataService;
            _staffDataService = staffDataService;
            _dbService = dbService;
            _orderPartialGroupDataService = orderPartialGroupDataService;
            _staffDayDataService = staffDayDataService;
            _teamDataService = teamDataService;
            _appointmentDataService = appointmentDataService;
            _wageGroupDataService = wageGroupDataService;
            _customTextBlockDataService = customTextBlockDataService;

        }
    }
}
