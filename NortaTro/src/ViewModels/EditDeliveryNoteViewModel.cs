/*
 * Drives the screen that creates or edits a delivery note for the app's active order, together
 * with its list of positions. InitializeAsync reads the active order and mobile settings, then
 * either builds a new note from the order or loads a stored one, turning each position entity into
 * a DeliveryNotePositionModel in Positions. Positions grow through barcode scans or the modal
 * article selection and shrink through grid deletion; added positions are numbered from
 * GetMaxPositionNumber. Saving maps Positions back to entities, inserts or updates the header,
 * writes the positions and marks removed ones invalid, then updates recent orders, syncs and
 * navigates back.
 */
using NortaTro.Data;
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
using NortaTro.Services.Scanning;
using NortaTro.Views;
using Syncfusion.SfDataGrid.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace NortaTro.ViewModels
{
    /// <summary>
    /// Positions is the working list the grid edits, and DeliveryNotePositionEntities keeps the
    /// positions as they were loaded. At save, the difference between the two decides which stored
    /// positions are marked invalid.
    /// </summary>
    public class EditDeliveryNoteViewModel : ViewModelBase, IArticleSelectionVM
    {
        // datafields
        private MobileProfileDataService _mobileProfileDataService { get; }
        private GetOrderDataService _getOrderDataService { get; }
        /// <summary>
        /// Active order id as text, copied from App.activeOrderId on every InitializeAsync. It is
        /// converted to int both for the order lookup and for the recent-order update after saving.
        /// </summary>
        private string orderIdString;
        private string orderName;
        private string orderNumber;
        private IDbService _dbService { get; }
        private DeliveryNoteDataService _deliveryNoteDataService { get; }
        private ArticleDataService _articleDataService { get; }
        private IScanningService _scanningService;
        private SyncDataService _syncDataService { get; }
        private OrderDataService _orderDataService { get; }
        private ConnectionService _connectionService { get; }

        public string activeOrderId { get; set; }

        // fields
        private bool _saveDeliveryNoteButtonIsEnabled;
        private string _title;
        private string _activeOrder;
        private DeliveryNoteModel _deliveryNoteToEdit;
        private string _documentNumber;
        /// <summary>
        /// Starts on the positions tab; InitializeAsync selects the same tab again for both
        /// list-style navigation sources.
        /// </summary>
        private int _selectedEditDelNoteTabIndex = (int)EditOrderTabs.EditPositions;
        private string _headerText;
        private string _footerText;
        private bool _settingEditHeaderDeliveryNote = false;
        private bool _settingEditFooterDeliveryNote = false;
        /// <summary>
        /// Snapshot of the positions as they were when the note was loaded. It is empty for a new
        /// note, so nothing is marked invalid on the first save.
        /// </summary>
        private ObservableCollection<DeliveryNotePos> _deliveryNotePositionEntities;
        /// <summary>
        /// Grid-facing models; on save each one is mapped back to a DeliveryNotePos and written.
        /// </summary>
        private ObservableCollection<DeliveryNotePositionModel> _positions;
        private string _deliveryNotePositionsCount;
        private bool _editPositionDescriptionViewIsVisible = false;
        /// <summary>
        /// Row the description editor is bound to, set when a grid row is tapped.
        /// </summary>
        private DeliveryNotePositionModel _positionToEdit;
        /// <summary>
        /// Starts as an empty OrderModel, so PrepareForNewDelNote can read its fields even when no
        /// active order was loaded.
        /// </summary>
        private OrderModel _activeOrderModel = new OrderModel();
        public bool EditPositionAmount = true;
        private bool _positionIsWage = false;
        private bool _isDeliveryNote = true;
        /// <summary>
        /// Delivery note position ids referenced by valid proof-of-performance positions. It is
        /// filled in InitializeAsync before any position is converted, because
        /// PrepareDeliveryNotePositionModel checks membership in it.
        /// </summary>
        public List<int?> ProofOfPerformancePosDelNotePosIds;
        private bool _settingHideArticlePrice;
        private ObservableCollection<Article> _selectedArticles;
        private Article _scannedArticle;
        /// <summary>
        /// Local article list searched by SearchArticle. It is loaded at the end of InitializeAsync
        /// and reloaded after a remote article lookup.
        /// </summary>
        private List<Article> _allArticles;
        /// <summary>
        /// Message for a failed scan. GetArticleFromGarrilix sets it, and the scan handler shows it
        /// and then clears it; an empty value means no alert is shown.
        /// </summary>
        private string _scanErrorMessage;

        public EditDeliveryNoteViewModel(IDialogService dialogService, INavigationService navigationService, IHttpRequestService httpRequestService, IMessageService messageService, LogService logService, IScanningService scanningService,
            MobileProfileDataService mobileProfileDataService, GetOrderDataService getOrderDataService, IDbService dbService, DeliveryNoteDataService deliveryNoteDataService, ArticleDataService articleDataService, 
            SyncDataService syncDataService, OrderDataService orderDataService, ConnectionService connectionService)
           : base(dialogService, navigationService, httpRequestService, messageService, logService)
        {
            _scanningService = scanningService;
            _mobileProfileDataService = mobileProfileDataService;
            _deliveryNoteDataService = deliveryNoteDataService;
            _articleDataService = articleDataService;
            _syncDataService = syncDataService;
            _dbService = dbService;
            _getOrderDataService = getOrderDataService;
            _orderDataService = orderDataService;
            _connectionService = connectionService;
        }

        /// <summary>
        /// Set to true in InitializeAsync and cleared at the start of a save. The setter raises
        /// PropertyChanged even when the value is unchanged.
        /// </summary>
        public bool SaveDeliveryNoteButtonIsEnabled
        {
            get { return _saveDeliveryNoteButtonIsEnabled; }
            set
            {
                _saveDeliveryNoteButtonIsEnabled = value;
                OnPropertyChanged("SaveDeliveryNoteButtonIsEnabled");
            }
        }
        public string Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        public string ActiveOrder
        {
            get { return _activeOrder; }
            set
            {
                if (_activeOrder != value)
                {
                    _activeOrder = value;
                    OnPropertyChanged("ActiveOrder");
                }
            }
        }

        public DeliveryNoteModel DeliveryNoteToEdit
        {
            get { return _deliveryNoteToEdit; }
            set
            {
                if (_deliveryNoteToEdit != value)
                {
                    _deliveryNoteToEdit = value;
                    OnPropertyChanged("DeliveryNoteToEdit");
                }
            }
        }
        public int SelectedEditDelNoteTabIndex
        {
            get { return _selectedEditDelNoteTabIndex; }
            set
            {
                if (_selectedEditDelNoteTabIndex != value)
                {
                    _selectedEditDelNoteTabIndex = value;
                    OnPropertyChanged("SelectedEditDelNoteTabIndex");
                }
            }
        }

        /// <summary>
        /// Each read of these properties builds a new Command around the matching Execute method.
        /// </summary>
        public ICommand SaveDeliveryNoteButtonClicked => new Command(async () => await ExecuteSaveDeliveryNoteButtonClicked());
        public ICommand AddPositionButtonClicked => new Command(async () => await ExecuteAddDeliveryNotePositionButtonClicked());
        /// <summary>
        /// The command parameter is the grid itself; ExecuteDeleteDeliveryNotePositionButtonClicked
        /// casts it to SfDataGrid to read the selection.
        /// </summary>
        public ICommand DeletePositionButtonClicked => new Command((e) => ExecuteDeleteDeliveryNotePositionButtonClicked(e));
        /// <summary>
        /// The command parameter is the grid's GridTappedEventArgs, from which the tapped row is
        /// taken.
        /// </summary>
        public ICommand OpenEditPositionDescriptionViewButtonClickedCommand => new Command((e) => ExecuteOpenEditPositionDescriptionViewButtonClickedCommand(e));
        public ICommand CloseEditPositionDescriptionViewButtonClickedCommand => new Command(() => ExecuteCloseEditPositionDescriptionViewButtonClickedCommand());
        /// <summary>
        /// Starts a barcode scan whose result arrives later through an event handler, not through
        /// this command's task.
        /// </summary>
        public ICommand ScanPositionButtonClicked => new Command(async () => await ExecuteScanPositionButtonClicked());

        public string DocumentNumber
        {
            get { return _documentNumber; }
            set
            {
                _documentNumber = value;
                OnPropertyChanged("DocumentNumber");
            }
        }

        public OrderModel ActiveOrderModel
        {
            get { return _activeOrderModel; }
            set
            {
                _activeOrderModel = value;
                OnPropertyChanged("ActiveOrderModel");
            }
        }

        /// <summary>
        /// Editable header text shown in the view. On save it is written into DeliveryNoteToEdit
        /// before the insert or update.
        /// </summary>
        public string HeaderText
        {
            get { return _headerText; }
            set
            {
                _headerText = value;
                OnPropertyChanged("HeaderText");
            }
        }

        public string FooterText
        {
            get { return _footerText; }
            set
            {
                _footerText = value;
                OnPropertyChanged("FooterText");
            }
        }

        /// <summary>
        /// Filled from the mobile profile in InitializeAsync. It stays false unless the setting has
        /// a non-empty value.
        /// </summary>
        public bool SettingEditHeaderDeliveryNote
        {
            get { return _settingEditHeaderDeliveryNote; }
            set
            {
                if (_settingEditHeaderDeliveryNote != value)
                {
                    _settingEditHeaderDeliveryNote = value;
                    OnPropertyChanged("SettingEditHeaderDeliveryNote");
                }
            }
        }

        public bool SettingEditFooterDeliveryNote
        {
            get { return _settingEditFooterDeliveryNote; }
            set
            {
                _settingEditFooterDeliveryNote = value;
                OnPropertyChanged("SettingEditFooterDeliveryNote");
            }
        }

        public bool settingEditFooterDeliveryNote { get; set; }

        public ObservableCollection<DeliveryNotePos> DeliveryNotePositionEntities
        {
            get { return _deliveryNotePositionEntities; }
            set
            {
                if (_deliveryNotePositionEntities != value)
                {
                    _deliveryNotePositionEntities = value;
                    OnPropertyChanged("DeliveryNotePositionEntities");
                }
            }
        }

        public ObservableCollection<DeliveryNotePositionModel> Positions
        {
            get { return _positions; }
            set
            {
                if (_positions != value)
                {
                    _positions = value;
                    OnPropertyChanged("Positions");
                }
            }
        }

        /// <summary>
        /// Text form of Positions.Count, computed once in PrepareForEditDelNote.
        /// </summary>
        public string DeliveryNotePositionsCount
        {
            get { return _deliveryNotePositionsCount; }
            set
            {
                if (_deliveryNotePositionsCount != value)
                {
                    _deliveryNotePositionsCount = value;
                    OnPropertyChanged("DeliveryNotePositionsCount");
                }
            }
        }

        public bool EditPositionDescriptionViewIsVisible
        {
            get { return _editPositionDescriptionViewIsVisible; }
            set
            {
                _editPositionDescriptionViewIsVisible = value;
                OnPropertyChanged("EditPositionDescriptionViewIsVisible");
            }
        }

        public DeliveryNotePositionModel PositionToEdit
        {
            get { return _positionToEdit; }
            set
            {
                _positionToEdit = value;
                OnPropertyChanged("PositionToEdit");
            }
        }

        public bool PositionIsWage
        {
            get { return _positionIsWage; }
            set
            {
                _positionIsWage = value;
                OnPropertyChanged("PositionIsWage");
            }
        }

        public bool SettingHideArticlePrice
        {
            get { return _settingHideArticlePrice; }
            set
            {
                _settingHideArticlePrice = value;
                OnPropertyChanged("SettingHideArticlePrice");
            }
        }
        public ObservableCollection<Article> SelectedArticles
        {
            get { return _selectedArticles; }
            set
            {
                if (_selectedArticles != value)
                {
                    _selectedArticles = value;
                    OnPropertyChanged("SelectedArticles");
                }
            }
        }

        /// <summary>
        /// True while a scan result is being handled on the main thread; the scan handler drops
        /// results that arrive while it is set.
        /// </summary>
        private bool _scanningHasResult { get; set; }
        public Article ScannedArticle
        {
            get { return _scannedArticle; }
            set
            {
                _scannedArticle = value;
                OnPropertyChanged("ScannedArticle");
            }

        }

        /// <summary>
        /// PropertyChanged is raised on every set, even with the same list, so assigning the
        /// reloaded article list always notifies.
        /// </summary>
        public List<Article> AllArticles
        {
            get { return _allArticles; }
            set
            {
                if (_allArticles != value)
                {
                    _allArticles = value;
                }
                OnPropertyChanged("AllArticles");
            }
        }

        #region initialisation
        public bool IsDeliveryNote
        {
            get { return _isDeliveryNote; }
            set
            {
                _isDeliveryNote = value;
                OnPropertyChanged("IsDeliveryNote");
            }
        }

        /// <summary>
        /// Order matters here: settings and proof-of-performance ids are loaded before any position
        /// is converted. One of the navigation branches below sets DeliveryNoteToEdit, and the
        /// header and footer text are read from it afterwards.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            // IsBusy stays true until the article list has loaded at the end of this method.
            IsBusy = true;
            await base.InitializeAsync(navigationData);
            // Resets per-visit state: no scan message, an empty position list and an enabled save
            // button.
            _scanErrorMessage = string.Empty;
            Positions = new ObservableCollection<DeliveryNotePositionModel>();
            SaveDeliveryNoteButtonIsEnabled = true;

            //Set Active Order
            orderIdString = App.activeOrderId;
            orderName = App.activeOrderName;
            orderNumber = App.activeOrderNumber;
            // With an active order id, the order is loaded by its remote id. A completed or
            // canceled order triggers an alert and navigation back, but the rest of this method
            // still runs.
            if(orderIdString != string.Empty)
            {
                var activeOrderEntity = await _getOrderDataService.GetOrderByGarrilixIdAsync(Convert.ToInt32(orderIdString));
                if(activeOrderEntity != null)
                {
                    if (activeOrderEntity.State == (int)NortaTro.Enums.OrderState.Completed)
                    {
                        await _dialogService.ShowAlertAsync("Aktiver Auftrag ist bereits abgeschlossen.", "Auftrag abgeschlossen", "OK");
                        BackButtonPressed();
                    }
                    else if (activeOrderEntity.State == (int)NortaTro.Enums.OrderState.Canceled)
                    {
                        await _dialogService.ShowAlertAsync("Aktiver Auftrag wurde storniert.", "Auftrag storniert", "OK");
                        BackButtonPressed();
                    }
                }
                ActiveOrderModel = new OrderModel().ConvertFromEntity(activeOrderEntity);
                // Display label built from number and name, for example number 1001 and name Test
                // give "1001: Test".
                ActiveOrder = orderNumber + ": " + orderName;
            }
            else
            {
                // Shown when there is no active order id; ActiveOrderModel then keeps its empty
                // default.
                ActiveOrder = "kein aktiver Auftrag ausgewählt";
            }

            #region Load Setting
            string settingHideArticlePriceString = await _mobileProfileDataService.GetMobileSettingProfileSettingValue(Enums.SysMobileSettingEnum.HideArticlePrice);
            // Boolean.TryParse leaves false for null, empty or any text other than true/false in
            // any letter case, so prices are hidden only for an explicit true.
            Boolean.TryParse(settingHideArticlePriceString, out bool settingHideArticlePrice);
            SettingHideArticlePrice = settingHideArticlePrice;

            string settingEditHeaderDeliveryNoteString = await _mobileProfileDataService.GetMobileSettingProfileSettingValue(Enums.SysMobileSettingEnum.EditHeaderDeliveryNote);
            string settingEditFooterDeliveryNoteString = await _mobileProfileDataService.GetMobileSettingProfileSettingValue(Enums.SysMobileSettingEnum.EditFooterDeliveryNote);
            // An empty or missing setting skips the converter and leaves the flag at its current
            // value, which is false on a fresh instance.
            if (!String.IsNullOrEmpty(settingEditHeaderDeliveryNoteString))
            {
                SettingEditHeaderDeliveryNote = (bool)_string2boolConverter.Convert(settingEditHeaderDeliveryNoteString, null, null, null);
            }
            if (!String.IsNullOrEmpty(settingEditFooterDeliveryNoteString))
            {
                SettingEditFooterDeliveryNote = (bool)_string2boolConverter.Convert(settingEditFooterDeliveryNoteString, null, null, null);
            }

            #endregion Load Setting

            #region Proof of Performances
            // Only valid proof-of-performance positions count. Their nullable delivery note
            // position ids are later compared with position ids in
            // PrepareDeliveryNotePositionModel.
            List<ProofOfPerformancePos> proofOfPerformancePositions = await _dbService.GetDbTable<ProofOfPerformancePos>();
            if (proofOfPerformancePositions != null)
            {
                ProofOfPerformancePosDelNotePosIds = proofOfPerformancePositions.Where(i => i.Valid == true).Select(i => i.DeliveryNotePositionId).ToList();
            }
            #endregion Proof of Performances

            // if there is populated data send with the navigation
            bool keepHeaderAndFooterText = false;
            // List navigation data carries the parent view as int at index 0 and a
            // DeliveryNoteModel at index 1. The casts throw if the list has another shape.
            if (navigationData is List<object>)
            {
                var navigationParameter = (List<object>)navigationData;
                var parentView = (int)navigationParameter[0];
                var deliveryNoteItem = (DeliveryNoteModel)navigationParameter[1];

                // Returning from the editing screen keeps the HeaderText and FooterText already
                // held by this view model instead of resetting them from the note.
                if (parentView == (int)IndexEditOverView.showEditingScreen)
                {
                    SelectedEditDelNoteTabIndex = (int)EditOrderTabs.EditPositions;
                    keepHeaderAndFooterText = true;
                }
                // Coming from article selection only selects the positions tab; header and footer
                // are still reset from the note below.
                if (parentView == (int)IndexEditOverView.addFromArticlesSelection)
                {
                    SelectedEditDelNoteTabIndex = (int)EditOrderTabs.EditPositions;
                }

                // Id 0 marks a note that is not yet stored. A new note is then built from the
                // active order and the positions handed in are shown; a stored note is loaded for
                // editing.
                if (deliveryNoteItem.Id != 0)
                {
                    await PrepareForEditDelNote(deliveryNoteItem);
                }
                else
                {
                    await PrepareForNewDelNote();
                    // The passed positions become the note's list, but
                    // DeliveryNotePositionEntities stays empty, so saving treats all of them as
                    // current and marks nothing invalid.
                    DeliveryNoteToEdit.Positions = deliveryNoteItem.Positions;
                    if (deliveryNoteItem.Positions.Count > 0)
                    {
                        foreach (var position in deliveryNoteItem.Positions)
                        {
                            var posModel = await PrepareDeliveryNotePositionModel(position);
                            Positions.Add(posModel);
                        }
                    }
                }
            }

            // A plain DeliveryNoteModel opens directly. A stored note is edited, while an unsaved
            // one is replaced by a fresh note built from the active order.
            if (navigationData is DeliveryNoteModel)
            {
                var deliveryNote = (DeliveryNoteModel)navigationData;
                if (deliveryNote.Id != 0)
                {
                    await PrepareForEditDelNote(deliveryNote);
                }
                else
                {
                    await PrepareForNewDelNote();
                }
            }

            // Unless kept above, the editable texts start from the note. For a new note these
            // already hold the order text or the text from settings.
            if (!keepHeaderAndFooterText)
            {
                HeaderText = DeliveryNoteToEdit.HeaderText;
                FooterText = DeliveryNoteToEdit.FooterText;
            }

            //Load Article List
            AllArticles = await _articleDataService.GetAllArticlesNoGroups();
            // Cleared only after the article list is available, so scans before that point would
            // search an empty list.
            IsBusy = false;
        }

        /// <summary>
        /// Only the key name "Escape" closes open detail views; every other key does nothing.
        /// </summary>
        public void OnKeyDown(string key)
        {
            bool isEscapeButton = key == "Escape";

            if (isEscapeButton)
            {
                CloseDetailViews();
            }
        }

        /// <summary>
        /// Returns true when the description editor or the overlay was open, after closing the
        /// editor and clearing the overlay. Returns false and changes nothing when neither was
        /// open.
        /// </summary>
        public bool CloseDetailViews()
        {
            int openViews = 0;
            if (EditPositionDescriptionViewIsVisible || OverlayIsVisible) { openViews++; }

            if (openViews > 0)
            {
                EditPositionDescriptionViewIsVisible = false;
                ClearOverlay();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Preparation for a new delivery note
        /// </summary>
        private async Task PrepareForNewDelNote()
        {
            //Header
            Title = "Neuer Lieferschein";
            // The new note is filled from ActiveOrderModel. Its Id stays 0 until
            // InsertDeliveryNoteAsync returns the stored id at save.
            DeliveryNoteModel deliveryNoteToEdit = new DeliveryNoteModel();
            deliveryNoteToEdit.ClientId = _clientId;
            // Document number is "LS" + the order's remote id + the current time as yyMMddHHmm +
            // the staff id. For example, order 42 and staff 7 give "LS42", then ten time digits,
            // then "7".
            deliveryNoteToEdit.DocumentNumber = "LS" + ActiveOrderModel.GarrilixId.ToString() + DateTime.Now.ToString("yyMMddHHmm") + _garrilixStaffId.ToString();
            deliveryNoteToEdit.DebitorId = ActiveOrderModel.DebitorId;
            deliveryNoteToEdit.Name1 = ActiveOrderModel.Name1;
            deliveryNoteToEdit.Name2 = ActiveOrderModel.Name2;
            deliveryNoteToEdit.Name3 = ActiveOrderModel.Name3;
            deliveryNoteToEdit.Street = ActiveOrderModel.Street;
            deliveryNoteToEdit.Location = ActiveOrderModel.Location;
            deliveryNoteToEdit.ZipCode = ActiveOrderModel.ZipCode;
            deliveryNoteToEdit.CountryId = ActiveOrderModel.CountryId;
            deliveryNoteToEdit.AddressInfo = ActiveOrderModel.AddressInfo;
            deliveryNoteToEdit.Subject = ActiveOrderModel.Subject;
            deliveryNoteToEdit.HeaderText = ActiveOrderModel.HeaderText;
            deliveryNoteToEdit.FooterText = ActiveOrderModel.FooterText;
            deliveryNoteToEdit.InfoConstruction = ActiveOrderModel.InfoConstruction;
            deliveryNoteToEdit.Info = ActiveOrderModel.Info;
            deliveryNoteToEdit.Date = DateTime.Now;
            deliveryNoteToEdit.State = (int)OrderState.ToDo;
            deliveryNoteToEdit.DepartmentId = ActiveOrderModel.DepartmentId;
            deliveryNoteToEdit.CostCenterId = ActiveOrderModel.CostCenterId;
            deliveryNoteToEdit.ZoneId = ActiveOrderModel.ZoneId;
            deliveryNoteToEdit.AddressDeliveryId = ActiveOrderModel.AddressDeliveryId;
            deliveryNoteToEdit.AddressDeliveryName1 = ActiveOrderModel.AddressDeliveryName1;
            deliveryNoteToEdit.AddressDeliveryName2 = ActiveOrderModel.AddressDeliveryName2;
            deliveryNoteToEdit.AddressDeliveryName3 = ActiveOrderModel.AddressDeliveryName3;
            deliveryNoteToEdit.AddressDeliveryStreet = ActiveOrderModel.AddressDeliveryStreet;
            deliveryNoteToEdit.AddressDeliveryLocation = ActiveOrderModel.AddressDeliveryLocation;
            deliveryNoteToEdit.AddressDeliveryZipCode = ActiveOrderModel.AddressDeliveryZipCode;
            deliveryNoteToEdit.AddressDeliveryCountryId = ActiveOrderModel.AddressDeliveryCountryId;
            deliveryNoteToEdit.AddressDeliveryAddressInfo = ActiveOrderModel.AddressDeliveryAddressInfo;
            deliveryNoteToEdit.RepresentativeId = ActiveOrderModel.RepresentativeId;
            deliveryNoteToEdit.EquipmentId = ActiveOrderModel.EquipmentId;
            deliveryNoteToEdit.SubType = ActiveOrderModel.SubType;
            deliveryNoteToEdit.Visible = ActiveOrderModel.Visible;
            deliveryNoteToEdit.Valid = ActiveOrderModel.Valid;
            deliveryNoteToEdit.Created = DateTime.Now;
            deliveryNoteToEdit.CreateGarrilixUserId = _garrilixStaffId;
            deliveryNoteToEdit.OrderId = ActiveOrderModel.Id;
            deliveryNoteToEdit.GarrilixOrderId = ActiveOrderModel.GarrilixId;
            // DeliveryNoteToEdit refers to this same object, so the header and footer changes
            // below still reach it.
            DeliveryNoteToEdit = deliveryNoteToEdit;
            
            // Positions
            Positions = new ObservableCollection<DeliveryNotePositionModel>();
            // Empty snapshot, because a new note has no stored positions to mark invalid.
            DeliveryNotePositionEntities = new ObservableCollection<DeliveryNotePos>();

            // Add Headertext from settings
            string delNoteHeaderSetting = await _mobileProfileDataService.GetMobileSettingProfileSettingValue(Enums.SysMobileSettingEnum.DelNoteHeaderText);
            // The setting value "leer" clears the text, and any other non-empty value replaces the
            // order text. An empty or missing setting keeps the order text; the footer follows the
            // same rule.
            if (delNoteHeaderSetting == "leer")
            {
                deliveryNoteToEdit.HeaderText = string.Empty;
            }
            else if (!String.IsNullOrEmpty(delNoteHeaderSetting))
            {
                deliveryNoteToEdit.HeaderText = delNoteHeaderSetting;
            }

            // Add Footertext from settings
            string delNoteFooterSetting = await _mobileProfileDataService.GetMobileSettingProfileSettingValue(Enums.SysMobileSettingEnum.DelNoteFooterText);
            if (delNoteFooterSetting == "leer")
            {
                deliveryNoteToEdit.FooterText = string.Empty;
            }
            else if (!String.IsNullOrEmpty(delNoteFooterSetting))
            {
                deliveryNoteToEdit.FooterText = delNoteFooterSetting;
            }
        }

        /// <summary>
        /// Prepares all data for editing a delivery note
        /// </summary>
        /// <param name="deliveryNoteItem">delivery note model</param>
        private async Task PrepareForEditDelNote(DeliveryNoteModel deliveryNoteItem)
        {
            // header
            Title = "Lieferschein bearbeiten";
            // The passed model instance itself becomes the note being edited, so changes made here
            // are made on that instance.
            DeliveryNoteToEdit = deliveryNoteItem;
            DocumentNumber = deliveryNoteItem.DocumentNumber;

            // Positions
            DeliveryNotePositionEntities = new ObservableCollection<DeliveryNotePos>(deliveryNoteItem.Positions);
            Positions = new ObservableCollection<DeliveryNotePositionModel>();
            foreach (var position in DeliveryNotePositionEntities)
            {
                var posModel = await PrepareDeliveryNotePositionModel(position);
                Positions.Add(posModel);
            }

            // For example, three loaded positions give "3".
            DeliveryNotePositionsCount = Positions.Count().ToString();
        }
        #endregion Initialisation


        #region Buttons
        /// <summary>
        /// Starts all methods to save a delivery note and delivery note positions
        /// </summary>
        private async Task ExecuteSaveDeliveryNoteButtonClicked()
        {
            // Disabled first; it is enabled again only on the insert and update failure returns
            // below, or by the next InitializeAsync.
            SaveDeliveryNoteButtonIsEnabled = false;
            App.mainViewLoadOrders = true;
            IsBusy = true;
            try
            {
                // Positions are converted to entities before anything is written. On a conversion
                // error the header is not saved either.
                var delNotePositionEntities = new List<Data.Entities.DeliveryNotePos>();
                foreach (var position in Positions)
                {
                    delNotePositionEntities.Add(PrepareDeliveryNotePosition(position));
                }
                // DeliveryNoteToEdit.Positions now holds the current list, while
                // DeliveryNotePositionEntities still holds the loaded one;
                // SaveDeliveryNotePositions compares the two.
                DeliveryNoteToEdit.Positions = delNotePositionEntities;

            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                await _dialogService.ShowAlertAsync("Fehler beim Speichern des Lieferscheins (Positionen)", "Fehler", "OK");
                IsBusy = false;
                return;
            }

            #region Save/Update Delivery Note
            try
            {
                int result = 0;
                // Id 0 means the header is inserted. The returned id becomes the note's Id; it is
                // 0 on failure, and then no positions are written.
                if (DeliveryNoteToEdit.Id == 0)
                {
                    // The edited texts are copied into the model before the insert, so they are
                    // stored with the header.
                    DeliveryNoteToEdit.HeaderText = HeaderText;
                    DeliveryNoteToEdit.FooterText = FooterText;
                    result = await _deliveryNoteDataService.InsertDeliveryNoteAsync(DeliveryNoteToEdit);
                    DeliveryNoteToEdit.Id = result;
                    if (result == 0)
                    {
                        IsBusy = false;
                        SaveDeliveryNoteButtonIsEnabled = true;
                        return;
                    }
                    // Positions are written only after the header exists, because each position
                    // takes the header's Id as HeaderId.
                    if (await SaveDeliveryNotePositions() == 0)
                    {
                        IsBusy = false;
                        SaveDeliveryNoteButtonIsEnabled = true;
                        return;
                    }
                }
                else
                {
                    DeliveryNoteToEdit.HeaderText = HeaderText;
                    DeliveryNoteToEdit.FooterText = FooterText;
                    // The stored header is found among all notes by local Id. If none matches,
                    // nothing is written in this branch and the method continues with recent
                    // orders and sync.
                    var allDeliveryNotes = await _deliveryNoteDataService.GetAllDeliveryNotes();
                    var deliveryNoteToUpdate = allDeliveryNotes.Where(i => i.Id == DeliveryNoteToEdit.Id).FirstOrDefault();

                    if (deliveryNoteToUpdate != null)
                    {
                        // The helper gets the stored header, the edited header, the loaded
                        // positions and the current positions. When it reports a change, states
                        // that were UpToDate become Expired and other states stay as they are.
                        if (LocalActivityStateHelper<DeliveryNote>.CheckForRequiredStatusChange(deliveryNoteToUpdate, DeliveryNoteToEdit, new List<DeliveryNotePos>(DeliveryNotePositionEntities), new List<DeliveryNotePos>(DeliveryNoteToEdit.Positions)))
                        {
                            if (DeliveryNoteToEdit.ActivityState == LocalActivityState.UpToDate)
                            {
                                DeliveryNoteToEdit.ActivityState = LocalActivityState.Expired;
                            }
                            if (DeliveryNoteToEdit.MailState == LocalActivityState.UpToDate)
                            {
                                DeliveryNoteToEdit.MailState = LocalActivityState.Expired;
                            }
                        }
                        // Copies the edited model, including the states just set, onto the stored
                        // entity instance, which is then passed to the update.
                        PrepareDeliveryNote(deliveryNoteToUpdate);

                        if (!await _deliveryNoteDataService.UpdateDeliveryNoteAsync(deliveryNoteToUpdate))
                        {
                            IsBusy = false;
                            SaveDeliveryNoteButtonIsEnabled = true;
                            return;
                        }
                        // As with the insert, a failed position save leaves the stored header
                        // updated and keeps the screen open with the button enabled.
                        if (await SaveDeliveryNotePositions() == 0)
                        {
                            IsBusy = false;
                            SaveDeliveryNoteButtonIsEnabled = true;
                            return;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                await _dialogService.ShowAlertAsync("Fehler beim Speichern des Lieferscheins", "Fehler", "OK");
                IsBusy = false;
                return;
            }
            #endregion Save/Update Delivery Note

            // Once the note is stored, the active order is recorded as recent for this staff
            // member with the delivery note reason. A failure here is logged and the screen stays
            // open without a sync.
            try
            {
                //Update recentOrders:
                await _orderDataService.UpdateRecentOrders(_garrilixStaffId, Convert.ToInt32(orderIdString), Enums.RecentOrderUpdateReason.DeliveryNote.ToString());
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                IsBusy = false;
                return;
            }

            // Sync runs only after every step above has succeeded, and navigation back follows it.
            await _syncDataService.SyncToGarrilixMobile();

            IsBusy = false;
            BackButtonPressed();
        }

        /// <summary>
        /// Copies every model field onto the stored entity, including the activity and mail states
        /// set above.
        /// </summary>
        private void PrepareDeliveryNote(DeliveryNote delNote)
        {
            // Fields not assigned in this method keep the values the entity had when it was
            // loaded.
            delNote.Id = DeliveryNoteToEdit.Id;
            delNote.GarrilixId = DeliveryNoteToEdit.GarrilixId;
            delNote.ClientId = DeliveryNoteToEdit.ClientId;
            delNote.DocumentNumber = DeliveryNoteToEdit.DocumentNumber;
            delNote.ForeignId = DeliveryNoteToEdit.ForeignId;
            delNote.DebitorId = DeliveryNoteToEdit.DebitorId;
            delNote.Name1 = DeliveryNoteToEdit.Name1;
            delNote.Name2 = DeliveryNoteToEdit.Name2;
            delNote.Name3 = DeliveryNoteToEdit.Name3;
            delNote.Street = DeliveryNoteToEdit.Street;
            delNote.Location = DeliveryNoteToEdit.Location;
            delNote.ZipCode = DeliveryNoteToEdit.ZipCode;
            delNote.CountryId = DeliveryNoteToEdit.CountryId;
            delNote.AddressInfo = DeliveryNoteToEdit.AddressInfo;
            delNote.Subject = DeliveryNoteToEdit.Subject;
            delNote.HeaderText = DeliveryNoteToEdit.HeaderText;
            delNote.FooterText = DeliveryNoteToEdit.FooterText;
            delNote.InfoConstruction = DeliveryNoteToEdit.InfoConstruction;
            delNote.Info = DeliveryNoteToEdit.Info;
            delNote.Date = DeliveryNoteToEdit.Date;
            delNote.State = DeliveryNoteToEdit.State;
            delNote.DepartmentId = DeliveryNoteToEdit.DepartmentId;
            delNote.CostCenterId = DeliveryNoteToEdit.CostCenterId;
            delNote.DocumentHeaderGroup1Id = DeliveryNoteToEdit.DocumentHeaderGroup1Id;
            delNote.DocumentHeaderGroup2Id = DeliveryNoteToEdit.DocumentHeaderGroup2Id;
            delNote.DocumentHeaderGroup3Id = DeliveryNoteToEdit.DocumentHeaderGroup3Id;
            delNote.DocumentHeaderGroup4Id = DeliveryNoteToEdit.DocumentHeaderGroup4Id;
            delNote.ZoneId = DeliveryNoteToEdit.ZoneId;
            delNote.AddressDeliveryId = DeliveryNoteToEdit.AddressDeliveryId;
            delNote.AddressDeliveryName1 = DeliveryNoteToEdit.AddressDeliveryName1;
            delNote.AddressDeliveryName2 = DeliveryNoteToEdit.AddressDeliveryName2;
            delNote.AddressDeliveryName3 = DeliveryNoteToEdit.AddressDeliveryName3;
            delNote.AddressDeliveryStreet = DeliveryNoteToEdit.AddressDeliveryStreet;
            delNote.AddressDeliveryLocation = DeliveryNoteToEdit.AddressDeliveryLocation;
            delNote.AddressDeliveryZipCode = DeliveryNoteToEdit.AddressDeliveryZipCode;
            delNote.AddressDeliveryCountryId = DeliveryNoteToEdit.AddressDeliveryCountryId;
            delNote.AddressDeliveryAddressInfo = DeliveryNoteToEdit.AddressDeliveryAddressInfo;
            delNote.RepresentativeId = DeliveryNoteToEdit.RepresentativeId;
            delNote.EquipmentId = DeliveryNoteToEdit.EquipmentId;
            delNote.SubType = DeliveryNoteToEdit.SubType;
            delNote.Visible = DeliveryNoteToEdit.Visible;
            delNote.Valid = DeliveryNoteToEdit.Valid;
            delNote.Deleted = DeliveryNoteToEdit.Deleted;
            delNote.Created = DeliveryNoteToEdit.Created;
            delNote.CreateUserId = DeliveryNoteToEdit.CreateUserId;
            delNote.ModTime = DeliveryNoteToEdit.ModTime;
            delNote.ModUserId = DeliveryNoteToEdit.ModUserId;
            delNote.ModGarrilixUserId = DeliveryNoteToEdit.ModGarrilixUserId;
            delNote.OrderId = DeliveryNoteToEdit.OrderId;
            delNote.GarrilixOrderId = DeliveryNoteToEdit.GarrilixOrderId;
            delNote.ActivityState = DeliveryNoteToEdit.ActivityState;
            delNote.MailState = DeliveryNoteToEdit.MailState;
        }

        #endregion

        #region DeliveryNote Positions
        /// <summary>
        /// Shows a list of articles to add a delivery note position 
        /// </summary>
        private async Task ExecuteAddDeliveryNotePositionButtonClicked()
        {
            // The positions arrive later through ArticlesSelectionVM_ArticleSelectionCommitted,
            // once the selection in the modal view is committed.
            await NavigateToArticleSelectionView();
        }

        /// <summary>
        /// Builds the grid model for one stored position and adds two model-only values: the linked
        /// article's single-use mode and whether a proof-of-performance position refers to it.
        /// </summary>
        private async Task<DeliveryNotePositionModel> PrepareDeliveryNotePositionModel(DeliveryNotePos delNotePos)
        {
            DeliveryNotePositionModel delNotePosModel = new DeliveryNotePositionModel()
            {
                Id = delNotePos.Id,
                GarrilixId = delNotePos.GarrilixId,
                ClientId = delNotePos.ClientId,
                HeaderId = delNotePos.HeaderId,
                GarrilixHeaderId = delNotePos.GarrilixHeaderId,
                PositionNumber = delNotePos.PositionNumber,
                PositionTypeId = delNotePos.PositionTypeId,
                ForeignId = delNotePos.ForeignId,
                Description = delNotePos.Description,
                Info = delNotePos.Info,
                Sort = delNotePos.Sort,
                ArticleId = delNotePos.ArticleId,
                GarrilixArticleId = delNotePos.GarrilixArticleId,
                Amount = delNotePos.Amount,
                Unit = delNotePos.Unit,
                Price = delNotePos.Price,
                PurchasePrice = delNotePos.PurchasePrice,
                ParentId = delNotePos.ParentId,
                OrderId = delNotePos.OrderId,
                GarrilixOrderId = delNotePos.GarrilixOrderId,
                OrderPositionId = delNotePos.OrderPositionId,
                GarrilixOrderPositionId = delNotePos.GarrilixOrderPositionId,
                Created = delNotePos.Created,
                CreateUserId = delNotePos.CreateUserId,
                CreateGarrilixUserId = delNotePos.CreateGarrilixUserId,
                ModTime = delNotePos.ModTime,
                ModUserId = delNotePos.ModUserId,
                ModGarrilixUserId = delNotePos.ModGarrilixUserId,
                CreatedLocal = delNotePos.CreatedLocal,
                Valid = delNotePos.Valid,
                Visible = delNotePos.Visible
            };

            // Only positions linked to an article look it up to copy its single-use mode. An id
            // that is not found leaves article null and the mode unset.
            if (delNotePos.ArticleId != null)
            {
                //Prepare SingleUsedMode
                var articleId = Convert.ToInt32(delNotePos.ArticleId);
                var article = await _articleDataService.GetArticleById(articleId);
                if (article != null)
                {
                    // Read by the view from the position model. A missing article leaves the
                    // model's default single-use mode.
                    delNotePosModel.ArticleSingleUsedMode = article.SingleUsedMode;
                }
            }

            //bool value for the question if the article can be deleted
            if (delNotePos.Id > 0 && ProofOfPerformancePosDelNotePosIds.Contains(delNotePosModel.Id))
            {
                // Only stored positions (Id > 0) can be flagged; new positions never are.
                delNotePosModel.IsProofOfPerformancePosition = true;
            }

            return delNotePosModel;
        }

        /// <summary>
        /// Reverse of PrepareDeliveryNotePositionModel, used at save. The copied Id later decides
        /// whether the entity is updated (Id &gt; 0) or inserted.
        /// </summary>
        private Data.Entities.DeliveryNotePos PrepareDeliveryNotePosition(DeliveryNotePositionModel delNotePos)
        {
            return new Data.Entities.DeliveryNotePos()
            {
                Id = delNotePos.Id,
                GarrilixId = delNotePos.GarrilixId,
                ClientId = delNotePos.ClientId,
                HeaderId = delNotePos.HeaderId,
                GarrilixHeaderId = delNotePos.GarrilixHeaderId,
                PositionNumber = delNotePos.PositionNumber,
                PositionTypeId = delNotePos.PositionTypeId,
                ForeignId = delNotePos.ForeignId,
                Description = delNotePos.Description,
                Info = delNotePos.Info,
                Sort = delNotePos.Sort,
                ArticleId = delNotePos.ArticleId,
                GarrilixArticleId = delNotePos.GarrilixArticleId,
                Amount = delNotePos.Amount,
                Unit = delNotePos.Unit,
                Price = delNotePos.Price,
                PurchasePrice = delNotePos.PurchasePrice,
                ParentId = delNotePos.ParentId,
                OrderId = delNotePos.OrderId,
                GarrilixOrderId = delNotePos.GarrilixOrderId,
                OrderPositionId = delNotePos.OrderPositionId,
                GarrilixOrderPositionId = delNotePos.GarrilixOrderPositionId,
                Created = delNotePos.Created,
                CreateUserId = delNotePos.CreateUserId,
                CreateGarrilixUserId = delNotePos.CreateGarrilixUserId,
                ModTime = delNotePos.ModTime,
                ModUserId = delNotePos.ModUserId,
                ModGarrilixUserId = delNotePos.ModGarrilixUserId,
                Valid = delNotePos.Valid,
                Visible = delNotePos.Visible
            };
        }

        /// <summary>
        /// Builds an unsaved position entity from an article model, linked to the current note and
        /// order. It uses position type 0, the price from Price1, the quantity from PositionAmount,
        /// and the current time and staff id as creator.
        /// </summary>
        private Data.Entities.DeliveryNotePos PrepareDeliveryNotePos(ArticleModel article, string index)
        {
            return new Data.Entities.DeliveryNotePos()
            {
                GarrilixId = article.GarrilixId,
                ClientId = article.ClientId,
                HeaderId = DeliveryNoteToEdit.Id,
                GarrilixHeaderId = DeliveryNoteToEdit.GarrilixId,
                PositionNumber = index,
                PositionTypeId = 0,
                Description = article.Description,
                Info = article.Info,
                ArticleId = article.Id,
                GarrilixArticleId = article.GarrilixId,
                Amount = article.PositionAmount,
                Unit = article.Unit,
                Price = article.Price1,
                PurchasePrice = article.PurchasePrice,
                OrderId = DeliveryNoteToEdit.OrderId,
                GarrilixOrderId = DeliveryNoteToEdit.GarrilixOrderId,
                Created = DateTime.Now,
                CreateGarrilixUserId = _garrilixStaffId
            };
        }

        /// <summary>
        /// Copies the article's descriptive, price, grouping and code fields into an ArticleModel.
        /// </summary>
        private ArticleModel PrepareArticleModel(Article article)
        {
            return new ArticleModel()
            {
                GarrilixId = article.GarrilixId,
                ClientId = article.ClientId,
                Number = article.Number,
                Description = article.Description,
                Description2 = article.Description2,
                Description3 = article.Description3,
                Info = article.Info,
                Price1 = article.Price1,
                PurchasePrice = article.PurchasePrice,
                PriceFactor = article.PriceFactor,
                ArticleGroupId = article.ArticleGroupId,
                GarrilixArticleGroupId = article.GarrilixArticleGroupId,
                TypeId = article.TypeId,
                ForeignId = article.ForeignId,
                Unit = article.Unit,
                EAN = article.EAN,
                Barcode = article.Barcode,
                WithCharge = article.WithCharge,
                SingleUsedMode = article.SingleUsedMode,
                Visible = article.Visible,
                Valid = article.Valid,
            };
        }

        /// <summary>
        /// Saves all positions
        /// </summary>
        /// <returns><c>1</c> on success, <c>0</c> on error</returns>
        private async Task<int> SaveDeliveryNotePositions()
        {
            // Returns 0 after an error, which is also reported by dialog. The header row is
            // already stored by then.
            try
            {
                IsBusy = true;
                // Ids present when the note was loaded but absent from the current list. For
                // example, loaded 5, 6, 7 and current 5, 7 plus a new 0 give 6.
                var existingIdsToDelete = new List<int>();

                // Skipped for new notes, whose snapshot is empty, so nothing is marked invalid on
                // the first save.
                if (DeliveryNotePositionEntities?.Count > 0)
                {
                    var oldPositionIds = DeliveryNotePositionEntities.Select(i => i.Id).ToList();
                    var newPositionIds = DeliveryNoteToEdit.Positions.Select(j => j.Id).ToList();
                    existingIdsToDelete = oldPositionIds.Except(newPositionIds).ToList();
                }

                // Removed positions are not deleted: each is reloaded by its local id, set to
                // Valid = false and updated.
                foreach (int id in existingIdsToDelete)
                {
                    var existingDelNotePos = await _deliveryNoteDataService.GetDeliveryNotePosByLocalId(id);
                    if (existingDelNotePos != null)
                    {
                        existingDelNotePos.Valid = false;
                    }
                    await _deliveryNoteDataService.UpdateDeliveryNotePosAsync(existingDelNotePos);
                }

                // posNr counts every position, so an empty PositionNumber gets the position's
                // 1-based place in the list, e.g. the third position gets "3". Existing numbers
                // are left untouched.
                int posNr = 1;               
                foreach (var delNotePos in DeliveryNoteToEdit.Positions)
                {
                    // Every position is re-linked to the header here, which gives the positions of
                    // a freshly inserted note the Id returned by the insert.
                    delNotePos.HeaderId = DeliveryNoteToEdit.Id;
                    delNotePos.GarrilixHeaderId = DeliveryNoteToEdit.GarrilixId;
                    if (string.IsNullOrEmpty(delNotePos.PositionNumber))
                    {
                        delNotePos.PositionNumber = posNr.ToString();
                    }                    
                    posNr++;
                    // Stored positions (Id > 0) are updated; all others are inserted as new rows.
                    if (delNotePos.Id > 0)
                    {
                        if (existingIdsToDelete.Contains(delNotePos.Id))
                        {
                            delNotePos.Valid = false;
                        }
                        await _deliveryNoteDataService.UpdateDeliveryNotePosAsync(delNotePos);
                    }
                    else
                    {
                        await _deliveryNoteDataService.InsertDeliveryNotePosAsync(delNotePos);
                    }
                    
                }
                IsBusy = false;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                await _dialogService.ShowAlertAsync("Fehler beim Speichern der Lieferscheinpositionen", "Fehler", "OK");
                IsBusy = false;
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// The parameter is the grid. Its selected rows are removed from Positions one by one,
        /// always taking the first and removing it from the selection too, so the loop ends when
        /// the selection is empty.
        /// </summary>
        private void ExecuteDeleteDeliveryNotePositionButtonClicked(object e)
        {
            IsBusy = true;
            try
            {
                ObservableCollection<object> positions = (e as SfDataGrid).SelectedItems;
                
                while (positions.Count > 0)
                {
                    var position = (DeliveryNotePositionModel)positions[0];
                    positions.Remove(position);
                    Positions.Remove(position);
                }
                // The remaining positions are renumbered 1..n. The removed ones are found at save
                // by comparing ids with the loaded snapshot.
                ExecuteAutoAssignPositionNumbers();
            }
            catch (Exception ex)
            {
                // Errors are only logged; IsBusy is reset either way.
                _logService.WriteLog(ex);
            }
            IsBusy = false;
        }

        /// <summary>
        /// Opens a subview to edit the selected position description
        /// </summary>
        /// <param name="e"><see cref="GridTappedEventArgs"/></param>
        private void ExecuteOpenEditPositionDescriptionViewButtonClickedCommand(object e)
        {
            // set the position to work with
            var args = (GridTappedEventArgs)e;
            // RowData is taken as a DeliveryNotePositionModel; the as-cast yields null for any
            // other row type.
            PositionToEdit = args.RowData as DeliveryNotePositionModel;
            PositionIsWage = false;
            EditPositionDescriptionViewIsVisible = true;
        }

        private void ExecuteCloseEditPositionDescriptionViewButtonClickedCommand()
        {
            // Only hides the editor. Changes were made directly on PositionToEdit, which is an
            // item of Positions.
            EditPositionDescriptionViewIsVisible = false;
        }

        /// <summary>
        /// Overwrites every number in list order, e.g. "1", "4", "7" become "1", "2", "3".
        /// </summary>
        public void ExecuteAutoAssignPositionNumbers()
        {
            int count = 1;
            foreach (var pos in Positions)
            {
                pos.PositionNumber = count.ToString();
                count++;
            }
        }
        #endregion // delivery note positions

        #region Scanning
        /// <summary>
        /// Opens ScanningView and handles the returned barcode
        /// </summary>
        public async Task ExecuteScanPositionButtonClicked()
        {
            // The service returns the scan page, and results are handled by the handler attached
            // below, so this method returns before any barcode is read.
            var scanPage = await _scanningService.ScanBarcodeAsync("Artikel");
            scanPage.OnScanResult += (result) =>
            {
                // Results that arrive while a previous one is still being handled are dropped.
                if (_scanningHasResult)
                {
                    return;
                }

                // The handling runs on the main thread because it changes the bound Positions
                // collection and shows dialogs.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    _scanningHasResult = true;
                    _scanningService.IndicateResult(scanPage);
                    if (!String.IsNullOrEmpty(result?.Text))
                    {
                        var article = await EvaluateBarcode(result.Text);                    
                        // Only an article with Id > 0 counts as found. EvaluateBarcode has then
                        // set ScannedArticle, which the prompt and the new position read.
                        if(article?.Id > 0)
                        {
                            // Android gets the default keyboard for the quantity prompt, other
                            // platforms the numeric one.
                            var keyboard = Keyboard.Numeric;
                            if(Device.RuntimePlatform == Device.Android)
                            {
                                keyboard = Keyboard.Default;
                            }

                            decimal qtyDecimal = 0;
                            // The prompt repeats until a non-zero quantity is entered or it is
                            // cancelled (null). Text that Decimal.TryParse cannot read in the
                            // current culture counts as 0 and asks again.
                            while (qtyDecimal == 0)
                            {
                                string qty = await _dialogService.ShowPromptDialog("Artikel hinzufügen", ScannedArticle.Number + "\n" + ScannedArticle.Description, keyboard, "OK", "Abbrechen", "Menge", -1, "1");
                                if(qty == null)
                                {
                                    //Abbrechen
                                    break;
                                }
                                Decimal.TryParse(qty, out qtyDecimal);
                                if (qtyDecimal != 0)
                                {
                                    // The new position takes the next number after the highest
                                    // numeric one, e.g. 1, 2 and 5 give 6, and is linked to the
                                    // active order.
                                    var posModel = new DeliveryNotePositionModel().PreparePositionFromArticle(ScannedArticle, (GetMaxPositionNumber() + 1), ActiveOrderModel.Id, ActiveOrderModel.GarrilixId, qtyDecimal);
                                    Positions.Add(posModel);
                                    break;
                                }
                            }
                        }
                        else if(!string.IsNullOrEmpty(_scanErrorMessage))
                        {
                            // When no article was found, the stored scan message, if any, is shown
                            // with the barcode text as title.
                            await _dialogService.ShowAlertAsync(_scanErrorMessage, result.Text, "OK");
                        }
                    }               
                    // Reset for the next scan, whether or not an article was found.
                    _scanErrorMessage = string.Empty;
                    _scanningHasResult = false;
                });
            };
        }

        /// <summary>
        /// Looks locally first. Only when that fails does it ask the server, reload the local list
        /// and search again. ScannedArticle changes only on a match, and a miss returns
        /// SearchArticle's placeholder, so callers test Id &gt; 0.
        /// </summary>
        private async Task<Article> EvaluateBarcode(string barcode)
        {
            var article = SearchArticle(barcode);
            if (article?.Id > 0)
            {
                ScannedArticle = article;
            }
            else
            {
                //Wenn Artikel lokal nicht gefunden wurde -> in GarriLix suchen
                if (await GetArticleFromGarrilix(barcode))
                {
                    AllArticles = await _articleDataService.GetAllArticlesNoGroups();
                    article = SearchArticle( barcode);
                    if (article?.Id > 0)
                    {
                        ScannedArticle = article;
                    }
                }
            }
            return article;
        }

        private Article SearchArticle(string barcode)
        {
            // Placeholder result returned on a miss; callers reject it unless its Id is greater
            // than 0.
            var result = new Article();
            try
            {
                // Search order: article number ignoring case, then stored Barcode against the scan
                // without its last character, then EAN exactly. The first match of the first step
                // that finds any wins.
                var foundById = AllArticles.Where(i => i.Number.ToLower() == barcode.ToLower());
                if (foundById.Any())
                {
                    result = foundById.FirstOrDefault();
                }
                else
                {
                    // For example, a scan of "40123455" is compared with Barcode values equal to
                    // "4012345".
                    var foundByBarcode = AllArticles.Where(i => i.Barcode == barcode.Substring(0, barcode.Length - 1));
                    if (foundByBarcode.Any())
                    {
                        result = foundByBarcode.FirstOrDefault();
                    }
                    else
                    {
                        var foundByEan = AllArticles.Where(i => i.EAN == barcode);
                        if (foundByEan.Any())
                        {
                            result = foundByEan.FirstOrDefault();
                        }
                    }
                }

            }
            catch(Exception ex)
            {
                // Any exception is logged and the placeholder is returned, which counts as not
                // found.
                _logService.WriteLog(ex);
            }
            return result;
        }

        /// <summary>
        /// Returns false only when there is no connection or an exception occurs. Every other
        /// outcome returns true, which makes EvaluateBarcode reload the articles and search again,
        /// with _scanErrorMessage set for the cases that did not sync.
        /// </summary>
        private async Task<bool> GetArticleFromGarrilix(string barcode)
        {
            try
            {
                var connectionResult = await _connectionService.CheckConnection(); 
                if(!connectionResult.IsConnectAble)
                {
                    // Offline, the lookup stops with the local not-found message.
                    _scanErrorMessage = "Artikel konnte lokal nicht gefunden werden.";
                    return false;
                }

                var searchModel = new BarcodeSearchModel()
                {
                    Barcode = barcode,
                    ClientId = _clientId,
                    StaffId = _garrilixStaffId,
                    ScanType = "article"
                };
                
                var result = await _articleDataService.GetArticleFromGarrilixAsync(searchModel);
                if(result.Success)
                {
                    // A successful response whose ErrorString is empty or lacks "synched" is taken
                    // as an article removed on the server: the message is set and no sync runs.
                    if(string.IsNullOrEmpty(result.ErrorString) || !result.ErrorString.Contains("synched"))
                    {
                        _scanErrorMessage = "Artikel wurde vom Administrator entfernt.";
                        return true;
                    }
                }

                if(result.Success)
                {
                    // Pulls the articles from the server, so the following reload of AllArticles
                    // can contain the scanned one.
                    await _syncDataService.SyncGetData(_garrilixStaffId, SyncType.SyncArticles, true);
                }
                else
                {
                    // A failed request sets the not-found message and logs the server's error
                    // text.
                    _scanErrorMessage = "Artikel konnte nicht gefunden werden.";
                    await _logService.WriteLogAsync(result.ErrorString);
                }            
                return true;
            }
            catch(Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                return false;
            }            
        }
        #endregion Scanning

        #region to other views
        /// <summary>
        /// Navigates back to the material record view
        /// </summary>
        public override async Task BackButtonPressed()
        {
            // Passes the Back value of NavigationParameterEnum as int navigation data to the
            // material record view.
            await _navigationService.NavigateToAsync<MaterialRecordViewModel>((int)NavigationParameterEnum.Back);
        }

        /// <summary>
        /// Navigates to the article selection view
        /// </summary>
        /// <returns>void-task</returns>
        public async Task NavigateToArticleSelectionView()
        {
            var articleSelectionView = new ArticlesSelectionView();

            // The selection view model is taken from the new view's BindingContext, so each call
            // works with a fresh view model.
            ArticlesSelectionViewModel articleSelectionModel = articleSelectionView.BindingContext as ArticlesSelectionViewModel;
            // Subscribed before initialisation and the modal push, so every committed selection of
            // this view reaches this view model.
            articleSelectionModel.ArticleSelectionCommitted += ArticlesSelectionVM_ArticleSelectionCommitted;
            await articleSelectionModel.InitializeAsync(null);

            await Application.Current.MainPage.Navigation.PushModalAsync(articleSelectionView);
        }

        /// <summary>
        /// Items selected in delivery note positions (from ArticleSelectionView)
        /// </summary>
        /// <param name="sender">the view model calling the event</param>
        /// <param name="selectedArticles">&lt;ArticleModel&gt; list of selected articles</param>
        public void ArticlesSelectionVM_ArticleSelectionCommitted(object sender, List<ArticleModel> selectedArticles)
        {
            var senderVM = (ArticlesSelectionViewModel)sender;
            foreach (var article in selectedArticles)
            {
                // The maximum is recomputed after each add, so for a current maximum of 3, two
                // selected articles get 4 and 5.
                var posModel = new DeliveryNotePositionModel().PreparePositionFromArticleModel(article, (GetMaxPositionNumber() + 1), ActiveOrderModel.Id, ActiveOrderModel.GarrilixId);
                Positions.Add(posModel);
            }
        }

        /// <summary>
        /// Calculate maximum position number
        /// </summary>
        /// <returns>int-parsed position number</returns>
        public int GetMaxPositionNumber()
        {
            // Non-numeric position numbers are skipped, and an empty list gives 0. For example,
            // "1", "2a" and "7" give 7.
            var result = 0;
            foreach (var position in Positions)
            {
                if (int.TryParse(position.PositionNumber, out int number) && number > result)
                {
                    result = number;
                }
            }
            return result;
        }
        #endregion navigation
    }
}
