/*
 * Builds and filters the list of documentations for the active order, and runs the actions a
 * tapped row offers. InitializeAsync reads two profile settings and the valid, non-deleted types,
 * attributes and states, then calls LoadDocusAsync. LoadDocusAsync joins the documentations with
 * their attribute, address, file, address-book and staff tables into rows in tree order and keeps
 * them in _allDocus. ApplyFilter rebuilds the bound Docus collection from _allDocus whenever the
 * search text, the inactive switch or a filter selection changes. Each row action looks its row up
 * by id, closes the action panel and then navigates, saves or reloads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Helpers;
using NortaTro.Models;
using NortaTro.Services;
using NortaTro.Services.Data;
using NortaTro.Services.Data.Transfer;
using NortaTro.Services.Database;
using NortaTro.Services.Dialog;
using NortaTro.Services.HttpRequest;
using NortaTro.Services.Message;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NortaTro.ViewModels
{
    /// <summary>
    /// The documentations of the active order (DocuView): main ones with their sub-documentations
    /// below them, filtered by text, types, attributes and states; a tapped row opens its actions.
    /// </summary>
    public class DocuViewModel : ViewModelBase
    {
        #region VARIABLES
        private readonly DocuDataService _docuDataService;
        private readonly SyncDataService _syncDataService;
        private readonly MobileProfileDataService _mobileProfileDataService;
        private readonly GetOrderDataService _getOrderDataService;
        private readonly TransferCreatePdf _transferCreatePdf;
        private readonly IDbService _dbService;

        /// <summary>
        /// Every loaded row in tree order, with no filter applied; Docus is rebuilt from this list,
        /// and GetRow and SortButtonIsEnabled read it.
        /// </summary>
        private List<DocuListModel> _allDocus = new List<DocuListModel>();
        /// <summary>
        /// Set only after the first load in InitializeAsync has run, so RefreshAsync does nothing
        /// while the page is still being set up.
        /// </summary>
        private bool _isInitialized;
        #endregion

        #region CONSTRUCTOR
        public DocuViewModel(IDialogService dialogService, INavigationService navigationService, IHttpRequestService httpRequestService, IMessageService messageService, LogService logService,
            DocuDataService docuDataService, SyncDataService syncDataService, MobileProfileDataService mobileProfileDataService, GetOrderDataService getOrderDataService,
            TransferCreatePdf transferCreatePdf, IDbService dbService)
            : base(dialogService, navigationService, httpRequestService, messageService, logService)
        {
            _docuDataService = docuDataService;
            _syncDataService = syncDataService;
            _mobileProfileDataService = mobileProfileDataService;
            _getOrderDataService = getOrderDataService;
            _transferCreatePdf = transferCreatePdf;
            _dbService = dbService;
        }
        #endregion

        #region COMMANDS
        /// <summary>
        /// Each read of a command property creates a new Command. A new documentation only carries
        /// the active order's id.
        /// </summary>
        public ICommand CreateDocuCommand => new Command(async () => await NavigateToEditDocuAsync(new DocuModel { GarrilixOrderId = ActiveOrderGarrilixId }));
        /// <summary>
        /// The parameter of each row command is the row's local id, and GetRow resolves it through
        /// ToId.
        /// </summary>
        public ICommand CreateSubDocuCommand => new Command(async (id) => await CreateSubDocuAsync(id));
        /// <summary>
        /// Only the local Id is passed, so EditDocuViewModel has to load the rest itself.
        /// </summary>
        public ICommand EditDocuCommand => new Command(async (id) => await NavigateToEditDocuAsync(new DocuModel { Id = ToId(id) }));
        public ICommand DeleteDocuCommand => new Command(async (id) => await DeleteDocuAsync(id));
        public ICommand AddMediaFileCommand => new Command(async (id) => await AddMediaFileAsync(id));
        public ICommand PdfReportCommand => new Command(async (id) => await PdfReportAsync(id));
        public ICommand EmailToProjectMemberCommand => new Command(async (id) => await EmailToProjectMemberAsync(id));
        public ICommand CreateActivityCommand => new Command(async (id) => await CreateActivityAsync(id));
        /// <summary>
        /// Opens the link that InitializeAsync read from the DocuInfoLink profile setting.
        /// </summary>
        public ICommand ShowInfoLinkCommand => new Command(async () => await Launcher.OpenAsync(SettingDocuInfoLink));
        public ICommand SortCommand => new Command(async () => await _navigationService.NavigateToAsync<DocuReorderViewModel>());
        /// <summary>
        /// The three Selected* setters only store the value, so the view raises this command to
        /// filter again after a selection change.
        /// </summary>
        public ICommand DocuFilterItemsSelectionChangedCommand => new Command(() => ApplyFilter());
        #endregion

        #region PROPERTIES
        private ObservableCollection<DocuListModel> _docus = new ObservableCollection<DocuListModel>();
        public ObservableCollection<DocuListModel> Docus
        {
            get => _docus;
            set => SetProperty(ref _docus, value);
        }

        private DocuListModel _selectedDocu;
        public DocuListModel SelectedDocu
        {
            get => _selectedDocu;
            set
            {
                // MailButtonIsVisible is computed from SelectedDocu, so it is raised only when
                // SetProperty reports a change.
                if (SetProperty(ref _selectedDocu, value))
                    OnPropertyChanged(nameof(MailButtonIsVisible));
            }
        }

        /// <summary>
        /// The actions of the tapped documentation are open.
        /// </summary>
        private bool _docuActionsAreOpen;
        public bool DocuActionsAreOpen
        {
            get => _docuActionsAreOpen;
            set => SetProperty(ref _docuActionsAreOpen, value);
        }

        /// <summary>
        /// With no selection the lifted comparison null &gt; 0 gives false. A row with 2 e-mail
        /// members gives true.
        /// </summary>
        public bool MailButtonIsVisible => SelectedDocu?.EmailMemberCount > 0;

        private bool _settingDeleteDocus;
        public bool SettingDeleteDocus
        {
            get => _settingDeleteDocus;
            set => SetProperty(ref _settingDeleteDocus, value);
        }

        private string _settingDocuInfoLink;
        public string SettingDocuInfoLink
        {
            get => _settingDocuInfoLink;
            set => SetProperty(ref _settingDocuInfoLink, value);
        }

        private bool _inactiveDocusAvailable;
        public bool InactiveDocusAvailable
        {
            get => _inactiveDocusAvailable;
            set => SetProperty(ref _inactiveDocusAvailable, value);
        }

        private bool _showInactiveDocus;
        public bool ShowInactiveDocus
        {
            get => _showInactiveDocus;
            set
            {
                if (SetProperty(ref _showInactiveDocus, value))
                    ApplyFilter();
            }
        }

        private string _searchedDocumentationsText;
        public string SearchedDocumentationsText
        {
            get => _searchedDocumentationsText;
            set
            {
                if (SetProperty(ref _searchedDocumentationsText, value))
                    ApplyFilter();
            }
        }

        /// <summary>
        /// Counts all loaded rows, including inactive rows and sub-documentations. Because the
        /// value is computed, LoadDocusAsync raises it by hand.
        /// </summary>
        public bool SortButtonIsEnabled => _allDocus.Count > 1;

        private List<DocuType> _docuTypes = new List<DocuType>();
        public List<DocuType> DocuTypes
        {
            get => _docuTypes;
            set => SetProperty(ref _docuTypes, value);
        }

        /// <summary>
        /// Holds whatever the multi-select control supplies. ApplyFilter only uses it when it is an
        /// IEnumerable, and only its DocuType items.
        /// </summary>
        private object _selectedDocuTypes;
        public object SelectedDocuTypes
        {
            get => _selectedDocuTypes;
            set => SetProperty(ref _selectedDocuTypes, value);
        }

        private List<DocuAttribute> _docuAttributes = new List<DocuAttribute>();
        public List<DocuAttribute> DocuAttributes
        {
            get => _docuAttributes;
            set => SetProperty(ref _docuAttributes, value);
        }

        private object _selectedDocuAttributes;
        public object SelectedDocuAttributes
        {
            get => _selectedDocuAttributes;
            set => SetProperty(ref _selectedDocuAttributes, value);
        }

        private List<DocuState> _docuStates = new List<DocuState>();
        public List<DocuState> DocuStates
        {
            get => _docuStates;
            set => SetProperty(ref _docuStates, value);
        }

        private object _selectedDocuStates;
        public object SelectedDocuStates
        {
            get => _selectedDocuStates;
            set => SetProperty(ref _selectedDocuStates, value);
        }

        /// <summary>
        /// The order id is kept as a string; text that is not a number gives 0.
        /// </summary>
        private int ActiveOrderGarrilixId => int.TryParse(App.activeOrderId, out int id) ? id : 0;
        #endregion

        #region LOAD
        public override async Task InitializeAsync(object navigationData)
        {
            IsBusy = true;
            try
            {
                // Converts the stored setting text to bool. An exception anywhere in this block
                // skips the remaining steps and leaves _isInitialized false.
                SettingDeleteDocus = (bool)_string2boolConverter.Convert(await _mobileProfileDataService.GetMobileSettingProfileSettingValue(SysMobileSettingEnum.DeleteDocus), null, null, null);
                SettingDocuInfoLink = await _mobileProfileDataService.GetMobileSettingProfileSettingValue(SysMobileSettingEnum.DocuInfoLink);

                // Types are sorted by Sort, then by Name. Attributes are sorted by Name. States
                // keep the order the table returns.
                DocuTypes = (await _dbService.GetDbTable<DocuType>()).Where(i => i.Valid && !i.Deleted).OrderBy(i => i.Sort).ThenBy(i => i.Name).ToList();
                DocuAttributes = (await _dbService.GetDbTable<DocuAttribute>()).Where(i => i.Valid && !i.Deleted).OrderBy(i => i.Name).ToList();
                DocuStates = (await _dbService.GetDbTable<DocuState>()).Where(i => i.Valid && !i.Deleted).ToList();

                // LoadDocusAsync logs its own exceptions, so _isInitialized becomes true even if
                // the list failed to load.
                await LoadDocusAsync();
                _isInitialized = true;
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

        /// <summary>
        /// Loads the list again when the page shows once more (after editing or reordering).
        /// </summary>
        public async Task RefreshAsync()
        {
            if (_isInitialized)
                await LoadDocusAsync();
        }

        /// <summary>
        /// The documentations of the active order that are not deleted, each main one followed by
        /// its sub-documentations (by number).
        /// </summary>
        public async Task LoadDocusAsync()
        {
            try
            {
                List<Docu> docus = await _docuDataService.GetAllDocus(ActiveOrderGarrilixId, false);
                // Deleted documentations are removed before the tree is built. Their children then
                // count as roots in the foreach below.
                docus = docus.Where(i => !i.Deleted).ToList();

                // Each table is read once and then matched in memory for every row, so loading
                // scales with table size and not with the number of queries.
                List<DocuAttributeAssign> attributeAssigns = await _dbService.GetDbTable<DocuAttributeAssign>();
                List<DocuAddressAssign> addressAssigns = await _docuDataService.GetAllDocuAddressAssigns();
                List<DocuFile> docuFiles = await _dbService.GetDbTable<DocuFile>();
                List<Address> addresses = await _dbService.GetDbTable<Address>();
                List<Staff> staffs = await _dbService.GetDbTable<Staff>();

                var rows = new List<DocuListModel>();
                // Depth-first: the row is added first, then each child follows in DocuNumber and
                // Id order at one level deeper. Example: main A (0), its child A1 (1), A1's child
                // (2), then the next main B (0).
                void AddWithChildren(Docu docu, int level)
                {
                    var members = addressAssigns.Where(i => i.DocuId == docu.Id).ToList();
                    rows.Add(new DocuListModel
                    {
                        Id = docu.Id,
                        GarrilixId = docu.GarrilixId,
                        ActivityState = docu.ActivityState,
                        MailState = docu.MailState,
                        Docu = docu,
                        Level = level,
                        DocuInfo = $"{docu.Number} {docu.Subject}".Trim() + $" ({docu.DocuDate:dd.MM.yyyy})",
                        StateString = DocuStates.FirstOrDefault(i => i.Id == docu.DocuStateId)?.Name,
                        CreateUserName = staffs.FirstOrDefault(i => i.GarrilixId == docu.GarrilixCreateUserId)?.Name,
                        MemberInfo = string.Join(", ", members.Select(m => addresses.FirstOrDefault(a => a.GarrilixId == m.GarrilixAddressId))
                            .Where(a => a != null).Select(a => string.Join(" ", new[] { a.Name1, a.Name2 }.Where(n => !string.IsNullOrWhiteSpace(n))))),
                        EmailMemberCount = members.Count(m => m.EmailList),
                        DocuAttributes = DocuAttributes.Where(a => attributeAssigns.Any(i => i.DocuId == docu.Id && i.DocuAttributeId == a.Id)).ToList(),
                        DocuFileCount = docuFiles.Count(i => i.DocuId == docu.Id && i.Valid && !i.Deleted),
                        Visible = docu.Visible,
                    });

                    foreach (Docu child in docus.Where(i => i.ParentId == docu.Id).OrderBy(i => i.DocuNumber).ThenBy(i => i.Id))
                        AddWithChildren(child, level + 1);
                }

                // A root is a documentation with no parent, or whose parent is not among the
                // loaded, non-deleted documentations. Both levels use the same DocuNumber-then-Id
                // order.
                foreach (Docu docu in docus.Where(i => !i.ParentId.HasValue || !docus.Any(p => p.Id == i.ParentId)).OrderBy(i => i.DocuNumber).ThenBy(i => i.Id))
                    AddWithChildren(docu, 0);

                _allDocus = rows;
                // The inactive switch is offered only when at least one row's documentation is not
                // Valid.
                InactiveDocusAvailable = rows.Any(i => !i.Docu.Valid);
                OnPropertyChanged(nameof(SortButtonIsEnabled));
                // Loading always ends by re-filtering, so the shown list keeps the current search
                // and selections.
                ApplyFilter();
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Shows the rows that hold the search text (number, subject, info, members) and have one
        /// of the chosen types, attributes and states; inactive ones only when asked for.
        /// </summary>
        private void ApplyFilter()
        {
            // The search is trimmed and lower-cased. An empty search skips the text test.
            string search = (SearchedDocumentationsText ?? string.Empty).Trim().ToLower();
            // A null selection, or one that is not a collection, becomes an empty list, and an
            // empty list means no restriction.
            var types = (SelectedDocuTypes as IEnumerable)?.OfType<DocuType>().ToList() ?? new List<DocuType>();
            var attributes = (SelectedDocuAttributes as IEnumerable)?.OfType<DocuAttribute>().ToList() ?? new List<DocuAttribute>();
            var states = (SelectedDocuStates as IEnumerable)?.OfType<DocuState>().ToList() ?? new List<DocuState>();

            // The criteria are combined with AND, and the values inside one criterion with OR.
            // Each row is tested on its own, so a sub-documentation can show without its parent.
            // The collection is replaced rather than changed in place.
            Docus = new ObservableCollection<DocuListModel>(_allDocus.Where(i =>
                (ShowInactiveDocus || i.Docu.Valid)
                && (search.Length == 0 || new[] { i.DocuInfo, i.Docu.Info, i.MemberInfo }.Any(v => v != null && v.ToLower().Contains(search)))
                && (types.Count == 0 || types.Any(t => t.Id == i.Docu.DocuTypeId))
                && (attributes.Count == 0 || attributes.Any(a => i.DocuAttributes.Any(d => d.Id == a.Id)))
                && (states.Count == 0 || states.Any(s => s.Id == i.Docu.DocuStateId))));
        }
        #endregion

        #region ACTIONS
        /// <summary>
        /// Formats the value as text first, so both int and string parameters work. Null or
        /// non-numeric input gives 0.
        /// </summary>
        private static int ToId(object id) => int.TryParse($"{id}", out int result) ? result : 0;

        /// <summary>
        /// Searches all rows, not only the filtered ones. Returns null when no row has the id.
        /// </summary>
        private DocuListModel GetRow(object id) => _allDocus.FirstOrDefault(i => i.Id == ToId(id));

        private async Task NavigateToEditDocuAsync(DocuModel docuModel)
        {
            // The action panel is closed before leaving, so it is not open on return.
            DocuActionsAreOpen = false;
            await _navigationService.NavigateToAsync<EditDocuViewModel>(docuModel);
        }

        private async Task CreateSubDocuAsync(object id)
        {
            DocuListModel parent = GetRow(id);
            if (parent == null)
                return;

            // The new sub-documentation inherits both order ids and gets the parent's local and
            // Garrilix ids.
            await NavigateToEditDocuAsync(new DocuModel
            {
                GarrilixOrderId = parent.Docu.GarrilixOrderId,
                OrderId = parent.Docu.OrderId,
                ParentId = parent.Id,
                GarrilixParentId = parent.GarrilixId,
            });
        }

        private async Task DeleteDocuAsync(object id)
        {
            DocuListModel row = GetRow(id);
            if (row == null)
                return;

            DocuActionsAreOpen = false;
            // The dialog returns true for "Ja"; any other answer ends the method without deleting.
            if (!await _messageService.ShowMessage("Löschen", $"Dokumentation {row.DocuInfo} mit allen untergeordneten Einträgen löschen?", "Ja", "Nein"))
                return;

            IsBusy = true;
            await _docuDataService.DeleteDocu(row.Id);
            // Pushes the deletion to the server right away only when no offline mode is active;
            // the list is reloaded in both cases.
            if (!ConnectionState.AnyOfflineModeIsActive())
                await _syncDataService.SyncToGarrilixMobile();
            await LoadDocusAsync();
            IsBusy = false;
        }

        private async Task AddMediaFileAsync(object id)
        {
            DocuListModel row = GetRow(id);
            if (row == null)
                return;

            DocuActionsAreOpen = false;
            await _navigationService.NavigateToAsync<DocuMediaFilesViewModel>(new DocuFileModel
            {
                DocuId = row.Id,
                GarrilixDocuId = row.GarrilixId,
                OrderId = row.Docu.OrderId,
                GarrilixOrderId = row.Docu.GarrilixOrderId,
            });
        }

        /// <summary>
        /// Shows the documentation's PDF: an existing one or a new one from the server.
        /// </summary>
        private async Task PdfReportAsync(object id)
        {
            DocuListModel row = GetRow(id);
            if (row == null)
                return;

            DocuActionsAreOpen = false;
            IsBusy = true;
            try
            {
                Order order = await _getOrderDataService.GetOrderByGarrilixIdAsync(row.Docu.GarrilixOrderId);
                // The file path is built from the documentation number, the order's document
                // number (null if no order is found), the Documentation type, the documentation
                // and the order.
                string path = ReportHelper.GetFullReportPath(row.Docu.Number, order?.DocumentNumber, BaseDocumentType.Documentation, row.Docu, order);
                // The choice is offered only when a file already exists at the path. Only the
                // answer "bestehende Dokumentation anzeigen" opens that file; any other answer
                // goes on to create a new one.
                if (System.IO.File.Exists(path)
                    && await _dialogService.ShowChoiceDialog("Dokumentation anzeigen", ChoiceDialogCancelButton, null, "Dokumentation neu erstellen", "bestehende Dokumentation anzeigen") == "bestehende Dokumentation anzeigen")
                {
                    await ReportHelper.OpenPdf(path, _dialogService, _navigationService);
                    return;
                }

                // A new PDF needs the server, so creation stops while offline.
                if (ConnectionState.AnyOfflineModeIsActive())
                {
                    await _dialogService.ShowAlertAsync("Dokumentation kann im Offline-Modus nicht erstellt werden.", "Dokumentation anzeigen", "OK");
                    return;
                }
                await ReportHelper.CreateAndShowFile(row, path, _transferCreatePdf, _dialogService, _navigationService, _logService);
                // Reloads the list after the PDF is created.
                await LoadDocusAsync();
            }
            catch (Exception ex)
            {
                // Any exception during lookup, showing or creation produces this alert, and the
                // exception is also logged.
                await _dialogService.ShowAlertAsync("Fehler beim Erstellen der PDF-Datei", "PDF erstellen", "OK");
                await _logService.WriteLogAsync(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The e-mail to the documentation's members marked for e-mail, in the new e-mail screen.
        /// </summary>
        private async Task EmailToProjectMemberAsync(object id)
        {
            DocuListModel row = GetRow(id);
            if (row == null)
                return;

            DocuActionsAreOpen = false;
            // The e-mail is tied to the documentation as its base document, and each id is set
            // both locally and for Garrilix.
            var email = new EmailModel
            {
                ClientId = _clientId,
                BaseDocumentType = BaseDocumentType.Documentation,
                BaseDocumentId = row.GarrilixId,
                DocuId = row.Id,
                GarrilixDocuId = row.GarrilixId,
                OrderId = row.Docu.OrderId,
                GarrilixOrderId = row.Docu.GarrilixOrderId,
                SendEmailToDocuMember = true,
                EmailRecipientsAddressComObjectModels = new ObservableCollection<AddressComObjectModel>((await _docuDataService.GetDocuAddressAssignsByDocuLocalIdAsync(row.Id))
                    .Where(i => i.EmailList && i.PreferedEmailComObject != null).Select(i => i.PreferedEmailComObject)),
            };
            await _navigationService.NavigateToAsync<NewEmailViewModel>(email);
        }

        /// <summary>
        /// Creates the documentation's PDF on the server together with its activity.
        /// </summary>
        private async Task CreateActivityAsync(object id)
        {
            DocuListModel row = GetRow(id);
            if (row == null)
                return;

            DocuActionsAreOpen = false;
            if (ConnectionState.AnyOfflineModeIsActive())
            {
                await _dialogService.ShowAlertAsync("Aktivität kann im Offline-Modus nicht erstellt werden.", "Aktivität", "OK");
                return;
            }

            IsBusy = true;
            // IsBusy is cleared before any alert, so the error dialog is not hidden behind the
            // busy state.
            DocumentFileModel documentFile = await _transferCreatePdf.CreateNewPdf(row, true);
            IsBusy = false;
            // A null result or a non-empty ErrorMessage both count as failure. The list is
            // reloaded in either case.
            if (documentFile == null || !string.IsNullOrEmpty(documentFile.ErrorMessage))
                await _dialogService.ShowAlertAsync("Aktivität konnte nicht erstellt werden.", "Aktivität", "OK");
            await LoadDocusAsync();
        }

        /// <summary>
        /// The "Sichtbar" box of the actions: stores the documentation's visibility.
        /// </summary>
        public async Task SetDocuVisibleAsync(DocuListModel row)
        {
            // The checkbox writes to row.Visible, and the stored Docu.Visible is the saved state,
            // so a save happens only when the two differ.
            if (row == null || row.Docu.Visible == row.Visible)
                return;

            row.Docu.Visible = row.Visible;
            await _docuDataService.SaveDocu(row.Docu);
        }

        public override async Task BackButtonPressed()
        {
            // The first back press only closes the action panel; the next one goes to the home
            // page.
            if (DocuActionsAreOpen)
            {
                DocuActionsAreOpen = false;
                return;
            }
            await HomeAsync();
        }
        #endregion
    }
}
