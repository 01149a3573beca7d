/*
 * Backs the settings page. InitializeAsync loads licence data, the server URL, photo compression,
 * the teams led by the staff member, the temp team, the custom text blocks and the database info;
 * each command then acts on one of these areas. Most state sits in private fields exposed through
 * SetProperty. The logging switches, the active team and the stored login password are read from
 * or written to Application properties, with writes going through App.SetProperties. The four
 * overlays (team picker, text block list, password view, command prompt) are each shown by a flag,
 * and CloseDetailViews clears them for the Escape key and the back button. The database tools go
 * through IDbService and SettingDataService, and LoadDatabaseData refreshes the labels and the
 * send button after a save or a send.
 */
using KPMCryptography;
using NortaTro.Data;
using NortaTro.Data.Entities;
using NortaTro.Models;
using NortaTro.Services;
using NortaTro.Services.Connection;
using NortaTro.Services.Data;
using NortaTro.Services.Database;
using NortaTro.Services.Dialog;
using NortaTro.Services.HttpRequest;
using NortaTro.Services.Message;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NortaTro.ViewModels
{
    /// <summary>
    /// The settings page, opened from the info panel: licence and version data, server, team, own
    /// text blocks, password, photo compression, logging, the database tools and the command entry.
    /// </summary>
    public class SettingsViewModel : ViewModelBase
    {
        #region Private fields
        private string _serialNumber;
        private string _licenseName;
        private double _serverDbVersion;
        private string _baseUrl;
        private List<Team> _teams;
        private Team _selectedTeam;
        /// <summary>
        /// Handed as navigation data to EditTempTeamViewModel by EditTempTeamButtonClicked.
        /// </summary>
        private Team _tempTeam;
        private bool _teamSettingIsVisible;
        private bool _teamPickerIsOpen;
        private ObservableCollection<CustomTextBlockModel> _customTextBlocks;
        private bool _textBlockListViewIsVisible;
        private bool _changePasswordViewIsVisible;
        /// <summary>
        /// Replaced by fresh instances each time the password view opens, so earlier input does not
        /// show again.
        /// </summary>
        private ValidatableObject<string> _oldPassword = new ValidatableObject<string>();
        private ValidatableObject<string> _newPassword = new ValidatableObject<string>();
        private string _newPasswordRepetition;
        private bool _oldPasswordIsInvalid;
        private bool _newPasswordIsInvalid;
        private bool _passwordComparisonIsInvalid;
        /// <summary>
        /// Mirrors App.CompressionPct; ExecuteModifyPhotoCompressionCommand updates both together.
        /// </summary>
        private int _photoCompressionPct;
        private string _systemInfoString;
        private string _databaseData;
        private bool _transferDbButtonIsEnabled;
        private bool _transferIsBusy;
        private bool _promptDialogIsVisible;
        private string _promptDialogEntryText;
        private bool _promptDialogHasError;
        private string _promptDialogErrorText;
        #endregion

        #region Services
        private SettingDataService _settingDataService { get; }
        private StaffDataService _staffDataService { get; }
        private TeamDataService _teamDataService { get; }
        private ConnectionService _connectionService { get; }
        private IDbService _dbService { get; }
        #endregion

        #region Properties
        public string SerialNumber { get => _serialNumber; set => SetProperty(ref _serialNumber, value); }
        public string LicenseName { get => _licenseName; set => SetProperty(ref _licenseName, value); }
        public double ServerDbVersion { get => _serverDbVersion; set => SetProperty(ref _serverDbVersion, value); }
        /// <summary>
        /// Read from the executing assembly on every get.
        /// </summary>
        public string VersionString => Assembly.GetExecutingAssembly().GetName().Version.ToString();
        public string InstallationPath => AppContext.BaseDirectory;
        public string StaffLoginName => App.staffLoginName;
        /// <summary>
        /// App.LicenseDocumentation holds a string, converted here the same way GetLoggingProperty
        /// converts the logging switches.
        /// </summary>
        public bool LicenseDocumentation => (bool)_string2boolConverter.Convert(App.LicenseDocumentation, null, null, null);
        public string BaseUrl { get => _baseUrl; set => SetProperty(ref _baseUrl, value); }
        public string ConnectionButtonText => "Verbindung prüfen";

        public List<Team> Teams { get => _teams; set => SetProperty(ref _teams, value); }
        public Team SelectedTeam { get => _selectedTeam; set => SetProperty(ref _selectedTeam, value); }
        public Team TempTeam { get => _tempTeam; set => SetProperty(ref _tempTeam, value); }
        public bool TeamSettingIsVisible { get => _teamSettingIsVisible; set => SetProperty(ref _teamSettingIsVisible, value); }
        public bool TeamPickerIsOpen { get => _teamPickerIsOpen; set => SetProperty(ref _teamPickerIsOpen, value); }

        public ObservableCollection<CustomTextBlockModel> CustomTextBlocks
        {
            get => _customTextBlocks;
            set
            {
                _customTextBlocks = value;
                OnPropertyChanged(nameof(CustomTextBlocks));
                // ShowTextBlocksViewButtonIsEnabled depends on this collection, so its change is
                // raised here. LoadCustomTextBlocks always replaces the collection rather than
                // editing it, which keeps the button state current.
                OnPropertyChanged(nameof(ShowTextBlocksViewButtonIsEnabled));
            }
        }
        /// <summary>
        /// A null collection gives null?.Count &gt; 0, which is false, so the button is disabled
        /// before loading.
        /// </summary>
        public bool ShowTextBlocksViewButtonIsEnabled => CustomTextBlocks?.Count > 0;
        public bool TextBlockListViewIsVisible { get => _textBlockListViewIsVisible; set => SetProperty(ref _textBlockListViewIsVisible, value); }

        public bool ChangePasswordViewIsVisible { get => _changePasswordViewIsVisible; set => SetProperty(ref _changePasswordViewIsVisible, value); }
        public ValidatableObject<string> OldPassword { get => _oldPassword; set => SetProperty(ref _oldPassword, value); }
        public ValidatableObject<string> NewPassword { get => _newPassword; set => SetProperty(ref _newPassword, value); }
        public string NewPasswordRepetition { get => _newPasswordRepetition; set => SetProperty(ref _newPasswordRepetition, value); }
        public bool OldPasswordIsInvalid { get => _oldPasswordIsInvalid; set => SetProperty(ref _oldPasswordIsInvalid, value); }
        public bool NewPasswordIsInvalid { get => _newPasswordIsInvalid; set => SetProperty(ref _newPasswordIsInvalid, value); }
        public bool PasswordComparisonIsInvalid { get => _passwordComparisonIsInvalid; set => SetProperty(ref _passwordComparisonIsInvalid, value); }

        public int PhotoCompressionPct { get => _photoCompressionPct; set => SetProperty(ref _photoCompressionPct, value); }

        public string SystemInfoString { get => _systemInfoString; set => SetProperty(ref _systemInfoString, value); }
        public string DatabaseData { get => _databaseData; set => SetProperty(ref _databaseData, value); }
        public bool TransferDbButtonIsEnabled { get => _transferDbButtonIsEnabled; set => SetProperty(ref _transferDbButtonIsEnabled, value); }
        public bool TransferIsBusy { get => _transferIsBusy; set => SetProperty(ref _transferIsBusy, value); }

        /// <summary>
        /// The logging switches are the app properties LogService reads ("True"/"False").
        /// </summary>
        public bool EnableLogging { get => GetLoggingProperty("enable_Logging"); set => SetLoggingProperty("enable_Logging", value); }
        public bool EnableLoggingInfo { get => GetLoggingProperty("enable_LoggingInfo"); set => SetLoggingProperty("enable_LoggingInfo", value); }
        public bool EnableLoggingDebug { get => GetLoggingProperty("enable_LoggingDebug"); set => SetLoggingProperty("enable_LoggingDebug", value); }

        #region Command entry (PromptDialog)
        public bool PromptDialogIsVisible { get => _promptDialogIsVisible; set => SetProperty(ref _promptDialogIsVisible, value); }
        public string PromptDialogHeaderLabel => "Befehl";
        public string PromptDialogHint => "Befehl eingeben";
        public string PromptDialogCompletionButtonText => "Ausführen";
        public string PromptDialogEntryText { get => _promptDialogEntryText; set => SetProperty(ref _promptDialogEntryText, value); }
        public bool PromptDialogHasError { get => _promptDialogHasError; set => SetProperty(ref _promptDialogHasError, value); }
        public string PromptDialogErrorText { get => _promptDialogErrorText; set => SetProperty(ref _promptDialogErrorText, value); }
        #endregion
        #endregion

        #region Commands
        /// <summary>
        /// Each getter builds a new Command on every read; the lambdas forward to the Execute
        /// methods below or set a single visibility flag.
        /// </summary>
        public ICommand CheckConnectionButtonClicked => new Command(async () => await ExecuteCheckConnectionButtonClicked());
        public ICommand TeamSelectionButtonClicked => new Command(() => TeamPickerIsOpen = true);
        public ICommand EditTempTeamButtonClicked => new Command(async () => await _navigationService.NavigateToAsync<EditTempTeamViewModel>(TempTeam));
        public ICommand TeamPickerSelectionChanged => new Command(async () => await ExecuteTeamPickerSelectionChanged());
        public ICommand ShowTextBlocksButtonClicked => new Command(() => TextBlockListViewIsVisible = true);
        public ICommand CloseTextBlockViewButtonClicked => new Command(() => TextBlockListViewIsVisible = false);
        public ICommand EditOrSaveTextBlockButtonClicked => new Command<CustomTextBlockModel>(async (e) => await ExecuteEditOrSaveTextBlockButtonClicked(e));
        public ICommand AbortTextBlockEditingButtonClicked => new Command<CustomTextBlockModel>(async (e) => await ExecuteAbortTextBlockEditingButtonClicked(e));
        public ICommand DeleteTextBlockButtonClicked => new Command<CustomTextBlockModel>(async (e) => await ExecuteDeleteTextBlockButtonClicked(e));
        public ICommand ChangePasswordButtonClicked => new Command(() => ExecuteChangePasswordButtonClicked());
        public ICommand CloseChangePasswordViewCommand => new Command(() => ChangePasswordViewIsVisible = false);
        public ICommand SetNewPasswordButtonClicked => new Command(async () => await ExecuteSetNewPasswordButtonClicked());
        public ICommand ModifyPhotoCompressionCommand => new Command(async () => await ExecuteModifyPhotoCompressionCommand());
        /// <summary>
        /// Opens the folder that holds the database file, not the file itself.
        /// </summary>
        public ICommand OpenDBPathCommand => new Command(async () => await Launcher.OpenAsync(Path.GetDirectoryName(App.DbPath)));
        public ICommand SaveDatabaseClicked => new Command(async () => await ExecuteSaveDatabaseClicked());
        public ICommand TransferDatabaseClicked => new Command(async () => await ExecuteTransferDatabaseClicked());
        public ICommand ShowDbDataButtonClicked => new Command(async () => await _navigationService.NavigateToAsync<DbViewModel>());
        public ICommand RemoveDuplicateGarrilixIdFromDbClicked => new Command(async () => await ExecuteRemoveDuplicateGarrilixIdFromDbClicked());
        public ICommand ShowLogButtonClicked => new Command(async () => await _navigationService.NavigateToAsync<LogViewModel>());
        public ICommand ShowCommandEntryButtonClicked => new Command(() => ExecuteShowCommandEntryButtonClicked());
        public ICommand PromptDialogCompletionButtonClicked => new Command(() => ExecutePromptDialogCompletionButtonClicked());
        public ICommand ClosePromptDialog => new Command(() => PromptDialogIsVisible = false);
        #endregion

        public SettingsViewModel(IDialogService dialogService, INavigationService navigationService, IHttpRequestService httpRequestService, IMessageService messageService, LogService logService,
            SettingDataService settingDataService, StaffDataService staffDataService, TeamDataService teamDataService, ConnectionService connectionService, IDbService dbService)
            : base(dialogService, navigationService, httpRequestService, messageService, logService)
        {
            _settingDataService = settingDataService;
            _staffDataService = staffDataService;
            _teamDataService = teamDataService;
            _connectionService = connectionService;
            _dbService = dbService;
        }

        #region Methods
        public override async Task InitializeAsync(object navigationData)
        {
            IsBusy = true;

            await base.InitializeAsync(navigationData);

            try
            {
                SerialNumber = await _settingDataService.GetSerialNumberAsync();
                LicenseName = await _settingDataService.GetLicenseNameAsync();
                ServerDbVersion = await _settingDataService.GetServerDbVersionAsync();
                // The connector URL comes from the app properties; as string yields null when the
                // stored value is not a string.
                BaseUrl = Application.Current.Properties["kplusconnectorurl"] as string;
                PhotoCompressionPct = App.CompressionPct;

                // Teams of which the staff member is the leader; the active one is kept in the app properties.
                Teams = await _teamDataService.GetTeamsByLeaderId(App.garrilixStaffId) ?? new List<Team>();
                // The active team id is stored as a string, so GarrilixId is compared through
                // ToString. With no match, SelectedTeam stays null.
                SelectedTeam = Teams.FirstOrDefault(i => i.GarrilixId.ToString() == App.activeTeamGarrilixId);
                // The team settings are shown only when the staff member leads at least one team.
                TeamSettingIsVisible = Teams.Count > 0;
                TempTeam = await _teamDataService.GetTempTeamAsync();

                // Both loads sit inside the same try, so an exception in an earlier step skips
                // them and leaves the text blocks and database labels unset.
                await LoadCustomTextBlocks();
                await LoadDatabaseData();
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }

            // Cleared after the catch, so a failed load still ends the busy state.
            IsBusy = false;
        }

        public override void OnKeyDown(string key)
        {
            // Escape only closes overlays; it never leaves the page.
            if (key == "Escape")
            {
                CloseDetailViews();
            }
        }

        /// <summary>
        /// Closes an open picker or overlay; false when none was open.
        /// </summary>
        public new bool CloseDetailViews()
        {
            // The return value tells callers whether the key or button was used up by closing
            // something.
            if (!(TeamPickerIsOpen || TextBlockListViewIsVisible || ChangePasswordViewIsVisible || PromptDialogIsVisible))
                return false;

            // All four flags are cleared together even when only one was open.
            TeamPickerIsOpen = false;
            TextBlockListViewIsVisible = false;
            ChangePasswordViewIsVisible = false;
            PromptDialogIsVisible = false;
            return true;
        }

        public override async Task BackButtonPressed()
        {
            // A back press closes open overlays first; only when none was open does it go home.
            if (!CloseDetailViews())
            {
                await HomeAsync(false);
            }
        }

        private bool GetLoggingProperty(string key)
        {
            // When the key is missing, TryGetValue leaves value null and that null is passed to
            // the converter.
            Application.Current.Properties.TryGetValue(key, out object value);
            return (bool)_string2boolConverter.Convert(value, null, null, null);
        }

        /// <summary>
        /// CallerMemberName fills propertyName with the calling property, for example
        /// EnableLoggingDebug. One helper can therefore raise the right change for all three
        /// switches.
        /// </summary>
        private void SetLoggingProperty(string key, bool value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // The returned task is discarded and not awaited, so the change notification below is
            // raised before the write has finished.
            _ = App.SetProperties(key, value.ToString());
            OnPropertyChanged(propertyName);
        }

        private async Task ExecuteCheckConnectionButtonClicked()
        {
            IsBusy = true;
            // Tests the URL currently in BaseUrl with the app's connection timeout; the busy state
            // covers only the test.
            ConnectionResult result = await _connectionService.CheckConnection(App.ConnectionTimeout, BaseUrl, false);
            IsBusy = false;

            string message = result.IsConnectAble ? "Verbindung erfolgreich." : "Verbindung nicht erfolgreich.";
            // The question appears whether or not the test succeeded; only the confirm button
            // leads to the URL entry page.
            if (await _messageService.ShowMessage("Verbindungstest", message + "\nGarrilix mobil Server ändern?", "Server ändern", "Abbrechen"))
            {
                await _navigationService.NavigateToAsync<ConnectorUrlEntryViewModel>();
            }
        }

        private async Task ExecuteTeamPickerSelectionChanged()
        {
            // The picker closes on any selection change, before the check below.
            TeamPickerIsOpen = false;

            // Only a team other than the stored one writes the property and sets
            // App.mainViewLoadTeam. Picking the same team, or clearing the selection, only closes
            // the picker.
            if (SelectedTeam != null && SelectedTeam.GarrilixId.ToString() != App.activeTeamGarrilixId)
            {
                await App.SetProperties("active_team_garrilix_Id", SelectedTeam.GarrilixId.ToString());
                App.mainViewLoadTeam = true;
            }
        }

        #region Text blocks
        private async Task LoadCustomTextBlocks()
        {
            // The whole table is read and then filtered in memory. Rows flagged Deleted are left
            // out, the rest are sorted by Name, and only Id, Name and Text are copied into the
            // models.
            var textBlocks = await _dbService.GetDbTable<CustomTextBlock>();
            CustomTextBlocks = new ObservableCollection<CustomTextBlockModel>(textBlocks
                .Where(i => !i.Deleted)
                .OrderBy(i => i.Name)
                .Select(i => new CustomTextBlockModel { Id = i.Id, Name = i.Name, Text = i.Text }));
        }

        private async Task ExecuteEditOrSaveTextBlockButtonClicked(CustomTextBlockModel model)
        {
            try
            {
                // One button does two things: the first click only switches the model into edit
                // mode, and the next click saves.
                if (!model.TextBlockIsEditable)
                {
                    model.TextBlockIsEditable = true;
                    return;
                }

                // The edits live on the bound model, so the stored row is found by Id and
                // overwritten with the model's Name and Text plus the modification time and user.
                // If no row has that Id, nothing is written, but the model still leaves edit mode.
                var textBlock = (await _dbService.GetDbTable<CustomTextBlock>()).FirstOrDefault(i => i.Id == model.Id);
                if (textBlock != null)
                {
                    textBlock.Name = model.Name;
                    textBlock.Text = model.Text;
                    textBlock.ModTime = DateTime.Now;
                    textBlock.ModUserId = App.garrilixStaffId;
                    await _dbService.UpdateDbEntry(textBlock);
                }
                model.TextBlockIsEditable = false;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        private async Task ExecuteAbortTextBlockEditingButtonClicked(CustomTextBlockModel model)
        {
            // Restores Name and Text from the stored row, discarding unsaved edits. If the row is
            // gone, both become null.
            var textBlock = (await _dbService.GetDbTable<CustomTextBlock>()).FirstOrDefault(i => i.Id == model.Id);
            model.Name = textBlock?.Name;
            model.Text = textBlock?.Text;
            model.TextBlockIsEditable = false;
        }

        private async Task ExecuteDeleteTextBlockButtonClicked(CustomTextBlockModel model)
        {
            try
            {
                // Nothing happens unless the user confirms with the first button.
                if (await _messageService.ShowMessage("Löschen", "Textblock \"" + model.Name + "\" löschen?", "Ja", "Nein"))
                {
                    var textBlock = (await _dbService.GetDbTable<CustomTextBlock>()).FirstOrDefault(i => i.Id == model.Id);
                    if (textBlock != null)
                    {
                        // The row is handed to DeleteDbEntry; the list is reloaded either way, so
                        // a row that could not be found simply drops from view.
                        await _dbService.DeleteDbEntry(textBlock);
                    }
                    await LoadCustomTextBlocks();
                    // The list overlay closes once the last block is gone. The CustomTextBlocks
                    // setter has already updated the button state.
                    TextBlockListViewIsVisible = CustomTextBlocks.Count > 0;
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }
        #endregion

        #region Password
        private void ExecuteChangePasswordButtonClicked()
        {
            // Fresh objects and cleared flags on each open, so a previous attempt leaves no values
            // or error marks behind.
            OldPassword = new ValidatableObject<string>();
            NewPassword = new ValidatableObject<string>();
            NewPasswordRepetition = string.Empty;
            OldPasswordIsInvalid = NewPasswordIsInvalid = PasswordComparisonIsInvalid = false;
            ChangePasswordViewIsVisible = true;
        }

        /// <summary>
        /// The old password must match the staff member's (encrypted as the login compares it), the
        /// new one must be given twice alike; the staff row is then updated and queued for the server.
        /// </summary>
        private async Task ExecuteSetNewPasswordButtonClicked()
        {
            try
            {
                var staff = await _staffDataService.GetStaffByGarrilixIdAsync(App.garrilixStaffId);

                // All three checks run before any return, so the view can flag every error at
                // once. A missing staff row counts as a wrong old password, which also means staff
                // is never null past the return below.
                OldPasswordIsInvalid = staff == null || staff.Password != Cryptography.EncryptLoginPassword(OldPassword.Value ?? string.Empty);
                // This tests the repetition, not NewPassword. Together with the comparison, an
                // empty new password cannot pass. For example, new "abc" with an empty repetition
                // sets both NewPasswordIsInvalid and PasswordComparisonIsInvalid.
                NewPasswordIsInvalid = string.IsNullOrEmpty(NewPasswordRepetition);
                PasswordComparisonIsInvalid = NewPassword.Value != NewPasswordRepetition;

                if (OldPasswordIsInvalid || NewPasswordIsInvalid || PasswordComparisonIsInvalid)
                    return;

                // Encrypted with the same function used to check the old password above, so the
                // next login can compare the two.
                string encryptedPassword = Cryptography.EncryptLoginPassword(NewPassword.Value);
                staff.Password = encryptedPassword;
                await _staffDataService.UpdateStaffAsync(staff);

                // The next sync compares the staff row with the stored login password.
                await App.SetProperties("staff_login_password", encryptedPassword);

                ChangePasswordViewIsVisible = false;
                await _dialogService.ShowAlertAsync("Das Kennwort wurde geändert.", "Kennwort ändern", "OK");
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }
        #endregion

        private async Task ExecuteModifyPhotoCompressionCommand()
        {
            // The prompt uses a numeric keyboard, prefilled with the current value. Cancel or text
            // that is not an integer fails TryParse and leaves both values unchanged.
            string input = await _dialogService.ShowPromptDialog("Bildkompression", "Kompression in %", Keyboard.Numeric, "OK", ChoiceDialogCancelButton, initialValue: App.CompressionPct.ToString());

            if (int.TryParse(input, out int pct))
            {
                App.CompressionPct = pct;
                PhotoCompressionPct = pct;
            }
        }

        #region Database
        private async Task LoadDatabaseData()
        {
            // The size uses integer division, so it is truncated to whole KB: 5,242,880 bytes
            // gives 5120, shown with the culture's group separator through "N0".
            SystemInfoString = App.DbPath + " (" + (new FileInfo(App.DbPath).Length / 1024).ToString("N0") + " KB)";

            Setting setting = await _settingDataService.GetSettingAsync();
            // Shows "Keine Sicherung" when there is no settings row or the save date is still
            // MinValue. Otherwise it shows the save time, with the send time appended only when
            // one is set.
            DatabaseData = setting == null || setting.DatabaseSaveDate == DateTime.MinValue ? "Keine Sicherung"
                : "Gesichert: " + setting.DatabaseSaveDate.ToString("dd.MM.yyyy HH:mm")
                  + (setting.DatabaseTransferDate == DateTime.MinValue ? string.Empty : " / Gesendet: " + setting.DatabaseTransferDate.ToString("dd.MM.yyyy HH:mm"));
            // File.Exists returns false for a null path, so the send button stays off without a
            // settings row or backup path, and also when the backup file has been removed.
            TransferDbButtonIsEnabled = File.Exists(setting?.DatabaseBackupPath);
        }

        /// <summary>
        /// Copies the database file into the app's backup folder and notes it in the settings row.
        /// </summary>
        private async Task ExecuteSaveDatabaseClicked()
        {
            try
            {
                // CreateDirectory does nothing when the folder already exists. The backup name is
                // the database file name plus a timestamp, for example data_<yyyyMMdd>_140509.db3.
                // A second backup in the same second overwrites the first because File.Copy is
                // called with overwrite true.
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Backup");
                Directory.CreateDirectory(folder);
                string backupPath = Path.Combine(folder, Path.GetFileNameWithoutExtension(App.DbPath) + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".db3");
                File.Copy(App.DbPath, backupPath, true);

                // The path and time are stored before reloading, so that LoadDatabaseData reads
                // them back and enables the send button.
                await _settingDataService.UpdateSettingsSetBackupData(backupPath, DateTime.Now);
                await LoadDatabaseData();
                await _dialogService.ShowAlertAsync("Die Datenbank wurde gesichert.", "Datenbank sichern", "OK");
            }
            catch (Exception ex)
            {
                // Any failure, whether in the copy or the settings update, is logged and reported
                // with a single alert.
                await _logService.WriteLogAsync(ex);
                await _dialogService.ShowAlertAsync("Die Datenbank konnte nicht gesichert werden.", "Datenbank sichern", "OK");
            }
        }

        private async Task ExecuteTransferDatabaseClicked()
        {
            // Uses its own busy flag, TransferIsBusy, not IsBusy.
            TransferIsBusy = true;

            Setting setting = await _settingDataService.GetSettingAsync();
            // Sends the backup path from the settings row under the client id; with no settings
            // row the path passed is null.
            FileUploadResult result = await _settingDataService.TransferBackup(App.clientId.ToString(), setting?.DatabaseBackupPath);
            if (result.Success)
            {
                // Passes null for the path and only the send time, then reloads so the label shows
                // the new send time.
                await _settingDataService.UpdateSettingsSetBackupData(null, transferDate: DateTime.Now);
                await LoadDatabaseData();
            }

            // The busy flag is cleared before the alert; the alert reports success or failure from
            // the same result.
            TransferIsBusy = false;
            await _dialogService.ShowAlertAsync(result.Success ? "Die Sicherung wurde gesendet." : "Die Sicherung konnte nicht gesendet werden.", "Datenbank senden", "OK");
        }

        /// <summary>
        /// "DB bereinigen": of the rows that share a server id (GarrilixId) in one table, only the
        /// first stays.
        /// </summary>
        private async Task ExecuteRemoveDuplicateGarrilixIdFromDbClicked()
        {
            // Declining the question leaves the database untouched and shows no count.
            if (!await _messageService.ShowMessage("DB bereinigen", "Doppelte Einträge aus der Datenbank entfernen?", "Ja", "Nein"))
                return;

            // Declared outside the try, so the alert reports the rows removed in tables handled
            // before any failure.
            int removed = 0;
            try
            {
                // Uses reflection to find every class in the assembly of
                // IEntityWithIdAndGarrilixId that implements that interface; each such class maps
                // to one table.
                var entityTypes = typeof(IEntityWithIdAndGarrilixId).Assembly.GetTypes()
                    .Where(t => t.IsClass && typeof(IEntityWithIdAndGarrilixId).IsAssignableFrom(t));

                foreach (var type in entityTypes)
                {
                    // The table name comes from the database mapping of the type and is wrapped in
                    // double quotes for the SQL below.
                    string table = "\"" + _dbService.Db.GetMapping(type).TableName + "\"";
                    // Rows with GarrilixId above 0 keep only the lowest Id for each GarrilixId;
                    // rows with 0 or below are never touched. For example, Ids 3, 7 and 9 sharing
                    // GarrilixId 42 lose 7 and 9, and Execute adds 2 to the count.
                    removed += _dbService.Db.Execute("delete from " + table + " where GarrilixId > 0 and Id not in (select min(Id) from " + table + " where GarrilixId > 0 group by GarrilixId)");
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }

            await _dialogService.ShowAlertAsync(removed + " doppelte Einträge entfernt.", "DB bereinigen", "OK");
        }
        #endregion

        #region Command entry
        private void ExecuteShowCommandEntryButtonClicked()
        {
            // Clears the previous text and error so each opening starts empty.
            PromptDialogEntryText = string.Empty;
            PromptDialogHasError = false;
            PromptDialogIsVisible = true;
        }

        /// <summary>
        /// Runs the entered command on the local database (IDbService.ExecuteNonQuery); an error is
        /// shown under the entry.
        /// </summary>
        private void ExecutePromptDialogCompletionButtonClicked()
        {
            try
            {
                // The entered text is run as it is. The dialog closes only when no exception is
                // thrown.
                _dbService.ExecuteNonQuery(PromptDialogEntryText);
                PromptDialogIsVisible = false;
            }
            catch (Exception ex)
            {
                // On failure the dialog stays open with the text kept and the exception message
                // shown, so the entry can be corrected and run again.
                PromptDialogErrorText = ex.Message;
                PromptDialogHasError = true;
            }
        }
        #endregion
        #endregion
    }
}
