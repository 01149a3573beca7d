/*
 * Takes a base wage booking passed in on navigation and lets the user copy it to several staff
 * members by scanning their NFC tags, adding each of them to a temporary day team as well.
 * InitializeAsync loads the mobile settings, the staff list and the wage type, decides whether
 * bookings may take the current time, and finds or creates the day team. Current_OnMessageReceived
 * matches a scanned tag to a staff member, or lets the user assign an unknown tag to one, then
 * calls AddStaffToWage, which inserts the copied Wage and calls AddStaffToTempTeam.
 * SubscribeEvents must run before NFC status and tag events reach this view model. Results reach
 * the main view only through the static App flags mainViewLoadWages, mainViewLoadTeam and
 * activeTeamGarrilixId.
 */
using Acr.UserDialogs;
using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Helpers;
using NortaTro.Models;
using NortaTro.Services;
using NortaTro.Services.Data;
using NortaTro.Services.Dialog;
using NortaTro.Services.HttpRequest;
using NortaTro.Services.Message;
using NortaTro.Views;
using Plugin.NFC;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace NortaTro.ViewModels
{
    public class TempTeamViewModel : ViewModelBase
    {
        #region DataServices
        /// <summary>
        /// The data services are get-only and assigned once in the constructor.
        /// </summary>
        private TeamDataService _teamDataService { get; }

        private MobileProfileDataService _mobileProfileDataService { get; }

        private StaffDataService _staffDataService { get; }

        private WageTypeDataService _wageTypeDataService { get; }

        private WageDataService _wageDataService { get; }
        #endregion

        #region Properties
        private WageModel _baseWage;
        private WageType _baseWageWageType;
        private Staff _baseWageStaff;
        /// <summary>
        /// Starts as true so that a first assignment of false in InitializeAsync counts as a change
        /// and runs the setter's BookRealTime rule.
        /// </summary>
        private bool _settingEditTime = true;
        private bool _bookRealTime;
        private bool _bookRealTimeIsPossible; 

        /// <summary>
        /// When the edit-time setting turns off, BookRealTime is forced on so that new bookings
        /// take the current time where that is possible; the change event is raised only for a real
        /// change.
        /// </summary>
        public bool settingEditTime
        {
            get => _settingEditTime;
            set
            {
                if (_settingEditTime != value)
                {
                    _settingEditTime = value;

                    if (!_settingEditTime)
                    {
                        this.BookRealTime = true;
                    }

                    OnPropertyChanged(nameof(settingEditTime));
                }
            }
        }

        /// <summary>
        /// Read once in InitializeAsync; it decides whether a day team is created and whether
        /// AddStaffToTempTeam does anything.
        /// </summary>
        private bool settingEnableTempTeams
        {
            get; set;
        }

        /// <summary>
        /// Stays null when no day team exists and temp teams are disabled.
        /// </summary>
        public Team TempTeam { get; set; }

        public WageModel BaseWage
        {
            get => _baseWage;
            set
            {
                if (_baseWage != value)
                {
                    _baseWage = value; OnPropertyChanged(nameof(BaseWage));
                }
            }
        }

        public WageType BaseWageWageType
        {
            get => _baseWageWageType;
            set
            {
                if (_baseWageWageType != value)
                {
                    _baseWageWageType = value; OnPropertyChanged(nameof(BaseWageWageType));
                }
            }
        }

        public Staff BaseWageStaff
        {
            get => _baseWageStaff;
            set
            {
                if (_baseWageStaff != value)
                {
                    _baseWageStaff = value; OnPropertyChanged(nameof(BaseWageStaff));
                }
            }
        }

        /// <summary>
        /// Unlike the other properties, this setter raises the change event even when the value is
        /// unchanged.
        /// </summary>
        public bool BookRealTime { get => _bookRealTime; set { _bookRealTime = value; OnPropertyChanged(nameof(BookRealTime)); } }

        public bool BookRealTimeIsPossible
        {
            get => _bookRealTimeIsPossible;
            set
            {
                if (_bookRealTimeIsPossible != value)
                {
                    _bookRealTimeIsPossible = value;
                    OnPropertyChanged(nameof(BookRealTimeIsPossible));
                }
            }
        }

        /// <summary>
        /// Keeps SubscribeEvents from attaching the same handlers twice; UnsubscribeEvents clears
        /// it.
        /// </summary>
        private bool _eventsAlreadySubscribed = false;

        private bool _deviceIsListening = false;
        public bool DeviceIsListening
        {
            get => _deviceIsListening;
            set
            {
                _deviceIsListening = value;
                OnPropertyChanged(nameof(DeviceIsListening));
            }
        }

        private bool _nfcIsEnabled;
        /// <summary>
        /// NfcIsDisabled is derived from this value, so its change event is raised here too.
        /// </summary>
        public bool NfcIsEnabled
        {
            get => _nfcIsEnabled;
            set
            {
                _nfcIsEnabled = value;
                OnPropertyChanged(nameof(NfcIsEnabled));
                OnPropertyChanged(nameof(NfcIsDisabled));
            }
        }

        public bool NfcIsDisabled => !NfcIsEnabled;

        /// <summary>
        /// Each read of this property builds a new Command.
        /// </summary>
        public ICommand SwitchNfcListeningCommand => new Command(async () => await ExecuteSwitchNfcListeningCommand());

        /// <summary>
        /// Re-entry guard for Current_OnMessageReceived, so a second tag read while one is being
        /// handled is ignored.
        /// </summary>
        public bool MessageReceivedIsBusy { get; set; } = false;
        #endregion

        #region ViewStuff
        private List<Staff> _staffs;
        public List<Staff> Staffs
        {
            get => _staffs;
            set
            {
                _staffs = value; OnPropertyChanged(nameof(Staffs));
            }
        }

        private ObservableCollection<Wage> _addedStaffBookings;
        /// <summary>
        /// Created on first read if unset; holds only the wages booked since the last
        /// InitializeAsync and is used to spot staff who were already added.
        /// </summary>
        public ObservableCollection<Wage> AddedStaffBookings
        {
            get
            {
                if (_addedStaffBookings == null)
                {
                    _addedStaffBookings = new ObservableCollection<Wage>();
                }

                return _addedStaffBookings;
            }
            set
            {
                _addedStaffBookings = value; OnPropertyChanged(nameof(AddedStaffBookings));
            }
        }
        #endregion

        #region Constructors
        public TempTeamViewModel(IDialogService dialogService, INavigationService navigationService, IHttpRequestService httpRequestService,
            NortaTro.Services.Message.IMessageService messageService, LogService logService,
            MobileProfileDataService mobileProfileDataService, TeamDataService teamDataService, StaffDataService staffDataService,
            WageTypeDataService wageTypeDataService, WageDataService wageDataService)
            : base(dialogService, navigationService, httpRequestService, messageService, logService)
        {
            _teamDataService = teamDataService;
            _mobileProfileDataService = mobileProfileDataService;
            _staffDataService = staffDataService;
            _wageTypeDataService = wageTypeDataService;
            _wageDataService = wageDataService;
        }

        /// <summary>
        /// Only a WageModel is accepted as navigation data; anything else shows an alert and
        /// returns home. Exceptions are logged rather than rethrown, and IsBusy is cleared in every
        /// case.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            this.IsBusy = true;

            try
            {
                if (navigationData is WageModel)
                {
                    await base.InitializeAsync(navigationData);

                    var enableTempTeamsSetting = await _mobileProfileDataService.GetMobileSettingProfileSettingValue(SysMobileSettingEnum.EnableTempTeams);
                    // The converter returns an object, which is cast to bool.
                    this.settingEnableTempTeams = (bool)_string2boolConverter.Convert(enableTempTeamsSetting, null, null, null);

                    var setEditTime = await _mobileProfileDataService.GetMobileSettingProfileSettingValue(SysMobileSettingEnum.EditTime);
                    // A missing or unparsable value counts as false, which through the setter also
                    // switches BookRealTime on.
                    if (bool.TryParse(setEditTime, out bool setEditTimeBool))
                    {
                        this.settingEditTime = bool.Parse(setEditTime);
                    }
                    else
                    {
                        settingEditTime = false;
                    }

                    // Per-session state is reset so that bookings from an earlier visit are not
                    // treated as duplicates.
                    AddedStaffBookings = new ObservableCollection<Wage>();
                    DeviceIsListening = false;
                    MessageReceivedIsBusy = false;

                    Staffs = await _staffDataService.GetAllStaffs();

                    BaseWage = navigationData as WageModel;
                    // The wage type is looked up by the base wage's WageTypeId.
                    BaseWageWageType = await _wageTypeDataService.GetWageTypeByGarrilixIdAsync(BaseWage.WageTypeId);

                    // For wage types whose Kind is above zero the end time is cleared on the base
                    // wage itself, so every copy made later has no end time.
                    if (BaseWageWageType.Kind > 0)
                    {
                        BaseWage.TimeTo = null;
                        BaseWage.TimeToDate = null;
                    }

                    // Real-time booking needs an open base wage and a wage type of Kind 0. With
                    // Kind 1 the end time was just cleared, but Kind is not 0, so the result is
                    // false; with Kind 0 and TimeTo set it is false too.
                    BookRealTimeIsPossible = BaseWage.TimeTo == null && BaseWage.TimeToDate == null && BaseWageWageType.Kind == 0;

                    // Null when no loaded staff member has the base wage's staff id.
                    BaseWageStaff = Staffs.Where(i => i.GarrilixId == BaseWage.GarrilixStaffId).FirstOrDefault();


                    // An existing temp team is reused as it is. Only when none is returned and
                    // temp teams are enabled is a new one created for today.
                    TempTeam = await _teamDataService.GetTempTeamAsync();
                    if (TempTeam == null && settingEnableTempTeams)
                    {
                        // GarrilixId -1 marks a team created locally. That value is what becomes
                        // the active team id in AddStaffToTempTeam.
                        TempTeam = new Team
                        {
                            ClientId = this._clientId,
                            GarrilixTeamLeaderStaffId = this._garrilixStaffId,
                            Name = "Tagesteam " + DateTime.Today.ToString("dd.MM.yyyy"),
                            TempTeamDate = DateTime.Today,
                            Valid = true,
                            Visible = true,
                            GarrilixId = -1,
                        };

                        // An id of 0 from the insert is treated as failure: an alert is shown and
                        // initialisation stops before the current user is assigned.
                        TempTeam.Id = await _teamDataService.InsertTeamAsync(TempTeam);
                        if (TempTeam.Id == 0)
                        {
                            await this._dialogService.ShowAlertAsync("Tagesteam konnte nicht erstellt werden.", "Fehler", "OK");
                            return;
                        }

                        // The logged-in staff member, whose id comes from the base class, joins
                        // the new team only if a local record for them exists.
                        var selfStaff = await _staffDataService.GetStaffByGarrilixIdAsync(_garrilixStaffId);
                        if (selfStaff != null)
                        {
                            await _teamDataService.InsertTeamAssign(TempTeam, selfStaff);
                        }
                    }
                }
                else
                {
                    await _dialogService.ShowAlertAsync("Navigation fehlgeschlagen", "Navigation", "OK");
                    await this.HomeAsync(false);
                }
            }
            catch (Exception ex)
            {
                await this._logService.WriteLogAsync(ex);
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Listening is stopped before going home; the event handlers stay attached until
        /// UnsubscribeEvents is called.
        /// </summary>
        public override async Task BackButtonPressed()
        {
            // NFC stoppen
            CrossNFC.Current.StopListening();

            await this.HomeAsync(false);
        }
        #endregion

        #region Functions
        /// <summary>
        /// Safe to call repeatedly: after the first call it returns at once until UnsubscribeEvents
        /// resets the flag.
        /// </summary>
        public void SubscribeEvents()
        {
            if (_eventsAlreadySubscribed)
            {
                return;
            }

            _eventsAlreadySubscribed = true;

            CrossNFC.Current.OnMessageReceived += Current_OnMessageReceived;
            CrossNFC.Current.OnNfcStatusChanged += Current_OnNfcStatusChanged;
            CrossNFC.Current.OnTagListeningStatusChanged += Current_OnTagListeningStatusChanged;
        }

        public void UnsubscribeEvents()
        {
            CrossNFC.Current.OnMessageReceived -= Current_OnMessageReceived;
            CrossNFC.Current.OnNfcStatusChanged -= Current_OnNfcStatusChanged;
            CrossNFC.Current.OnTagListeningStatusChanged -= Current_OnTagListeningStatusChanged;

            _eventsAlreadySubscribed = false;
        }

        #region NFC
        /// <summary>
        /// The branch follows DeviceIsListening, which Current_OnTagListeningStatusChanged also
        /// keeps in step with the plugin.
        /// </summary>
        private async Task ExecuteSwitchNfcListeningCommand()
        {
            if (!DeviceIsListening)
            {
                await NFCBeginListening();
            }
            else
            {
                // Stop
                await NFCStopListening();
            }
        }

        /// <summary>
        /// The message handler is attached on every start. Current_OnMessageReceived detaches it
        /// after a tag, so each listening session handles one tag.
        /// </summary>
        private async Task NFCBeginListening()
        {
            CrossNFC.Current.OnMessageReceived += Current_OnMessageReceived;
            this.DeviceIsListening = await NFCHelper.BeginListening();
        }

        /// <summary>
        /// DeviceIsListening becomes the negation of the stop result: a successful stop gives
        /// false, and a failed stop leaves it true.
        /// </summary>
        public async Task NFCStopListening()
        {
            bool stopResult = await NFCHelper.StopListening();
            this.DeviceIsListening = !stopResult;
        }

        /// <summary>
        /// An async void event handler, so all errors are caught and logged here. The busy flag is
        /// cleared in finally on every path, including the early returns.
        /// </summary>
        public async void Current_OnMessageReceived(Plugin.NFC.ITagInfo tagInfo)
        {
            if (this.MessageReceivedIsBusy)
            {
                return;
            }

            try
            {
                this.MessageReceivedIsBusy = true;

                // Detaching and stopping are queued on the main thread and run independently of
                // the tag handling below.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    CrossNFC.Current.OnMessageReceived -= Current_OnMessageReceived;
                    await this.NFCStopListening();
                });

                if (tagInfo == null)
                {
                    await this.ShowWarning("Kein Tag gefunden");
                    return;
                }

                // Two forms of the identifier are built. The hex form only labels the dialog
                // title. The stored and compared form joins each byte's decimal value with no
                // separator, so bytes 4, 17 and 200 give "417200".
                byte[] idBytes = tagInfo.Identifier;
                string rfID = Plugin.NFC.NFCUtils.ByteArrayToHexString(idBytes, null);
                string identifierByteArrayString = string.Join("", idBytes);

                string title = !string.IsNullOrWhiteSpace(rfID) ? $"Tag [{rfID}]" : "Tag Info";

                await _logService.WriteLogAsync("Tag gefunden", identifierByteArrayString);

                // An unsupported tag only shows an alert; no staff lookup happens.
                if (!tagInfo.IsSupported)
                {
                    await _dialogService.ShowAlertAsync("Tag wird nicht unterstützt!", title, "OK");
                }
                else
                {
                    // The first staff member whose RfId equals the decimal identifier string is
                    // taken.
                    var scannedStaff = Staffs.Where(i => i.RfId == identifierByteArrayString).FirstOrDefault();
                    if (scannedStaff != null)
                    {
                        // Sonderfall: Person ist bereits im Tagesteam
                        if (AddedStaffBookings.Select(i => i.GarrilixStaffId).Contains(scannedStaff.GarrilixId))
                        {
                            // Only bookings made since InitializeAsync are checked, not wages
                            // already stored.
                            await MessageHelper.ShowMessage("Personal gefunden", $"({scannedStaff.Number}) {scannedStaff.Name} wurde bereits hinzugefügt.", "OK");
                            return;
                        }

                        // The booking goes ahead only when the confirmation returns true.
                        if (!await MessageHelper.ShowMessage("Personal gefunden", $"({scannedStaff.Number}) {scannedStaff.Name} hinzufügen?", "Hinzufügen", "Abbrechen"))
                        {
                            return;
                        }

                        await this.AddStaffToWage(scannedStaff);
                    }
                    else
                    {
                        if (await MessageHelper.ShowMessage("NFC-Tag entdeckt", "Unbekanntes Personal gescannt. Diesen Tag einem Personal zuweisen?", "Personal zuweisen", "Abbrechen"))
                        {
                            // The candidates are staff members without a tag who have not been
                            // booked in this session.
                            IEnumerable<Staff> staffsWithoutRfId = Staffs.Where(i => string.IsNullOrEmpty(i.RfId) && !AddedStaffBookings.Select(j => j.GarrilixStaffId).Contains(i.GarrilixId));

                            // The choice list shows labels of the form "(Number) Name". The chosen
                            // label is mapped back by building the same label for every staff
                            // member, so if two share a label the first match wins.
                            string selectedStaffName = await _dialogService.ShowChoiceDialog("Personal wählen", ChoiceDialogCancelButton, null, staffsWithoutRfId.OrderBy(j => j.Name).Select(i => $"({i.Number}) {i.Name}").ToArray());
                            if (!string.IsNullOrEmpty(selectedStaffName) && selectedStaffName != ChoiceDialogCancelButton)
                            {
                                Staff selectedStaff = Staffs.Where(i => "(" + i.Number + ") " + i.Name == selectedStaffName).FirstOrDefault();
                                if (selectedStaff != null)
                                {
                                    // The tag is saved on the staff member before booking, so
                                    // later scans find them directly.
                                    await _staffDataService.SetStaffRfId(selectedStaff.GarrilixId, identifierByteArrayString);
                                    await this.AddStaffToWage(selectedStaff);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await this._logService.WriteLogAsync(ex);

            }
            finally
            {
                this.MessageReceivedIsBusy = false;
            }
        }

        /// <summary>
        /// Builds a new Wage from the listed BaseWage fields, links it to the base wage through
        /// ParentId, and sets the selected staff member's ids, the creating user and the local
        /// creation time, with no export date.
        /// </summary>
        private async Task AddStaffToWage(Staff selectedStaff)
        {
            this.IsBusy = true;

            try
            {
                var newWage = new Wage()
                {
                    AfterEffort = this.BaseWage.AfterEffort,
                    Amount = this.BaseWage.Amount,
                    AmountOrder = this.BaseWage.AmountOrder,
                    AmountProofed = this.BaseWage.AmountProofed,
                    AppointmentId = this.BaseWage.AppointmentId,
                    ArticleId = this.BaseWage.ArticleId,
                    AvbId = this.BaseWage.AvbId,
                    Billable = this.BaseWage.Billable,
                    BookingInfo = this.BaseWage.BookingInfo,
                    ClientId = this.BaseWage.ClientId,
                    Costs = this.BaseWage.Costs,
                    CostsProofed = this.BaseWage.CostsProofed,
                    CreatedLocal = DateTime.Now,
                    CreateUserId = App.garrilixStaffId,
                    Date = this.BaseWage.Date,
                    DateString = this.BaseWage.DateString,
                    DeliverynoteId = this.BaseWage.DeliverynoteId,
                    Description = this.BaseWage.Description,
                    DescriptionOrder = this.BaseWage.DescriptionOrder,
                    EquipmentId = this.BaseWage.EquipmentId,
                    ErrorMessage = this.BaseWage.ErrorMessage,
                    ExportDate = null,
                    GroupId1 = this.BaseWage.GroupId1,
                    GroupId2 = this.BaseWage.GroupId2,
                    GroupId3 = this.BaseWage.GroupId3,
                    Info = this.BaseWage.Info,
                    InfoOrder = this.BaseWage.InfoOrder,
                    IsEditable = this.BaseWage.IsEditable,
                    IsReadOnly = this.BaseWage.IsReadOnly,
                    Kind = this.BaseWage.Kind,
                    GarrilixOrderId = this.BaseWage.GarrilixOrderId,
                    OrderId = this.BaseWage.OrderId,
                    OrderName = this.BaseWage.OrderName,
                    OrderNumber = this.BaseWage.OrderNumber,
                    OrderPartGroupId = this.BaseWage.OrderPartGroupId,
                    OrderPositionId = this.BaseWage.OrderPositionId,
                    OrderSubject = this.BaseWage.OrderSubject,
                    ParentId = BaseWage.Id,
                    Price = this.BaseWage.Price,
                    ReferenceId1 = this.BaseWage.ReferenceId1,
                    ReferenceId2 = this.BaseWage.ReferenceId2,
                    ReferenceId3 = this.BaseWage.ReferenceId3,
                    StaffId = selectedStaff.Id,
                    GarrilixStaffId = selectedStaff.GarrilixId,
                    TimeFrom = this.BaseWage.TimeFrom,
                    TimeFromDate = this.BaseWage.TimeFromDate,
                    TimeTo = this.BaseWage.TimeTo,
                    TimeToDate = this.BaseWage.TimeToDate,
                    WageTypeId = this.BaseWage.WageTypeId,
                    Valid = true,
                    Visible = true,
                };

                // In real-time mode the start time is the current time of day, replaced by the
                // rounded value when TimeRounding returns one.
                if (this.BookRealTimeIsPossible && this.BookRealTime)
                {
                    newWage.TimeFrom = DateTime.Now.TimeOfDay;
                    DateTime? newRoundedTimeFrom = TimeRounding.CheckRounding(newWage.TimeFrom, RoundingOrigin.FromWageTypeSettings, _logService);
                    if (newRoundedTimeFrom != null)
                    {
                        newWage.TimeFrom = new TimeSpan(newRoundedTimeFrom.Value.Ticks);
                    }

                    // The date comes from BaseWage.Date, or from today when that is null. Only
                    // hours and minutes of TimeFrom are used, so TimeFrom 14:37 on the base date
                    // gives TimeFromDate at 14:37:00 with seconds dropped.
                    int baseWageYear = BaseWage.Date == null ? DateTime.Now.Year : BaseWage.Date.Value.Year;
                    int baseWageMonth = BaseWage.Date == null ? DateTime.Now.Month : BaseWage.Date.Value.Month;
                    int baseWageDay = BaseWage.Date == null ? DateTime.Now.Day : BaseWage.Date.Value.Day;
                    int fromHours = newWage.TimeFrom == null ? DateTime.Now.Hour : newWage.TimeFrom.Value.Hours;
                    int fromMinutes = newWage.TimeFrom == null ? DateTime.Now.Minute : newWage.TimeFrom.Value.Minutes;

                    newWage.TimeFromDate = new DateTime(baseWageYear, baseWageMonth, baseWageDay, fromHours, fromMinutes, 0);
                }

                // A returned id above zero means success. Otherwise nothing is added to the list,
                // no team is assigned and no message is shown.
                var newWageId = await _wageDataService.InsertWageAsync(newWage);
                if (newWageId > 0)
                {
                    this.AddedStaffBookings.Add(newWage);

                    await AddStaffToTempTeam(selectedStaff);

                    // Marks the main view to reload its wages.
                    App.mainViewLoadWages = true;
                }
            }
            catch (Exception ex)
            {
                await this._logService.WriteLogAsync(ex);
            }

            // Reset after the try block; the catch swallows errors, so this line always runs.
            this.IsBusy = false;
        }

        /// <summary>
        /// Does nothing when there is no day team or temp teams are disabled; errors are logged,
        /// not rethrown.
        /// </summary>
        private async Task AddStaffToTempTeam(Staff selectedStaff)
        {
            try
            {
                if (TempTeam == null || !settingEnableTempTeams)
                {
                    return;
                }

                await _teamDataService.InsertTeamAssign(TempTeam, selectedStaff);

                // aktives Team auf Tagesteam umstellen und MainView zum Reload markieren
                if (App.activeTeamGarrilixId != TempTeam.GarrilixId.ToString())
                {
                    // The active team id is set in memory and persisted under
                    // "active_team_garrilix_Id"; for a locally created team the value is "-1".
                    App.activeTeamGarrilixId = TempTeam.GarrilixId.ToString();
                    await App.SetProperties("active_team_garrilix_Id", TempTeam.GarrilixId.ToString());
                }

                // Set even when the active team did not change, so the main view reloads its team
                // after every assignment.
                App.mainViewLoadTeam = true;
            }
            catch (Exception ex)
            {
                await this._logService.WriteLogAsync(ex);
            }

        }

        /// <summary>
        /// Keeps DeviceIsListening equal to the plugin's reported listening state.
        /// </summary>
        private void Current_OnTagListeningStatusChanged(bool isListening)
        {
            // Listening Status überwachen
            this.DeviceIsListening = isListening;
        }

        /// <summary>
        /// Each NFC on/off change updates the flag and shows an alert.
        /// </summary>
        private async void Current_OnNfcStatusChanged(bool isEnabled)
        {
            this.NfcIsEnabled = isEnabled;
            await this.ShowWarning($"NFC wurde {(isEnabled ? "aktiviert" : "deaktiviert")}");
        }

        /// <summary>
        /// Every NFC alert shown by this view model uses the title "NFC" and a single OK button.
        /// </summary>
        public async Task ShowWarning(string message)
        {
            await this._dialogService.ShowAlertAsync(message, "NFC", "OK");
        }
        #endregion
        #endregion
    }
}
