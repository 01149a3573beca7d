/*
 * Maintains the material record of the active order: new material positions that belong to no
 * delivery note yet, and the order's delivery notes. InitializeAsync reads the active order from
 * App and picks the tab. For a numeric order id it loads the stored unassigned positions of that
 * order into Positions and hands that same collection, the order and the article list to the
 * shared EditDeliveryNoteViewModel, whose article selection and scan then add to it. Delivery
 * notes are loaded once into an unfiltered list, and every change of the search text filters them
 * into DeliveryNotes. ExecuteSavePos writes Positions back to storage; saving and proceeding calls
 * it before opening a new delivery note.
 */
using NortaTro.ContentViews;
using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Helpers;
using NortaTro.Models;
using NortaTro.Services;
using NortaTro.Services.Connection;
using NortaTro.Services.Data;
using NortaTro.Services.Data.Transfer;
using NortaTro.Services.Dialog;
using NortaTro.Services.HttpRequest;
using NortaTro.Services.Message;
using Newtonsoft.Json;
using Syncfusion.SfDataGrid.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace NortaTro.ViewModels
{
    /// <summary>
    /// Material record of the active order: tab "neues Material" collects positions that belong to
    /// no delivery note yet (stored locally with HeaderId 0, never queued), tab "Lieferscheine"
    /// lists the order's delivery notes with search and the position overlay.
    /// </summary>
    public class MaterialRecordViewModel : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// Kept as text and parsed again by each loading and saving method; a value that is not a
        /// number makes those methods skip their work.
        /// </summary>
        private string orderIdString;
        private string orderNumber;
        private int _selectedMaterialRecordTabIndex;
        private ObservableCollection<DeliveryNoteModel> _deliveryNotes;
        /// <summary>
        /// Unfiltered list, sorted by Id descending; SearchDeliveryNotes always rebuilds
        /// DeliveryNotes from it, so new data must go through LoadDeliveryNotes rather than into
        /// DeliveryNotes directly.
        /// </summary>
        private List<DeliveryNoteModel> _deliveryNotesSave = new List<DeliveryNoteModel>();
        private string _searchedDeliveryNotesText;
        private DeliveryNoteModel _selectedDeliveryNote;
        private bool _settingHideArticlePrice;
        /// <summary>
        /// Initialised so that Count and Remove work before InitializeAsync; InitializeAsync
        /// replaces it with a new collection that the editor shares.
        /// </summary>
        private ObservableCollection<DeliveryNotePositionModel> _positions = new ObservableCollection<DeliveryNotePositionModel>();
        private bool _editPositionDescriptionViewIsVisible;
        private DeliveryNotePositionModel _positionToEdit;

        /// <summary>
        /// Overlay instance; each selection passes the previous instance to ShowOverlay and stores
        /// what it returns.
        /// </summary>
        public PositionListView positionListView { get; set; }
        #endregion

        #region Services
        private MobileProfileDataService _mobileProfileDataService { get; }
        private DeliveryNoteDataService _deliveryNoteDataService { get; }
        private GetOrderDataService _getOrderDataService { get; }
        private ArticleDataService _articleDataService { get; }
        private EmailDataService _emailDataService { get; }
        // Article selection and scan of the delivery note editor, working on this view's positions.
        private EditDeliveryNoteViewModel _positionEditor { get; }
        private TransferCreatePdf _transferCreatePdf { get; }
        private ConnectionService _connectionService { get; }
        #endregion

        public MaterialRecordViewModel(IDialogService dialogService, INavigationService navigationService, IHttpRequestService httpRequestService, IMessageService messageService, LogService logService,
            MobileProfileDataService mobileProfileDataService, DeliveryNoteDataService deliveryNoteDataService, GetOrderDataService getOrderDataService,
            ArticleDataService articleDataService, EmailDataService emailDataService, EditDeliveryNoteViewModel positionEditor,
            TransferCreatePdf transferCreatePdf, ConnectionService connectionService)
            : base(dialogService, navigationService, httpRequestService, messageService, logService)
        {
            _mobileProfileDataService = mobileProfileDataService;
            _deliveryNoteDataService = deliveryNoteDataService;
            _getOrderDataService = getOrderDataService;
            _articleDataService = articleDataService;
            _emailDataService = emailDataService;
            // The editor gets ActiveOrderModel, Positions and AllArticles only in InitializeAsync,
            // so its add and scan commands act on this view's list only after that has run.
            _positionEditor = positionEditor;
            _transferCreatePdf = transferCreatePdf;
            _connectionService = connectionService;
        }

        #region Properties
        public int SelectedMaterialRecordTabIndex
        {
            get { return _selectedMaterialRecordTabIndex; }
            set { _selectedMaterialRecordTabIndex = value; OnPropertyChanged("SelectedMaterialRecordTabIndex"); }
        }

        public ObservableCollection<DeliveryNoteModel> DeliveryNotes
        {
            get { return _deliveryNotes; }
            set { _deliveryNotes = value; OnPropertyChanged("DeliveryNotes"); }
        }

        public string SearchedDeliveryNotesText
        {
            get { return _searchedDeliveryNotesText; }
            set
            {
                // Skipping equal values keeps the filter from running again when the same text is
                // set twice.
                if (_searchedDeliveryNotesText != value)
                {
                    _searchedDeliveryNotesText = value;
                    OnPropertyChanged("SearchedDeliveryNotesText");
                    SearchDeliveryNotes();
                }
            }
        }

        /// <summary>
        /// Tapping a delivery note opens the position overlay, also when the same one is tapped again.
        /// </summary>
        public DeliveryNoteModel SelectedDeliveryNote
        {
            get { return _selectedDeliveryNote; }
            set
            {
                // There is no equality check and no change notification, so setting the same note
                // again reopens the overlay; null is stored but opens nothing.
                _selectedDeliveryNote = value;
                ShowPositionOverlay();
            }
        }

        public bool SettingHideArticlePrice
        {
            get { return _settingHideArticlePrice; }
            set { _settingHideArticlePrice = value; OnPropertyChanged("SettingHideArticlePrice"); }
        }

        public ObservableCollection<DeliveryNotePositionModel> Positions
        {
            get { return _positions; }
            set { _positions = value; OnPropertyChanged("Positions"); }
        }

        public bool EditPositionDescriptionViewIsVisible
        {
            get { return _editPositionDescriptionViewIsVisible; }
            set { _editPositionDescriptionViewIsVisible = value; OnPropertyChanged("EditPositionDescriptionViewIsVisible"); }
        }

        public DeliveryNotePositionModel PositionToEdit
        {
            get { return _positionToEdit; }
            set { _positionToEdit = value; OnPropertyChanged("PositionToEdit"); }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Like the other command properties, a new Command is created on each read; an empty model
        /// makes the editor start a new delivery note.
        /// </summary>
        public ICommand AddDeliveryNoteButtonClickedCommand => new Command(async () => await _navigationService.NavigateToAsync<EditDeliveryNoteViewModel>(new DeliveryNoteModel()));
        public ICommand AddPositionButtonClicked => new Command(async () => await _positionEditor.NavigateToArticleSelectionView());
        public ICommand ScanPositionButtonClicked => new Command(async () => await _positionEditor.ExecuteScanPositionButtonClicked());
        /// <summary>
        /// The parameter is expected to be the grid, whose selected rows are deleted.
        /// </summary>
        public ICommand DeletePositionButtonClicked => new Command((e) => ExecuteDeletePositionButtonClicked(e));
        public ICommand OpenEditPositionDescriptionViewButtonClickedCommand => new Command((e) => ExecuteOpenEditPositionDescriptionViewButtonClickedCommand(e));
        public ICommand CloseEditPositionDescriptionViewButtonClickedCommand => new Command(() => EditPositionDescriptionViewIsVisible = false);
        public ICommand SaveAndProceedButtonClicked => new Command(async () => await ExecuteSaveAndProceedButtonClicked());
        #endregion

        #region Initialisation
        /// <summary>
        /// navigationData NavigationParameterEnum.Back (from the editor or the mail) opens the
        /// delivery note list, anything else the new material.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            // The catch below swallows errors, so IsBusy is reset at the end even when loading
            // fails.
            IsBusy = true;
            await base.InitializeAsync(navigationData);
            try
            {
                orderIdString = App.activeOrderId;
                orderNumber = App.activeOrderNumber;
                // For example navigationData equal to (int)NavigationParameterEnum.Back selects
                // tab 1, the delivery notes; any other int, a model or null selects tab 0.
                SelectedMaterialRecordTabIndex = navigationData is int parameter && parameter == (int)NavigationParameterEnum.Back ? 1 : 0;

                // When the setting is missing or does not parse, hidePrice stays false and prices
                // are shown.
                Boolean.TryParse(await _mobileProfileDataService.GetMobileSettingProfileSettingValue(SysMobileSettingEnum.HideArticlePrice), out bool hidePrice);
                SettingHideArticlePrice = hidePrice;

                // Only a numeric order id loads the order, the positions and the articles;
                // otherwise Positions and the editor keep their earlier state.
                if (int.TryParse(orderIdString, out int orderGarrilixId))
                {
                    _positionEditor.ActiveOrderModel = new OrderModel().ConvertFromEntity(await _getOrderDataService.GetOrderByGarrilixIdAsync(orderGarrilixId));
                    // The stored unassigned positions cover all orders, so the filter below keeps
                    // only those of this order, ordered by Id.
                    var unassigned = await _deliveryNoteDataService.GetUnassignedDeliveryNotePositions() ?? new List<DeliveryNotePos>();
                    // The JSON round trip builds a new model object from each entity by matching
                    // property names.
                    Positions = new ObservableCollection<DeliveryNotePositionModel>(unassigned.Where(i => i.GarrilixOrderId == orderGarrilixId).OrderBy(i => i.Id)
                        .Select(i => JsonConvert.DeserializeObject<DeliveryNotePositionModel>(JsonConvert.SerializeObject(i))));
                    // Same instance on both sides: positions the editor adds appear here and are
                    // written by ExecuteSavePos.
                    _positionEditor.Positions = Positions;
                    _positionEditor.AllArticles = await _articleDataService.GetAllArticlesNoGroups();
                }
                await LoadDeliveryNotes();
            }
            catch (Exception ex)
            {
                // Errors are only logged; whatever was set before the failure stays visible.
                await _logService.WriteLogAsync(ex);
            }
            IsBusy = false;
        }

        /// <summary>
        /// Loads the valid delivery notes of the active order with their positions, newest first.
        /// </summary>
        public async Task LoadDeliveryNotes()
        {
            if (!int.TryParse(orderIdString, out int orderGarrilixId))
            {
                return;
            }
            var deliveryNotes = new List<DeliveryNoteModel>();
            // A null result counts as no delivery notes.
            foreach (var entity in await _deliveryNoteDataService.GetDeliveryNotesToOrderAsync(orderGarrilixId) ?? new List<DeliveryNote>())
            {
                var model = await new DeliveryNoteModel().ConvertFromEntity(entity, orderNumber, _emailDataService);
                // Positions are kept as entities; the overlay turns them into models with articles
                // only when a note is opened.
                model.Positions = await _deliveryNoteDataService.GetDeliveryNotePositions(entity.Id) ?? new List<DeliveryNotePos>();
                deliveryNotes.Add(model);
            }
            _deliveryNotesSave = deliveryNotes.OrderByDescending(i => i.Id).ToList();
            // Reapplies the current search text to the fresh list.
            SearchDeliveryNotes();
        }

        /// <summary>
        /// Every word of the search text must appear in the number, a name, the street, the
        /// location or the subject.
        /// </summary>
        private void SearchDeliveryNotes()
        {
            // For example "Meier 12" gives the words "meier" and "12"; a note matches when some
            // field contains "meier" and some field, possibly another one, contains "12". An empty
            // or null text gives no words, and All over no words is true, so every note is listed.
            var words = (SearchedDeliveryNotesText ?? string.Empty).ToLower().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            DeliveryNotes = new ObservableCollection<DeliveryNoteModel>(_deliveryNotesSave.Where(x => words.All(word =>
                new[] { x.DocumentNumber, x.Name1, x.Name2, x.Name3, x.Street, x.Location, x.Subject }.Any(s => s != null && s.ToLower().Contains(word)))));
        }
        #endregion

        #region Delivery notes
        private void ShowPositionOverlay()
        {
            // Clearing the selection opens nothing.
            if (SelectedDeliveryNote != null)
            {
                positionListView = ShowOverlay(positionListView);
                // The positions are converted again each time the overlay opens, so changed
                // articles show up.
                positionListView.Positions = SelectedDeliveryNote.Positions.Select(PositionWithArticle).ToList();
                // The commands read SelectedDeliveryNote when pressed, not when created, so they
                // act on whatever note is selected at that moment.
                positionListView.EditBtnCommand = new Command(async () => await _navigationService.NavigateToAsync<EditDeliveryNoteViewModel>(SelectedDeliveryNote));
                positionListView.PrintBtnCommand = new Command(async () => await ExecutePrintDeliveryNoteButtonClicked(SelectedDeliveryNote));
                positionListView.MailBtnCommand = new Command(async () => await ExecuteMailDeliveryNoteButtonClicked(SelectedDeliveryNote));
                positionListView.SignBtnCommand = new Command(async () => await _navigationService.NavigateToAsync<SignatureViewModel>(SelectedDeliveryNote));
                positionListView.Title = "Lieferschein " + SelectedDeliveryNote.DocumentNumber;
            }
        }

        /// <summary>
        /// A stored position as model with its article, whose unit the overlay lists.
        /// </summary>
        private DeliveryNotePositionModel PositionWithArticle(DeliveryNotePos position)
        {
            // JSON copy into a new model by property names.
            var model = JsonConvert.DeserializeObject<DeliveryNotePositionModel>(JsonConvert.SerializeObject(position));
            // A position without ArticleId gets no article; otherwise the article is looked up
            // synchronously by its local id.
            model.Article = position.ArticleId == null ? null : _articleDataService.GetArticleByLocalId(position.ArticleId.Value);
            return model;
        }

        /// <summary>
        /// Shows the existing PDF or creates a new one on the server, which needs a connection.
        /// </summary>
        private async Task ExecutePrintDeliveryNoteButtonClicked(DeliveryNoteModel deliveryNote)
        {
            try
            {
                // The path is derived from the document and order numbers, so an earlier PDF of
                // the same note is found again.
                var path = ReportHelper.GetFullReportPath(deliveryNote.DocumentNumber, orderNumber, BaseDocumentType.DeliveryNote);
                if (System.IO.File.Exists(path))
                {
                    // Only "show existing" and "create new" go on; cancel or any other answer ends
                    // here without a change.
                    switch (await _dialogService.ShowChoiceDialog("Lieferschein anzeigen", ChoiceDialogCancelButton, null, "Lieferschein neu erstellen", "bestehenden Lieferschein anzeigen"))
                    {
                        case "bestehenden Lieferschein anzeigen":
                            await ReportHelper.OpenPdf(path, _dialogService, _navigationService);
                            return;
                        case "Lieferschein neu erstellen":
                            break;
                        default:
                            return;
                    }
                }
                // Reached when no file exists or the user chose to recreate it; creation runs on
                // the server and is refused offline.
                if (!(await _connectionService.CheckConnection()).IsConnectAble)
                {
                    await _dialogService.ShowAlertAsync("Lieferschein kann im Offline-Modus nicht erstellt werden.", "Lieferschein anzeigen", "OK");
                    return;
                }
                // Set only after the checks, and reset by the finally block also after errors or
                // early returns.
                IsBusy = true;
                await ReportHelper.CreateAndShowFile(deliveryNote, path, _transferCreatePdf, _dialogService, _navigationService, _logService);
            }
            catch (Exception ex)
            {
                // Any failure of path, dialog or creation ends here with an alert and a log entry.
                await _dialogService.ShowAlertAsync("Fehler beim Erstellen der PDF-Datei", "PDF erstellen", "OK");
                await _logService.WriteLogAsync(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Opens the new e-mail for the delivery note, when a sender is set up.
        /// </summary>
        private async Task ExecuteMailDeliveryNoteButtonClicked(DeliveryNoteModel deliveryNote)
        {
            var sender = await _mobileProfileDataService.GetMobileSettingProfileSettingValue(SysMobileSettingEnum.EmailSenderAddress);
            Boolean.TryParse(await _mobileProfileDataService.GetMobileSettingProfileSettingValue(SysMobileSettingEnum.EmailSenderAddressFromStaff), out bool senderFromStaff);
            // Mail works if either a fixed sender address is set or the staff flag parses as true;
            // a flag that does not parse counts as false.
            if (string.IsNullOrEmpty(sender) && !senderFromStaff)
            {
                await _dialogService.ShowAlertAsync("Email Funktion ist nicht eingerichtet.", "Email senden", "OK");
                return;
            }
            // The new e-mail receives the debitor, the note's GarrilixId and the document type,
            // not the model itself.
            await _navigationService.NavigateToAsync<NewEmailViewModel>(new EmailModel
            {
                AddressId = deliveryNote.DebitorId,
                BaseDocumentId = deliveryNote.GarrilixId,
                BaseDocumentType = BaseDocumentType.DeliveryNote
            });
        }
        #endregion

        #region New material
        private void ExecuteDeletePositionButtonClicked(object e)
        {
            try
            {
                // If e is not a grid this throws, and the catch below logs it; the list then stays
                // unchanged.
                ObservableCollection<object> positions = (e as SfDataGrid).SelectedItems;
                // Taking the first item until the selection is empty avoids changing a collection
                // while enumerating it.
                while (positions.Count > 0)
                {
                    var position = (DeliveryNotePositionModel)positions[0];
                    positions.Remove(position);
                    // Only the list changes here; storage learns of the removal in ExecuteSavePos,
                    // which marks missing positions invalid.
                    Positions.Remove(position);
                }
                // The remaining positions are numbered again after the removal.
                _positionEditor.ExecuteAutoAssignPositionNumbers();
            }
            catch (Exception ex)
            {
                _logService.WriteLog(ex);
            }
        }

        private void ExecuteOpenEditPositionDescriptionViewButtonClickedCommand(object e)
        {
            // Null when the argument is not a tap event or the row is not a position; the view
            // then stays hidden.
            PositionToEdit = (e as GridTappedEventArgs)?.RowData as DeliveryNotePositionModel;
            EditPositionDescriptionViewIsVisible = PositionToEdit != null;
        }

        /// <summary>
        /// Stores the new material and opens a new delivery note that takes it over.
        /// </summary>
        private async Task ExecuteSaveAndProceedButtonClicked()
        {
            // An empty list neither saves nor navigates.
            if (Positions.Count == 0)
            {
                return;
            }
            // Saving first gives new positions their stored Ids before they are copied into the
            // delivery note.
            await ExecuteSavePos();
            // ToEntity sets HeaderId 0 on each copy; the editor receives these through the
            // addFromArticlesSelection mode.
            var deliveryNote = new DeliveryNoteModel { Positions = Positions.Select(ToEntity).ToList() };
            await _navigationService.NavigateToAsync<EditDeliveryNoteViewModel>(new List<object> { (int)IndexEditOverView.addFromArticlesSelection, deliveryNote });
        }

        /// <summary>
        /// Stores the new material of the active order as positions without a delivery note
        /// (HeaderId 0); those removed from the list become invalid. Runs when the view disappears.
        /// </summary>
        public async Task ExecuteSavePos()
        {
            try
            {
                if (!int.TryParse(orderIdString, out int orderGarrilixId))
                {
                    return;
                }
                // All unassigned positions of every order; the loop below limits itself to the
                // active order.
                var stored = await _deliveryNoteDataService.GetUnassignedDeliveryNotePositions() ?? new List<DeliveryNotePos>();
                // For example stored Ids 5, 6 and 7 of this order with a list holding 5 and a new
                // position give 6 and 7 as removed, and they are marked invalid; positions of
                // other orders are untouched.
                foreach (var removed in stored.Where(s => s.GarrilixOrderId == orderGarrilixId && !Positions.Any(p => p.Id == s.Id)))
                {
                    removed.Valid = false;
                    _deliveryNoteDataService.UpdateDeliveryNotePos(removed);
                }
                foreach (var position in Positions)
                {
                    // a position a delivery note has taken over meanwhile is no longer new material
                    if (position.Id == 0)
                    {
                        // The returned Id is written back, so a later save updates the position
                        // instead of inserting it again.
                        position.Id = await _deliveryNoteDataService.InsertDeliveryNotePosAsync(ToEntity(position));
                    }
                    else if (stored.Any(s => s.Id == position.Id))
                    {
                        _deliveryNoteDataService.UpdateDeliveryNotePos(ToEntity(position));
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; positions handled before the failure stay saved.
                await _logService.WriteLogAsync(ex);
            }
        }

        private static DeliveryNotePos ToEntity(DeliveryNotePositionModel position)
        {
            // JSON copy by property names; HeaderId is forced to 0 whatever the model held,
            // marking the position as not belonging to a delivery note.
            var entity = JsonConvert.DeserializeObject<DeliveryNotePos>(JsonConvert.SerializeObject(position));
            entity.HeaderId = 0;
            return entity;
        }
        #endregion

        #region Navigation
        public override void OnKeyDown(string key)
        {
            // Escape closes both the description view and the overlay.
            if (key == "Escape")
            {
                CloseDetailViews();
            }
        }

        public override void CloseDetailViews()
        {
            EditPositionDescriptionViewIsVisible = false;
            // Closes the delivery note overlay opened by ShowPositionOverlay.
            ClearOverlay();
        }

        public override async Task BackButtonPressed()
        {
            // Back always leads to the home page, not to the previous page.
            await HomeAsync();
        }
        #endregion
    }
}
