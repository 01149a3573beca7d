/*
 * Keeps today's local day team and lets the user remove members or add them by scanning an NFC
 * staff badge. InitializeAsync fetches the day team. When there is none, it inserts one and
 * assigns the logged-in staff member to it. LoadTempTeam then builds TempTeam from the team's
 * assignments and staff records. Both the remove command and the NFC handler change assignments in
 * the database, then call LoadTempTeam again, which also flags the main screen to reload its team.
 * NFC events reach the handlers only between SubscribeEvents and UnsubscribeEvents.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using NortaTro.Data.Entities;
using NortaTro.Helpers;
using NortaTro.Models;
using NortaTro.Services;
using NortaTro.Services.Data;
using NortaTro.Services.Dialog;
using NortaTro.Services.HttpRequest;
using NortaTro.Services.Message;
using Plugin.NFC;
using Xamarin.Forms;

namespace NortaTro.ViewModels
{
    /// <summary>
    /// Today's day team ("Tagesteam dd.MM.yyyy", a local team with GarrilixId -1): its members,
    /// removing one, and adding one by their NFC staff badge.
    /// </summary>
    public class EditTempTeamViewModel : ViewModelBase
    {
        #region DataServices
        private TeamDataService _teamDataService { get; }

        private StaffDataService _staffDataService { get; }
        #endregion

        #region Properties
        private TeamModel _tempTeam;
        public TeamModel TempTeam
        {
            get => _tempTeam;
            set { _tempTeam = value; OnPropertyChanged(nameof(TempTeam)); }
        }

        private bool _deviceIsListening;
        public bool DeviceIsListening
        {
            get => _deviceIsListening;
            set { _deviceIsListening = value; OnPropertyChanged(nameof(DeviceIsListening)); }
        }

        /// <summary>
        /// Starts from the plugin's state. IsSupported is tested first, so by the short-circuit
        /// CrossNFC.Current is read only on a device that reports NFC support;
        /// Current_OnNfcStatusChanged keeps the value current afterwards.
        /// </summary>
        private bool _nfcIsEnabled = CrossNFC.IsSupported && CrossNFC.Current.IsEnabled;
        public bool NfcIsEnabled
        {
            get => _nfcIsEnabled;
            set { _nfcIsEnabled = value; OnPropertyChanged(nameof(NfcIsEnabled)); }
        }

        /// <summary>
        /// Set by SubscribeEvents and cleared by UnsubscribeEvents, so a repeated SubscribeEvents
        /// does not attach the handlers a second time, which would make every tag and status event
        /// run twice.
        /// </summary>
        private bool _eventsAlreadySubscribed;
        /// <summary>
        /// True while Current_OnMessageReceived handles a tag; a tag read meanwhile is dropped
        /// instead of being handled in parallel.
        /// </summary>
        private bool _messageReceivedIsBusy;
        /// <summary>
        /// The day team's entity; its Id and GarrilixId are what assignments are inserted, read and
        /// deleted with.
        /// </summary>
        private Team _tempTeamEntity;

        public ICommand SwitchNfcListeningCommand => new Command(async () => await ExecuteSwitchNfcListeningCommand());

        public ICommand RemoveTeamAssign => new Command<StaffModel>(async (staff) => await ExecuteRemoveTeamAssign(staff));
        #endregion

        #region Constructor
        public EditTempTeamViewModel(IDialogService dialogService, INavigationService navigationService, IHttpRequestService httpRequestService,
            IMessageService messageService, LogService logService, TeamDataService teamDataService, StaffDataService staffDataService)
            : base(dialogService, navigationService, httpRequestService, messageService, logService)
        {
            _teamDataService = teamDataService;
            _staffDataService = staffDataService;
        }

        /// <summary>
        /// Loads today's day team; it is created (with the logged-in staff member) when missing.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            IsBusy = true;
            try
            {
                // Null when no day team exists yet; the branch below creates it with today's date
                // in its name and in TempTeamDate.
                _tempTeamEntity = await _teamDataService.GetTempTeamAsync();
                if (_tempTeamEntity == null)
                {
                    _tempTeamEntity = new Team
                    {
                        ClientId = _clientId,
                        GarrilixTeamLeaderStaffId = _garrilixStaffId,
                        Name = "Tagesteam " + DateTime.Today.ToString("dd.MM.yyyy"),
                        TempTeamDate = DateTime.Today,
                        Valid = true,
                        Visible = true,
                        GarrilixId = -1
                    };
                    // InsertTeamAsync's result becomes the entity's Id. The self-assignment below
                    // is made only when that id is positive and the logged-in staff record is
                    // found; otherwise the new team starts with no member.
                    _tempTeamEntity.Id = await _teamDataService.InsertTeamAsync(_tempTeamEntity);
                    var selfStaff = await _staffDataService.GetStaffByGarrilixIdAsync(_garrilixStaffId);
                    if (_tempTeamEntity.Id > 0 && selfStaff != null)
                    {
                        await _teamDataService.InsertTeamAssign(_tempTeamEntity, selfStaff);
                    }
                }
                // Reached both for a found and for a new team, so TempTeam is built either way;
                // any exception is logged and the finally resets IsBusy.
                await LoadTempTeam();
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public override async Task BackButtonPressed()
        {
            // Listening stops before the page is left, so the reader is not left scanning for a
            // page that is gone.
            await NFCStopListening();
            await _navigationService.GoBackAsync();
        }
        #endregion

        #region Functions
        private async Task LoadTempTeam()
        {
            // The assignments supply the staff ids; the staff records are read in one call and
            // turned into StaffModel items sorted by name, so the list order does not depend on
            // the order of the assignments.
            var assigns = await _teamDataService.GetTeamAssignByGarrilixTeamId(_tempTeamEntity.GarrilixId);
            var staffs = await _staffDataService.GetMultipleStaffsById(assigns.Select(i => i.GarrilixStaffId).ToList());
            TempTeam = new TeamModel
            {
                Id = _tempTeamEntity.Id,
                GarrilixId = _tempTeamEntity.GarrilixId,
                Name = _tempTeamEntity.Name,
                TeamleaderStaffId = _tempTeamEntity.GarrilixTeamLeaderStaffId,
                TeamMembers = new ObservableCollection<StaffModel>(staffs.OrderBy(i => i.Name).Select(i => new StaffModel { Id = i.Id, GarrilixId = i.GarrilixId, ClientId = i.ClientId, Number = i.Number, Name = i.Name }))
            };
            // The main screen loads its team again.
            App.mainViewLoadTeam = true;
        }

        /// <summary>
        /// A null staff member is ignored. After the user confirms, the assignment is deleted by
        /// the team's GarrilixId and the staff member's GarrilixId, and the list is rebuilt;
        /// declining changes nothing.
        /// </summary>
        private async Task ExecuteRemoveTeamAssign(StaffModel staff)
        {
            if (staff == null)
            {
                return;
            }
            if (await _messageService.ShowMessage("Tagesteam", $"({staff.Number}) {staff.Name} aus dem Tagesteam entfernen?", "Entfernen", "Abbrechen"))
            {
                await _teamDataService.DeleteTeamAssign(_tempTeamEntity.GarrilixId, staff.GarrilixId);
                await LoadTempTeam();
            }
        }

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

        /// <summary>
        /// Removing a handler that is not attached has no effect in C#, so this may run without a
        /// SubscribeEvents before it; resetting the flag lets the next SubscribeEvents attach the
        /// handlers again.
        /// </summary>
        public void UnsubscribeEvents()
        {
            CrossNFC.Current.OnMessageReceived -= Current_OnMessageReceived;
            CrossNFC.Current.OnNfcStatusChanged -= Current_OnNfcStatusChanged;
            CrossNFC.Current.OnTagListeningStatusChanged -= Current_OnTagListeningStatusChanged;
            _eventsAlreadySubscribed = false;
        }

        #region NFC
        private async Task ExecuteSwitchNfcListeningCommand()
        {
            if (!DeviceIsListening)
            {
                // BeginListening's result becomes the listening state, so a start that fails
                // leaves the switch off.
                DeviceIsListening = await NFCHelper.BeginListening();
            }
            else
            {
                await NFCStopListening();
            }
        }

        public async Task NFCStopListening()
        {
            // StopListening reports true when listening ended, hence the negation: success sets
            // DeviceIsListening to false, failure leaves it true.
            DeviceIsListening = !await NFCHelper.StopListening();
        }

        /// <summary>
        /// A badge adds its staff member to the day team; an unknown one can be given to a staff
        /// member without a badge first (queued as UpdateStaff).
        /// </summary>
        public async void Current_OnMessageReceived(ITagInfo tagInfo)
        {
            if (_messageReceivedIsBusy)
            {
                return;
            }
            try
            {
                // Set inside the try so that the finally clears it on every exit, including the
                // early returns below.
                _messageReceivedIsBusy = true;
                // The reader is switched off at once on the main thread, so no second tag is read
                // while the dialogs below wait for the user.
                Device.BeginInvokeOnMainThread(async () => await NFCStopListening());
                // A tag without identifier, or one the plugin marks as unsupported, ends here with
                // a warning and no change.
                if (tagInfo?.Identifier == null || !tagInfo.IsSupported)
                {
                    await ShowNFCWarning("Tag wird nicht unterstützt!");
                    return;
                }

                // The badge id is the identifier's bytes as joined decimal numbers, as on the main
                // screen.
                string identifierByteArrayString = string.Join("", tagInfo.Identifier);
                // With identifier bytes 4, 163 and 18 the lookup text is "416318"; the staff
                // member whose stored RFID equals that text is found.
                var scannedStaff = await _staffDataService.GetStaffByRfidAsync(identifierByteArrayString);
                if (scannedStaff == null)
                {
                    // Declining ends the handler without any change.
                    if (!await _messageService.ShowMessage("NFC-Tag entdeckt", "Unbekanntes Personal gescannt. Diesen Tag einem Personal zuweisen?", "Personal zuweisen", "Abbrechen"))
                    {
                        return;
                    }
                    var availableStaffs = await _staffDataService.GetStaffWithoutRfidAsync();
                    // Only staff members without an RFID are offered, each labelled "(Number)
                    // Name" and sorted by name.
                    string choice = await _dialogService.ShowChoiceDialog("Personal wählen", ChoiceDialogCancelButton, null, availableStaffs.OrderBy(i => i.Name).Select(i => "(" + i.Number + ") " + i.Name).ToArray());
                    // The chosen label is matched back in the same format. A cancel matches
                    // nothing and yields null, which ends the handler; when two staff members
                    // share a label, the first in the list is taken.
                    scannedStaff = availableStaffs.FirstOrDefault(i => "(" + i.Number + ") " + i.Name == choice);
                    if (scannedStaff == null)
                    {
                        return;
                    }
                    // The badge is stored before the team check, so it is known from now on even
                    // when the staff member turns out to be in the team already.
                    await _staffDataService.SetStaffRfId(scannedStaff.GarrilixId, identifierByteArrayString);
                }

                // Reads the TempTeam that LoadTempTeam built, so InitializeAsync must have run
                // first; a member already in the team gets a notice and no second assignment.
                if (TempTeam.TeamMembers.Any(i => i.GarrilixId == scannedStaff.GarrilixId))
                {
                    await _messageService.ShowMessage("Personal gefunden", $"({scannedStaff.Number}) {scannedStaff.Name} ist bereits im Tagesteam.", "OK");
                    return;
                }
                await _teamDataService.InsertTeamAssign(_tempTeamEntity, scannedStaff);
                await LoadTempTeam();
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
            finally
            {
                _messageReceivedIsBusy = false;
            }
        }

        /// <summary>
        /// Mirrors the plugin's listening state, which can also change outside this class.
        /// </summary>
        private void Current_OnTagListeningStatusChanged(bool isListening)
        {
            DeviceIsListening = isListening;
        }

        /// <summary>
        /// An async void event handler; it updates the flag, then tells the user whether NFC was
        /// switched on or off.
        /// </summary>
        private async void Current_OnNfcStatusChanged(bool isEnabled)
        {
            NfcIsEnabled = isEnabled;
            await ShowNFCWarning($"NFC wurde {(isEnabled ? "aktiviert" : "deaktiviert")}");
        }

        public async Task ShowNFCWarning(string message)
        {
            await _dialogService.ShowAlertAsync(message, "NFC", "OK");
        }
        #endregion
        #endregion
    }
}
