/*
 * Lists the proof-of-performance reports of the active order that App holds, lets the user search
 * them, and opens a position overlay for the picked report, from which it can be edited, signed,
 * printed, mailed or turned into documentation. InitializeAsync copies the active order from App
 * and reads mobile profile settings that decide whether the mail and create-docu buttons show. It
 * then calls LoadProofsOfPerformance, which builds one model per report with its positions.
 * Reports and mail contacts are each kept twice: a full list in a "Save" collection and a
 * displayed list that the search setters replace with filtered copies. Mailing gathers email
 * contacts of the debitor and the order members into a checkbox overlay and passes the checked
 * ones to the email screen. Printing shows an existing PDF file or creates a new one, which needs
 * a connection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using NortaTro.ContentViews;
using NortaTro.Converters;
using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Helpers;
using NortaTro.Models;
using NortaTro.Services;
using NortaTro.Services.Connection;
using NortaTro.Services.Data;
using NortaTro.Services.Data.Transfer;
using NortaTro.Services.Database;
using NortaTro.Services.Dialog;
using NortaTro.Services.HttpRequest;
using NortaTro.Services.Message;
using NortaTro.Views;
using Xamarin.Forms;

namespace NortaTro.ViewModels
{
    /// <summary>
    /// Gets from ViewModelBase the services passed through the constructor, plus the busy flag and
    /// overlay handling (ShowOverlay, ClearOverlay, OverlayIsVisible, OverlayContent) that this
    /// class uses.
    /// </summary>
    public class ProofOfPerformanceViewModel : ViewModelBase
    {
        #region Full Properties

        #region COMMANDS

        public Command OnBookingCommand { get; set; }
        public Command NavigateToHomeCommand { get; set; }

        #endregion


        /// <summary>
        /// Copied from App in InitializeAsync. An empty orderIdString means no active order, and
        /// the load and contact search then return early. orderNumber feeds the model conversion
        /// and the PDF file path.
        /// </summary>
        private string orderIdString; private string orderName; private string orderNumber;
        /// <summary>
        /// Resolved through the Xamarin DependencyService in the constructor rather than injected
        /// like the other services.
        /// </summary>
        private readonly IFileHelper _fileHelper;

        public string activeOrderId { get; set; }

        private string _activeOrder;

        /// <summary>
        /// Header text for the active order, built in InitializeAsync as "number: name", or a
        /// notice when no order id is set.
        /// </summary>
        public string ActiveOrder
        {
            get => _activeOrder;
            set
            {
                if (_activeOrder != value)
                {
                    _activeOrder = value;
                    OnPropertyChanged(nameof(ActiveOrder));
                }
            }
        }

        private ObservableCollection<ProofOfPerformanceModel> _proofsOfPerformance;

        /// <summary>
        /// The list the view shows. Loading and searching always assign a new collection instead of
        /// changing this one, so the setter is what notifies the view.
        /// </summary>
        public ObservableCollection<ProofOfPerformanceModel> ProofsOfPerformance
        {
            get => _proofsOfPerformance;
            set
            {
                if (_proofsOfPerformance != value)
                {
                    _proofsOfPerformance = value;
                    OnPropertyChanged(nameof(ProofsOfPerformance));
                }
            }
        }

        private ObservableCollection<ProofOfPerformanceModel> _proofsOfPerformanceSave;

        /// <summary>
        /// The full, unfiltered report list, filled by LoadProofsOfPerformance. It starts out as
        /// the same instance as ProofsOfPerformance. Because the search only replaces
        /// ProofsOfPerformance, this one keeps every report.
        /// </summary>
        public ObservableCollection<ProofOfPerformanceModel> ProofsOfPerformanceSave
        {
            get => _proofsOfPerformanceSave;
            set
            {
                if (_proofsOfPerformanceSave != value)
                {
                    _proofsOfPerformanceSave = value;
                    OnPropertyChanged(nameof(ProofsOfPerformanceSave));
                }
            }
        }

        /// <summary>
        /// Id of the report the mail flow was started for. It is 0 when no mail flow is open:
        /// InitializeAsync sets 0, and closing the mail overlay sets it back.
        /// </summary>
        private int ProofOfPerformanceIdForMail { get; set; }

        private string _searchedProofsOfPerformanceText;

        /// <summary>
        /// Every change of the text starts a new search right away. The search method is async
        /// void, so the setter does not wait for it.
        /// </summary>
        public string SearchedProofsOfPerformanceText
        {
            get => _searchedProofsOfPerformanceText;
            set
            {
                if (_searchedProofsOfPerformanceText != value)
                {
                    _searchedProofsOfPerformanceText = value;
                    OnPropertyChanged(nameof(SearchedProofsOfPerformanceText));
                    SearchProofsOfPermanceCommandExecute();
                }
            }
        }
        
        #region mail dialog, contacts, selected contacts

        private ObservableCollection<AddressComObjectModel> _mailContacts;

        /// <summary>
        /// The contacts shown in the mail overlay. A search replaces this collection, and
        /// MailContactsSave keeps the full list.
        /// </summary>
        public ObservableCollection<AddressComObjectModel> MailContacts
        {
            get => _mailContacts;
            set
            {
                if (_mailContacts != value)
                {
                    _mailContacts = value;
                    OnPropertyChanged(nameof(MailContacts));
                }
            }
        }

        /// <summary>
        /// Ids of contacts that stay checked while the contact list is rebuilt after the search
        /// text is cleared. Created empty in InitializeAsync.
        /// </summary>
        private List<int> saveSelectedMailContactIds { get; set; }

        // The full contact list of the mail overlay; MailContacts shows the part the search leaves.
        private ObservableCollection<AddressComObjectModel> MailContactsSave { get; set; }

        private string _goToMailButtonText;

        /// <summary>
        /// Label of the button that opens the email screen. The checkbox command sets it to the
        /// number of checked recipients, or to the manual-recipient text when none is checked.
        /// </summary>
        public string GoToMailButtonText
        {
            get => _goToMailButtonText;
            set
            {
                if (_goToMailButtonText != value)
                {
                    _goToMailButtonText = value;
                    OnPropertyChanged(nameof(GoToMailButtonText));
                }
            }
        }

        private bool _selectAllMailContactsButtonIsEnabled;

        /// <summary>
        /// Enabled while at least one contact of the full list is unchecked. The mail button sets
        /// it to true when the overlay opens.
        /// </summary>
        public bool SelectAllMailContactsButtonIsEnabled
        {
            get => _selectAllMailContactsButtonIsEnabled;
            set
            {
                if (_selectAllMailContactsButtonIsEnabled != value)
                {
                    _selectAllMailContactsButtonIsEnabled = value;
                    OnPropertyChanged(nameof(SelectAllMailContactsButtonIsEnabled));
                }
            }
        }

        private bool _selectNoMailContactsButtonIsEnabled;

        /// <summary>
        /// Enabled while at least one contact is checked, as set by the checkbox command.
        /// </summary>
        public bool SelectNoMailContactsButtonIsEnabled
        {
            get => _selectNoMailContactsButtonIsEnabled;
            set
            {
                if (_selectNoMailContactsButtonIsEnabled != value)
                {
                    _selectNoMailContactsButtonIsEnabled = value;
                    OnPropertyChanged(nameof(SelectNoMailContactsButtonIsEnabled));
                }
            }
        }

        private ObservableCollection<AddressComObjectModel> _selectedMailContacts;

        /// <summary>
        /// Checked contacts of the full list, rebuilt by the checkbox command. The contact search
        /// reads it to remember selections before it rebuilds the list.
        /// </summary>
        public ObservableCollection<AddressComObjectModel> SelectedMailContacts
        {
            get => _selectedMailContacts;
            set
            {
                if (_selectedMailContacts != value)
                {
                    _selectedMailContacts = value;
                    OnPropertyChanged(nameof(SelectedMailContacts));
                }
            }
        }

        private string _searchedMailContactsText;

        /// <summary>
        /// Each change runs the contact search, either rebuilding the full list when the text is
        /// empty or filtering it otherwise.
        /// </summary>
        public string SearchedMailContactsText
        {
            get => _searchedMailContactsText;
            set
            {
                if (_searchedMailContactsText != value)
                {
                    _searchedMailContactsText = value;
                    OnPropertyChanged(nameof(SearchedMailContactsText));
                    SearchMailContactsCommandExecute();
                }
            }
        }

        /// <summary>
        /// Starts as true. The print method sets it back to true in its finally block, whatever way
        /// printing ends.
        /// </summary>
        private bool _printButtonIsEnabled = true;

        public bool PrintButtonIsEnabled
        {
            get => _printButtonIsEnabled;
            set
            {
                if (_printButtonIsEnabled != value)
                {
                    _printButtonIsEnabled = value;
                    OnPropertyChanged(nameof(PrintButtonIsEnabled));
                }
            }
        }

        private bool _mailButtonIsVisible;

        /// <summary>
        /// True when a sender address is set or the sender is taken from the staff member.
        /// ShowPositionOverlay copies it to the position view.
        /// </summary>
        public bool MailButtonIsVisible
        {
            get => _mailButtonIsVisible;
            set
            {
                if (_mailButtonIsVisible != value)
                {
                    _mailButtonIsVisible = value;
                    OnPropertyChanged(nameof(MailButtonIsVisible));
                }
            }
        }

        /// <summary>
        /// Overlay view for choosing mail recipients. It is kept so that ShowOverlay can reuse it
        /// and so that CheckOverlayClosingActions can tell which overlay is closing.
        /// </summary>
        public MailSelectionView mailSelectionView { get; set; }

        #endregion

        #region Position List

        /// <summary>
        /// Overlay that shows the positions of the selected report and its action buttons.
        /// ShowPositionOverlay sets it up again on every selection.
        /// </summary>
        public PositionListView positionListView { get; set; }

        #endregion

        #region CreateDocuments

        private bool _createDocuFromPoPButtonIsVisible;

        /// <summary>
        /// Decided in InitializeAsync from the documentation license and a profile setting, then
        /// copied to the position view.
        /// </summary>
        public bool CreateDocuFromPoPButtonIsVisible
        {
            get => _createDocuFromPoPButtonIsVisible;
            set
            {
                if (_createDocuFromPoPButtonIsVisible != value)
                {
                    _createDocuFromPoPButtonIsVisible = value;
                    OnPropertyChanged(nameof(CreateDocuFromPoPButtonIsVisible));
                }
            }
        }
        #endregion
        #region Action on selected POP in Items of List
        private ProofOfPerformanceModel _selectedProofOfPerformance;
        /// <summary>
        /// The setter neither compares the old value nor raises a change notification. Any
        /// assignment opens the position overlay, even of the same report. Assigning null opens
        /// nothing.
        /// </summary>
        public ProofOfPerformanceModel SelectedProofOfPerformance
        {
            get => _selectedProofOfPerformance;
            set
            {
                _selectedProofOfPerformance = value;

                ShowPositionOverlay();
            }

        }

        #endregion


        #endregion



        /// <summary>
        /// Each of these expression-bodied properties builds a new Command every time it is read,
        /// so a binding gets its own instance.
        /// </summary>
        public ICommand AddProofOfPerformanceButtonClickedCommand => new Command(async () => await AddProofOfPerformanceButtonClicked());

        public ICommand MailContactCheckboxClickedCommand => new Command(() => ExecuteMailContactCheckboxClickedCommand());
        public ICommand GoToMailButtonClicked => new Command(async () => await ExecuteGoToMailButtonClicked());
        public ICommand SelectAllMailContactsButtonClicked => new Command(() => ExecuteSelectAllMailContactsButtonClicked());
        public ICommand SelectNoMailContactsButtonClicked => new Command(() => ExecuteSelectNoMailContactsButtonClicked());




        /// <summary>
        /// The data services, all passed to the constructor and stored unchanged for the view
        /// model's lifetime.
        /// </summary>
        private MobileProfileDataService _mobileProfileDataService { get; }
        private ProofOfPerformanceDataService _proofOfPerformanceDataService { get; }
        private GetOrderDataService _getOrderDataService { get; }
        private ComObjectDataService _comObjectDataService { get; }
        private IDbService _dbService { get; }
        private ConnectionService _connectionService { get; }
        private SyncDataService _syncDataService { get; }
        private EmailDataService _emailDataService { get; }
        private TransferCreatePdf _transferCreatePdf { get; }
        /// <summary>
        /// Stores the injected services and hands the shared ones to ViewModelBase. No data is
        /// loaded here; that waits for InitializeAsync.
        /// </summary>
        public ProofOfPerformanceViewModel(IDialogService dialogService,
                                        INavigationService navigationService,
                                        IHttpRequestService httpRequestService,
                                        IMessageService messageService,
                                        LogService logService,
                                        MobileProfileDataService mobileProfileDataService,
                                        ProofOfPerformanceDataService proofOfPerformanceDataService,
                                        GetOrderDataService getOrderDataService,
                                        IDbService dbService,
                                        ComObjectDataService comObjectDataService,
                                        SyncDataService syncDataService,
                                        ConnectionService connectionService,
                                        EmailDataService emailDataService,
                                        TransferCreatePdf transferCreatePdf
                                        )
                                        : base(dialogService, navigationService, httpRequestService, messageService, logService)
        {
            _mobileProfileDataService = mobileProfileDataService;
            _proofOfPerformanceDataService = proofOfPerformanceDataService;
            _getOrderDataService = getOrderDataService;
            _dbService = dbService;
            _comObjectDataService = comObjectDataService;
            _syncDataService = syncDataService;
            _connectionService = connectionService;
            _emailDataService = emailDataService;
            _transferCreatePdf = transferCreatePdf;
            _fileHelper = DependencyService.Get<IFileHelper>();
        }

        /// <summary>
        /// Runs when the page is navigated to. It resets the search state, reads the active order
        /// and settings, and loads the reports, with IsBusy set for the whole run.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            IsBusy = true;
            await base.InitializeAsync(navigationData);
            // Setting the search texts to empty goes through their setters, so each search runs
            // when the text was not already empty.
            SearchedMailContactsText = string.Empty;
            SearchedProofsOfPerformanceText = string.Empty;
            ProofOfPerformanceIdForMail = 0;
            saveSelectedMailContactIds = new List<int>();
            // The active order comes from App state, not from navigationData, so the page always
            // shows the order that is active at that moment.
            orderIdString = App.activeOrderId; orderName = App.activeOrderName; orderNumber = App.activeOrderNumber;

            // Any non-empty id shows "number: name", for example "1042: Neubau", and an empty id
            // shows the notice.
            if (orderIdString != string.Empty)
            {
                ActiveOrder = orderNumber + ": " + orderName;
            }
            else
            {
                ActiveOrder = "kein aktiver Auftrag ausgewählt";
            }

            // Name, which is shown as the staff member, is built from the staff number and name
            // held in App.
            Name = App.staffNumber + " " + App.staffName;
            GoToMailButtonText = "manuelle Empfänger \uF0E0";

            // Mail is offered when a sender address is configured or when the staff-sender setting
            // reads as true. Boolean.TryParse accepts only "true" or "false" in any letter case
            // and leaves false for anything else, null included.
            var sender = await _mobileProfileDataService.GetMobileSettingProfileSettingValue(SysMobileSettingEnum.EmailSenderAddress);
            var senderFromStaff = await _mobileProfileDataService.GetMobileSettingProfileSettingValue(SysMobileSettingEnum.EmailSenderAddressFromStaff);
            bool boolEmailSenderAddressFromStaff = false;
            Boolean.TryParse(senderFromStaff, out boolEmailSenderAddressFromStaff);
            if (!string.IsNullOrEmpty(sender) || boolEmailSenderAddressFromStaff == true)
            {
                MailButtonIsVisible = true;
            }
            else
            {
                MailButtonIsVisible = false;
            }
            // The create-docu button needs three things: a non-empty license string, that string
            // converting to true, and the profile setting converting to true. The string check
            // comes first, so the converter never receives an empty license.
            var createDocuFromPosString = await _mobileProfileDataService.GetMobileSettingProfileSettingValue(SysMobileSettingEnum.EnableDocusFromProofsOfPerformance);
            if (!string.IsNullOrEmpty(App.LicenseDocumentation) && (bool)_string2boolConverter.Convert(App.LicenseDocumentation, null, null, null)
                && (bool)_string2boolConverter.Convert(createDocuFromPosString, null, null, null))
            {
                CreateDocuFromPoPButtonIsVisible = true;
            }
            else
            {
                CreateDocuFromPoPButtonIsVisible = false;
            }
            // Loaded last, so the reports are built with the order fields set above.
            await LoadProofsOfPerformance();
            IsBusy = false;
        }

        /// <summary>
        /// Fills the position overlay for the selected report and wires its buttons. It does
        /// nothing when the selection is null.
        /// </summary>
        private void ShowPositionOverlay()
        {
            if (SelectedProofOfPerformance != null)
            {
                // ShowOverlay returns the view, and the result is stored so that the same view is
                // reused on the next selection.
                positionListView = ShowOverlay(positionListView);
                positionListView.Positions = SelectedProofOfPerformance.Positions;

                //view function to icon calls
                positionListView.EditBtnCommand = new Command(async () => await ExecuteEditProofOfPerformanceButtonClicked());
                // The button commands are built anew for each selection. They act on
                // SelectedProofOfPerformance at the time of the click.
                positionListView.MailBtnCommand = new Command(async () => await ExecuteMailProofOfPerformanceButtonClicked());
                positionListView.PrintBtnCommand = new Command(async () => await ExecutePrintProofOfPerformanceButtonClicked());
                positionListView.SignBtnCommand = new Command(async () => await ExecuteSignProofOfPerformanceButtonClicked());
                // The position view gets the visibility flags as they are now. A later change of
                // the view model flags does not reach the view until the overlay is shown again.
                positionListView.MailBtnIsVisible = MailButtonIsVisible;

                //viewing creat docs from pop commands and view fields
                positionListView.CreateDocuFromPopBtnIsVisible = CreateDocuFromPoPButtonIsVisible;
                positionListView.CreateDocuFromPopBtnCommand = new Command(async () => await ExecuteCreateDocuFromProofOfPerformanceButtonClicked());

                // The overlay title is the fixed report label followed by the report's document
                // number.
                positionListView.Title = "Regiebericht " + SelectedProofOfPerformance.DocumentNumber;
            }
        }
        /// <summary>
        /// Only the Escape key is handled, and it closes an open overlay. Any other key is ignored.
        /// </summary>
        public void OnKeyDown(string key)
        {
            switch (key)
            {
                case "Escape":
                    CloseDetailViews();
                    break;
                default: break;
            }
        }
        /// <summary>
        /// Returns true when an overlay was open and has been cleared, and false when nothing was
        /// open.
        /// </summary>
        public bool CloseDetailViews()
        {
            var selectedItemView = 0;
            if (OverlayIsVisible == true) { selectedItemView++; }

            if (selectedItemView > 0)
            {
                ClearOverlay();
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Load the proofs of performance of the active order
        /// </summary>
        /// <returns></returns>
        public async Task LoadProofsOfPerformance()
        {
            try
            {
                // Without an active order it returns before IsBusy is set, and the current lists
                // stay as they are.
                if(string.IsNullOrEmpty(orderIdString))
                {
                    return;
                }
           

                IsBusy = true;
                // Convert.ToInt32 throws on a non-numeric id. That exception lands in the catch
                // below, which only logs it.
                List<ProofOfPerformance> proofsOfPerformance = await _proofOfPerformanceDataService.GetProofsOfPerformanceToOrderAsync(Convert.ToInt32(orderIdString));

                var popList = new List<ProofOfPerformanceModel>();


                foreach (var pop in proofsOfPerformance)
                {
                    // Positions are fetched by the report's local Id, one database query per
                    // report.
                    List<ProofOfPerformancePos> proofOfPerformancePositions = await _proofOfPerformanceDataService.GetProofOfPerformancePositionsByLocalIdAsync(pop.Id);
                    // The order is looked up per report by its GarrilixOrderId. If no order is
                    // found, the next use of the result throws, and the whole load stops in the
                    // catch, leaving the previous list on screen.
                    Order orderFromProofOfPerformance = await _getOrderDataService.GetOrderByGarrilixIdAsync(pop.GarrilixOrderId);

                    //view to model, which adds an integer to count the to performance positions and special formatings for view
                    var model = await new ProofOfPerformanceModel().ConvertFromEntity(pop, orderNumber, _emailDataService);
                    // ConvertFromEntity received the active order's number. This line then sets
                    // OrderNumber to the document number of the order the report actually belongs
                    // to.
                    model.OrderNumber = orderFromProofOfPerformance.DocumentNumber;
                    model.Positions = new List<ProofOfPerformancePositionModel>();

                    foreach (var item in proofOfPerformancePositions)
                    {
                        // Each position entity is turned into a display model with the database
                        // service, one await per position.
                        var proofOfPerformancePositionModel = await new ProofOfPerformancePositionModel().PrepareProofOfPerformancePositionModel(item, _dbService);
                        model.Positions.Add(proofOfPerformancePositionModel);
                    }

                    // PositionsCount is the number of position entities, for example 4 when the
                    // report has four positions.
                    model.PositionsCount = proofOfPerformancePositions.Count();

                    

                    popList.Add(model);
                }

                // Sorts by Id, highest first, so the newest local reports come first. For example,
                // Ids 3, 7 and 5 become 7, 5, 3.
                var orderedList = popList.OrderByDescending(i => i.Id).ToList().OrderByDescending(i => i.Id).ToList();

                // Both properties point to the same new collection. The search later replaces only
                // ProofsOfPerformance, so this full list survives filtering.
                ProofsOfPerformance = new ObservableCollection<ProofOfPerformanceModel>(orderedList);
                ProofsOfPerformanceSave = ProofsOfPerformance;

                IsBusy = false;
            }
            catch (Exception ex)
            {
                // Errors are only logged. The user sees no message, and the lists stay as they
                // were before the load.
                await _logService.WriteLogAsync(ex);
            }
        }

        #region command functionalities

        /// <summary>
        /// Signed reports are closed to editing. The user gets an alert and no navigation happens.
        /// Otherwise the selected model is passed to the edit screen.
        /// </summary>
        private async Task ExecuteEditProofOfPerformanceButtonClicked()
        {
            if (SelectedProofOfPerformance != null)
            {
                if (SelectedProofOfPerformance.IsSigned)
                {
                    await _dialogService.ShowAlertAsync("Regiebericht ist bereits abgeschlossen und kann nicht mehr bearbeitet werden.", "Regiebericht bearbeiten", "OK");
                    return;
                }
                await _navigationService.NavigateToAsync<EditProofOfPerformanceViewModel>(SelectedProofOfPerformance);
            }
            else
            {
                await _logService.WriteLogAsync("SelectedProofOfPerformance is null", "", LogLevel.Error);
            }
        }
        /// <summary>
        /// A new report uses the same edit screen as editing, started with an empty model.
        /// </summary>
        private async Task AddProofOfPerformanceButtonClicked()
        {
            var emptyModel = new ProofOfPerformanceModel();
            await _navigationService.NavigateToAsync<EditProofOfPerformanceViewModel>(emptyModel);
        }
        /// <summary>
        /// Starts the mail flow for the selected report. With debitor contacts it shows the
        /// selection overlay; without them it opens the email screen directly.
        /// </summary>
        private async Task ExecuteMailProofOfPerformanceButtonClicked()
        {
            try
            {
                if (SelectedProofOfPerformance != null)
                {
                    // The Id is stored so that ExecuteGoToMailButtonClicked can find the report
                    // again after the overlay step.
                    ProofOfPerformanceIdForMail = SelectedProofOfPerformance.Id;
                    // Cleared so that a direct jump to the email screen starts with no recipients
                    // from an earlier mail flow.
                    MailContactsSave = null;
                    var mailContactsList = new List<AddressComObjectModel>();

                    var allSymbols = await _dbService.GetDbTable<Symbol>();
                    var allComTypes = await _comObjectDataService.GetAllComTypesAsync();

                    //get email of debitor (Auftraggeber)
                    if (SelectedProofOfPerformance.DebitorId.HasValue)
                    {
                        // Only the debitor's own communication entries are read here. DebitorId is
                        // known to have a value in this branch.
                        var comObjectsList = await _comObjectDataService.GetComObjectsForAddress(Convert.ToInt32(SelectedProofOfPerformance.DebitorId));
                        if (comObjectsList.Count > 0)
                        {
                            var allSysComTypes = await _dbService.GetDbTable<SysComType>();
                            foreach (var comObject in comObjectsList)
                            {
                                if (comObject.ComTypeId == 5)
                                {
                                    // The com type is looked up for each matching entry and passed
                                    // to the model conversion together with all system com types.
                                    var comType = await _comObjectDataService.GetComTypeByGarrilixIdAsync(comObject.ComTypeId);
                                    var comObjectModel = new AddressComObjectModel().ConvertFromEntity(comObject, comType, allSysComTypes);
                                    mailContactsList.Add(comObjectModel);
                                }
                            }
                        }

                        //get contact persons of this Debitor for order (Ansprechpartner)
                        var contactPersonEmailsOfOrderList = await _comObjectDataService.GetEmailComObjectsForOrderMembers(SelectedProofOfPerformance.GarrilixOrderId);


                        // The member list is checked for null before use, unlike the debitor list
                        // above.
                        if (contactPersonEmailsOfOrderList != null && contactPersonEmailsOfOrderList.Count > 0)
                        {
                            foreach (var memberComObj in contactPersonEmailsOfOrderList)
                            {
                                // Order member contacts are added only when no debitor contact has
                                // the same GarrilixId, so an address found both ways appears once.
                                if (!mailContactsList.Where(i => i.GarrilixId == memberComObj.GarrilixId).Any())
                                {
                                    mailContactsList.Add(memberComObj);
                                }
                            }
                        }
                        // With at least one contact, the overlay opens with the contacts sorted by
                        // address value. With none, the email screen opens for manual entry.
                        if (mailContactsList.Count > 0)
                        {
                            MailContacts = new ObservableCollection<AddressComObjectModel>(mailContactsList.OrderBy(i => i.Value));
                            // The full list and the shown list start as the same instance, until a
                            // contact search assigns a filtered copy to MailContacts.
                            MailContactsSave = MailContacts;
                            SelectAllMailContactsButtonIsEnabled = true;
                            mailSelectionView = ShowOverlay(mailSelectionView);
                        }
                        else
                        {
                            await ExecuteGoToMailButtonClicked();
                        }
                    }
                    else
                    {
                        await ExecuteGoToMailButtonClicked();
                    }


                }
                else
                {
                    await _logService.WriteLogAsync("popId is null", "", LogLevel.Error);
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }
        /// <summary>
        /// Signing happens on its own screen, which gets the selected report model.
        /// </summary>
        private async Task ExecuteSignProofOfPerformanceButtonClicked()
        {
            if (SelectedProofOfPerformance != null)
            {
                await _navigationService.NavigateToAsync<SignatureViewModel>(SelectedProofOfPerformance);
            }
            else
            {
                await _logService.WriteLogAsync("SelectedProofOfPerformance is null", "", LogLevel.Error);
            }
        }
        /// <summary>
        /// Returns true when a PDF was shown or created, or when the choice dialog was left. It
        /// returns false on a missing selection, an offline state or an exception.
        /// </summary>
        private async Task<bool> ExecutePrintProofOfPerformanceButtonClicked()
        {
            try
            {
                if (SelectedProofOfPerformance != null)
                {
                    var docFileModel = new DocumentFileModel();
                    // The file path depends on the report's document number and the active order
                    // number, so the same report under another active order gives another path.
                    var path = ReportHelper.GetFullReportPath(SelectedProofOfPerformance.DocumentNumber, orderNumber, BaseDocumentType.ProofOfPerformance);
                    if (System.IO.File.Exists(path))
                    {
                        // An existing file leads to a choice. Cancel, or any answer other than the
                        // two options, reaches the return true below without showing or creating
                        // anything.
                        var message = await _dialogService.ShowChoiceDialog("Regiebericht anzeigen", ChoiceDialogCancelButton, null, "Regiebericht neu erstellen", "bestehenden Regiebericht anzeigen");
                        IsBusy = true;
                        switch (message)
                        {
                            case "bestehenden Regiebericht anzeigen":
                                await ReportHelper.OpenPdf(path, _dialogService, _navigationService);
                                break;
                            case "Regiebericht neu erstellen":
                                // Creating anew writes the PDF to the same path as the existing
                                // file.
                                return await CreateNewPdf(SelectedProofOfPerformance, path);
                        }
                        return true;
                    }
                    else
                    {
                        // With no file yet, the PDF is created without asking.
                        IsBusy = true;
                        return await CreateNewPdf(SelectedProofOfPerformance, path);
                    }
                }
                else
                {
                    await _dialogService.ShowAlertAsync("Fehler beim Erstellen der PDF-Datei", "PDF erstellen", "OK");
                    await _logService.WriteLogAsync("SelectedProofOfPerformance is null", "", LogLevel.Error);
                    return false;
                }
            }

            catch (Exception ex)
            {
                await _dialogService.ShowAlertAsync("Fehler beim Erstellen der PDF-Datei", "PDF erstellen", "OK");
                await _logService.WriteLogAsync(ex);
                return false;
            }
            finally
            {
                // Runs after every return above as well, so the busy flag and the print button are
                // always reset.
                PrintButtonIsEnabled = true;
                IsBusy = false;
            }
        }
        /// <summary>
        /// PDF creation needs a connection. A report never synced (GarrilixId 0) is synced first so
        /// the server knows it before the PDF is requested.
        /// </summary>
        private async Task<bool> CreateNewPdf(ProofOfPerformanceModel popToEdit, string path)
        {
            //create report
            var connectionResult = await CheckConnectionForPrint();
            // Offline, the user gets an alert and the method returns false without syncing.
            if (connectionResult.IsConnectAble)
            {
                if (popToEdit.GarrilixId == 0)
                {
                    // A report with GarrilixId 0 has no server id yet, so a sync runs before the
                    // PDF is requested.
                    await _syncDataService.SyncToGarrilixMobile(GetType().FullName, "CreateNewPdf", true);
                }
                // Returns true once the create-and-show call has completed without throwing.
                await ReportHelper.CreateAndShowFile(popToEdit, path, _transferCreatePdf, _dialogService, _navigationService, _logService);
                return true;
            }
            else
            {
                await _dialogService.ShowAlertAsync("Regiebericht kann im Offline-Modus nicht erstellt werden.", "Regiebericht anzeigen", "OK");
            }
            return false;
        }
        /// <summary>
        /// Wraps the connection check so that the print path has one place to ask for connectivity.
        /// </summary>
        private async Task<ConnectionResult> CheckConnectionForPrint()
        {
            var connectionResult = await _connectionService.CheckConnection();
            return connectionResult;
        }
        /// <summary>
        /// Runs from the search text setter as async void. Every exception is caught and logged
        /// here, because no caller awaits it.
        /// </summary>
        private async void SearchProofsOfPermanceCommandExecute()
        {

            try
            {
                // Filters the saved full list, so nothing is filtered before the first load or when
                // the order has no proofs.
                if (_proofsOfPerformanceSave != null && _proofsOfPerformanceSave.Count > 0)
                {
                    // The text is split on single spaces, and every word must match at least one
                    // field. So "müller 12" keeps reports with "müller" in one field and "12" in
                    // the same or another field. An empty text gives one empty word, which any
                    // non-null field contains.
                    string[] searchWords = SearchedProofsOfPerformanceText.ToLower().Split(' ');
                    var proofsOfPerformance = new List<ProofOfPerformanceModel>(ProofsOfPerformanceSave);
                    foreach (string word in searchWords)
                    {
                        proofsOfPerformance = proofsOfPerformance.Where(x => (x.DocumentNumber != null && x.DocumentNumber.ToLower().Contains(word)) ||
                                                                             (x.Name1 != null && x.Name1.ToLower().Contains(word)) ||
                                                                             (x.Name2 != null && x.Name2.ToLower().Contains(word)) ||
                                                                             (x.Name3 != null && x.Name3.ToLower().Contains(word)) ||
                                                                             (x.Street != null && x.Street.ToLower().Contains(word)) ||
                                                                             (x.Location != null && x.Location.ToLower().Contains(word)) ||
                                                                             (x.Subject != null && x.Subject.ToLower().Contains(word))
                                                                             ).ToList();
                    }
                    ProofsOfPerformance = new ObservableCollection<ProofOfPerformanceModel>(proofsOfPerformance);
                }
                // An empty text reloads from the database. That replaces both lists, including any
                // filter result from just above.
                if (string.IsNullOrEmpty(SearchedProofsOfPerformanceText))
                {
                    await LoadProofsOfPerformance();
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }
        /// <summary>
        /// Recounts the checked contacts from the full list, so contacts hidden by the search count
        /// too, and updates the button label and enabled states.
        /// </summary>
        private void ExecuteMailContactCheckboxClickedCommand()
        {
            //update intern coounter and button texts for selection!
            SelectedMailContacts = new ObservableCollection<AddressComObjectModel>(MailContactsSave.Where(i => i.IsSelectedForContact == true).ToList());
            // For example, three checked contacts make the label read "3 Empfänger" followed by
            // the icon.
            var count = SelectedMailContacts.Count();
            if (count == 0)
            {
                GoToMailButtonText = "manuelle Empfänger \uF0E0";
            }
            else
            {
                GoToMailButtonText = Convert.ToString(count) + " Empfänger \uF0E0";
            }
            // Select-none is usable only while something is checked. With zero checked it is
            // disabled.
            if (count > 0)
            {
                SelectNoMailContactsButtonIsEnabled = true;
            }
            else
            {
                SelectNoMailContactsButtonIsEnabled = false;
            }
            // Select all stays enabled while at least one contact is unchecked.
            if (count < MailContactsSave.Count)
            {
                SelectAllMailContactsButtonIsEnabled = true;
            }
            else
            {
                SelectAllMailContactsButtonIsEnabled = false;
            }
        }

        /// <summary>
        /// Opens the email screen for the report stored in ProofOfPerformanceIdForMail, with the
        /// checked contacts as recipients.
        /// </summary>
        private async Task ExecuteGoToMailButtonClicked()
        {
            // Looks up the stored Id in the displayed report list. If nothing matches, it writes a
            // log entry and opens no screen.
            var popToEdit = ProofsOfPerformance.Where(i => i.Id == ProofOfPerformanceIdForMail).FirstOrDefault();
            if (popToEdit == null)
            {
                await _logService.WriteLogAsync("popToEdit is null", "", LogLevel.Error);
                return;
            }
            var recipients = new List<AddressComObjectModel>();
            // The checked contacts of the full list, also those the search hides. It is null when
            // the mail screen is opened directly without the selection overlay, which leaves the
            // recipient list empty for manual entry.
            if (MailContactsSave != null)
            {
                recipients = MailContactsSave.Where(i => i.IsSelectedForContact == true).ToList();
            }

            // The sender settings are read again here, with the same rule as in InitializeAsync. A
            // missing configuration shows an alert instead of opening the email screen.
            var sender = await _mobileProfileDataService.GetMobileSettingProfileSettingValue(SysMobileSettingEnum.EmailSenderAddress);
            var senderFromStaff = await _mobileProfileDataService.GetMobileSettingProfileSettingValue(SysMobileSettingEnum.EmailSenderAddressFromStaff);
            bool boolEmailSenderAddressFromStaff = false;
            Boolean.TryParse(senderFromStaff, out boolEmailSenderAddressFromStaff);
            if (!string.IsNullOrEmpty(sender) || boolEmailSenderAddressFromStaff == true)
            {
                // The email model takes the debitor as address and the report's server id as base
                // document, so the email screen can link the mail to this report.
                var emailModel = new EmailModel
                {
                    AddressId = popToEdit.DebitorId,
                    BaseDocumentId = popToEdit.GarrilixId,
                    BaseDocumentType = BaseDocumentType.ProofOfPerformance,
                    EmailRecipientsAddressComObjectModels = new ObservableCollection<AddressComObjectModel>(recipients)
                };
                await _navigationService.NavigateToAsync<NewEmailViewModel>(emailModel);
            }
            else
            {
                await _dialogService.ShowAlertAsync("Email Funktion ist nicht eingerichtet.", "Email senden", "OK");
            }




        }
        /// <summary>
        /// Closing the recipient overlay also forgets the report Id, so a later mail flow cannot
        /// reuse it by mistake.
        /// </summary>
        private void ExecuteCloseMailSelectionViewCommand()
        {
            ClearOverlay();
            ProofOfPerformanceIdForMail = 0;
        }
        /// <summary>
        /// Checks only the contacts now displayed. Contacts hidden by the search keep their state.
        /// </summary>
        private void ExecuteSelectAllMailContactsButtonClicked()
        {
            foreach (var e in MailContacts)
            {
                e.IsSelectedForContact = true;
            }
        }
        /// <summary>
        /// Unchecks only the displayed contacts, in the same way as select-all.
        /// </summary>
        private void ExecuteSelectNoMailContactsButtonClicked()
        {
            foreach (var e in MailContacts)
            {
                e.IsSelectedForContact = false;
            }
        }

        /// <summary>
        /// Runs from the contact search setter as async void, with every exception caught and
        /// logged.
        /// </summary>
        private async void SearchMailContactsCommandExecute()
        {
            try
            {

                // Without an active order there is no order to rebuild contacts from, so the list
                // stays unchanged.
                if (string.IsNullOrEmpty(orderIdString))
                {
                    return;
                }
                // An empty search text rebuilds the full contact list from the order's debitor and
                // members. Any other text filters the full list, so a shorter text finds again.
                if (string.IsNullOrEmpty(SearchedMailContactsText) && ProofsOfPerformance != null)
                {
                    // Before the rebuild it keeps the remembered selection current. Ids of checked
                    // contacts are added, and shown contacts that are no longer checked are
                    // removed. For example, remembered {1,2}, checked {2,3} and shown {1,2,3} give
                    // {1,2,3} after adding and {2,3} after removing 1.
                    if (SelectedMailContacts != null)
                    {
                        foreach (var i in SelectedMailContacts.Select(i => i.Id).ToList())
                        {
                            if (!(saveSelectedMailContactIds.Contains(i)))
                            {
                                saveSelectedMailContactIds.Add(i);
                            }
                        }

                        foreach (var id in MailContacts.Select(i => i.Id))
                        {
                            //all mail contact list ids, also in selected list
                            if (saveSelectedMailContactIds.Contains(id))
                            {
                                if (MailContacts.Select(i => i.Id).Contains(id))
                                {
                                    if (!SelectedMailContacts.Select(i => i.Id).Contains(id))
                                    {
                                        saveSelectedMailContactIds.Remove(id);
                                    }
                                }
                            }
                        }

                    }

                    // A fresh empty collection becomes both the shown and the full list, and it is
                    // filled in place below.
                    MailContacts = new ObservableCollection<AddressComObjectModel>();
                    MailContactsSave = MailContacts;
                    var allSymbols = await _dbService.GetDbTable<Symbol>();
                    var allComTypes = await _dbService.GetDbTable<ComType>();

                    if (!string.IsNullOrEmpty(orderIdString))
                    {
                        // The rebuild uses the App's active order, looked up by its server id, and
                        // takes that order's debitor.
                        var order = await _getOrderDataService.GetOrderByGarrilixIdAsync(Convert.ToInt32(orderIdString));
                        if (order != null)
                        {
                            var debitorId = order.DebitorId;

                            var comObjectsList = await _comObjectDataService.GetComObjectsForAddress(debitorId);

                            var mailContactsList = new List<AddressComObjectModel>();

                            foreach (var comObject in comObjectsList)
                            {
                                if (comObject.ComTypeId == 5)
                                {
                                    // The contact model is copied here field by field from the
                                    // entity, instead of through ConvertFromEntity as the mail
                                    // button does.
                                    var comObjectModel = new AddressComObjectModel
                                    {
                                        Id = comObject.Id,
                                        GarrilixId = comObject.GarrilixId,
                                        ClientId = comObject.ClientId,
                                        AddressId = comObject.AddressId,
                                        ComTypeId = comObject.ComTypeId,
                                        Value = comObject.Value,
                                        Info = comObject.Info,
                                        Sort = comObject.Sort,
                                        ForeignId = comObject.ForeignId
                                    };
                                    if (!MailContacts.Contains(comObjectModel))
                                    {
                                        MailContacts.Add(comObjectModel);
                                    }
                                }
                            }

                            // The order members' contacts, as the mail button adds them in
                            // ExecuteMailProofOfPerformanceButtonClicked.
                            foreach (var memberComObj in await _comObjectDataService.GetEmailComObjectsForOrderMembers(order.GarrilixId))
                            {
                                if (!MailContacts.Where(i => i.GarrilixId == memberComObj.GarrilixId).Any())
                                {
                                    MailContacts.Add(memberComObj);
                                }
                            }
                        }
                    }

                }
                else if (MailContactsSave != null && MailContactsSave.Count > 0)
                {
                    var comObjectsList = MailContactsSave.Where(x => (x.Value != null && x.Value.ToLower().Contains(SearchedMailContactsText.ToLower())) ||
                                                                 (!string.IsNullOrEmpty(x.Info) && x.Info.ToLower().Contains(SearchedMailContactsText.ToLower()))
                                                                 );
                    var comObjects = new ObservableCollection<AddressComObjectModel>();
                    foreach (var comObject in comObjectsList)
                    {
                        comObjects.Add(comObject);
                    }

                    // Only the shown list is replaced, so clearing the text later can rebuild from
                    // the order.
                    MailContacts = comObjects;
                }
                //needed to set back IsSelectedForContact when search text is cleared. Without it crashs, because it is filtered throw save selected ids
                foreach (var c in MailContacts)
                {
                    // Contacts whose Id is remembered are checked again. This loop only sets the
                    // checkmark, it never clears one.
                    if (saveSelectedMailContactIds.Contains(c.Id))
                    {
                        c.IsSelectedForContact = true;
                    }
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }
        #endregion
        #region overwrite customs

        /// <summary>
        /// The hardware back button leads to the home page instead of the previous page.
        /// </summary>
        public override async Task BackButtonPressed()
        {
            await HomeAsync();
        }

        #endregion

        /// <summary>
        /// Called when an overlay closes. Only the mail selection overlay needs cleanup; any other
        /// overlay, the position list included, closes without further action.
        /// </summary>
        public override void CheckOverlayClosingActions()
        {
            if (OverlayContent == null)
            {
                return;
            }

            if (OverlayContent == mailSelectionView)
            {
                ExecuteCloseMailSelectionViewCommand();
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Opens the documentation editor with the selected report. IsBusy is set around the
        /// navigation, and nothing happens without a selection.
        /// </summary>
        public async Task ExecuteCreateDocuFromProofOfPerformanceButtonClicked()
        {
            if (SelectedProofOfPerformance != null)
            {
                IsBusy = true;
                await _navigationService.NavigateToAsync<EditDocuViewModel>(SelectedProofOfPerformance);

                IsBusy = false;

            }
        }
    }
}
