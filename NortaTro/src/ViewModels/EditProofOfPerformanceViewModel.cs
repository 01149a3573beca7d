/*
 * Drives the page that creates or edits a proof of performance for the active order.
 * InitializeAsync resets the page state and reads two profile settings. It then either loads the
 * given proof with its stored positions or builds a new proof from the active order, and
 * afterwards fills the open positions and the checklists before raising VmInitialized. The
 * positions the proof held when loaded are kept in _proofOfPerformancePositionEntities, so saving
 * can mark the removed ones invalid and compare old with new. Editing a wage position leaves for
 * WagesViewModel and depends on UpdateEditedWage being called on the way back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;
using System.Windows.Input;
using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Helpers;
using NortaTro.Models;
using NortaTro.Services;
using NortaTro.Services.Data;
using NortaTro.Services.Database;
using NortaTro.Services.Dialog;
using NortaTro.Services.HttpRequest;
using NortaTro.Services.Message;
using NortaTro.Views;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;

namespace NortaTro.ViewModels
{
    /// <summary>
    /// Creating or editing a proof of performance ("Regiebericht") of the active order: its
    /// header data, texts, positions (taken over from open order positions, delivery note
    /// positions and bookings of the order, each only once), its checklists (native fields in
    /// "Sonstiges", HTML checklists in "Zusatz") and the bookings of its wage positions, which
    /// are edited on the wages page. Saving writes the proof, its positions and its checklist
    /// answers and queues them for the server.
    /// </summary>
    public class EditProofOfPerformanceViewModel : ViewModelBase
    {
        #region Services
        private MobileProfileDataService _mobileProfileDataService { get; }
        private GetOrderDataService _getOrderDataService { get; }
        private IDbService _dbService { get; }
        private ProofOfPerformanceDataService _proofOfPerformanceDataService { get; }
        private DeliveryNoteDataService _deliveryNoteDataService { get; }
        private WageDataService _wageDataService { get; }
        private SyncDataService _syncDataService { get; }
        #endregion

        #region Fields
        /// <summary>
        /// The active order id as text, copied from App on each InitializeAsync. PrepareForNewPoP
        /// treats null or empty as "no active order".
        /// </summary>
        private string orderIdString;
        private string orderName;
        private string orderNumber;
        /// <summary>
        /// True for the whole of InitializeAsync. The setter raises a change only when the value
        /// actually changes.
        /// </summary>
        private bool _isInitializing;
        /// <summary>
        /// Starts enabled. Saving turns it off and turns it back on only when a proof insert or
        /// update reports failure.
        /// </summary>
        private bool _saveProofOfPerformanceButtonIsEnabled = true;
        private string _title;
        private int _selectedEditPoPTabIndex;
        private ProofOfPerformanceModel _proofOfPerformanceToEdit;
        private OrderModel _activeOrderModel = new OrderModel();
        private string _headerText;
        private string _footerText;
        private bool _settingEditHeaderProofOfPerformance;
        private bool _settingEditFooterProofOfPerformance;
        /// <summary>
        /// Starts as an empty collection so LoadPossiblePositions can read it even before a proof
        /// has been prepared.
        /// </summary>
        private ObservableCollection<ProofOfPerformancePositionModel> _proofOfPerformancePositions = new ObservableCollection<ProofOfPerformancePositionModel>();
        private ObservableCollection<ProofOfPerformancePositionModel> _possiblePoPPositions = new ObservableCollection<ProofOfPerformancePositionModel>();
        /// <summary>
        /// The position rows exactly as loaded from storage; empty for a new proof.
        /// SaveProofOfPerformancePositions uses them to find removed positions, and the state check
        /// in save compares them with the edited positions.
        /// </summary>
        private List<ProofOfPerformancePos> _proofOfPerformancePositionEntities = new List<ProofOfPerformancePos>();
        private ObservableCollection<ChecklistModel> _checklists;
        private List<ChecklistModel> _checklistsForHTML;
        private ChecklistModel _selectedChecklistItem;
        private ChecklistFieldModel _checklistFieldToEdit;
        private bool _textEditorViewIsOpen;
        /// <summary>
        /// The date field the calendar was opened for. It is null whenever the calendar was not
        /// opened from a field, so closing the calendar then writes nothing.
        /// </summary>
        private ChecklistFieldModel _dateField;
        /// <summary>
        /// The time field the picker was opened for; it is cleared when the picker closes.
        /// </summary>
        private ChecklistFieldModel _timeField;
        private bool _calendarViewIsVisible;
        private DateTime _calendarSelectedDate = DateTime.Today;
        private ObservableCollection<object> _pickerTime;
        private bool _timePickerIsOpen;
        /// <summary>
        /// True only while SetDateOfField changes a field, so the checkbox handler can ignore the
        /// change notifications that this causes.
        /// </summary>
        private bool _changingDateOfField;
        /// <summary>
        /// The position whose booking is open on the wages page. It is kept across the navigation
        /// so UpdateEditedWage can find the position again.
        /// </summary>
        private ProofOfPerformancePositionModel _wagePositionToEdit;
        /// <summary>
        /// The open-positions overlay. It is created on first use through ShowOverlay and reset to
        /// null for each proof.
        /// </summary>
        private OpenPoPPositionView openPoPPositionView;

        /// <summary>
        /// Set while the wages page is open, so the page keeps its keyboard subscription.
        /// </summary>
        public bool navigateToWagesViewModel;
        #endregion

        /// <summary>
        /// Raised when the proof is loaded; the page builds its tabs then.
        /// </summary>
        public event EventHandler VmInitialized;

        /// <summary>
        /// Apart from the base services, ChecklistWebViewVM is the only other thing set up here,
        /// and it comes in already built.
        /// </summary>
        public EditProofOfPerformanceViewModel(IDialogService dialogService, INavigationService navigationService, IHttpRequestService httpRequestService,
            IMessageService messageService, LogService logService, MobileProfileDataService mobileProfileDataService, GetOrderDataService getOrderDataService,
            IDbService dbService, ProofOfPerformanceDataService proofOfPerformanceDataService, DeliveryNoteDataService deliveryNoteDataService,
            WageDataService wageDataService, SyncDataService syncDataService, ChecklistWebViewViewModel checklistWebViewViewModel)
            : base(dialogService, navigationService, httpRequestService, messageService, logService)
        {
            _mobileProfileDataService = mobileProfileDataService;
            _getOrderDataService = getOrderDataService;
            _dbService = dbService;
            _proofOfPerformanceDataService = proofOfPerformanceDataService;
            _deliveryNoteDataService = deliveryNoteDataService;
            _wageDataService = wageDataService;
            _syncDataService = syncDataService;
            ChecklistWebViewVM = checklistWebViewViewModel;
        }

        #region Properties
        /// <summary>
        /// Raises a change only when the value differs; SaveProofOfPerformanceButtonIsEnabled below
        /// raises one on every set.
        /// </summary>
        public bool IsInitializing
        {
            get => _isInitializing;
            set
            {
                if (_isInitializing != value)
                {
                    _isInitializing = value;
                    OnPropertyChanged("IsInitializing");
                }
            }
        }

        public bool SaveProofOfPerformanceButtonIsEnabled
        {
            get => _saveProofOfPerformanceButtonIsEnabled;
            set
            {
                _saveProofOfPerformanceButtonIsEnabled = value;
                OnPropertyChanged("SaveProofOfPerformanceButtonIsEnabled");
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// Daten 0, Texte 1, Positionen 2, Sonstiges 3, Zusatz 4 (or 3 without Sonstiges).
        /// </summary>
        public int SelectedEditPoPTabIndex
        {
            get => _selectedEditPoPTabIndex;
            set
            {
                if (_selectedEditPoPTabIndex != value)
                {
                    _selectedEditPoPTabIndex = value;
                    OnPropertyChanged("SelectedEditPoPTabIndex");
                }
            }
        }

        /// <summary>
        /// Number of tabs the page shows.
        /// </summary>
        public int PopTabsVisibleHeaderCount { get; set; }

        public ProofOfPerformanceModel ProofOfPerformanceToEdit
        {
            get => _proofOfPerformanceToEdit;
            set
            {
                _proofOfPerformanceToEdit = value;
                OnPropertyChanged("ProofOfPerformanceToEdit");
            }
        }

        public OrderModel ActiveOrderModel
        {
            get => _activeOrderModel;
            set
            {
                _activeOrderModel = value;
                OnPropertyChanged("ActiveOrderModel");
            }
        }

        public string HeaderText
        {
            get => _headerText;
            set
            {
                _headerText = value;
                OnPropertyChanged("HeaderText");
            }
        }

        public string FooterText
        {
            get => _footerText;
            set
            {
                _footerText = value;
                OnPropertyChanged("FooterText");
            }
        }

        public bool SettingEditHeaderProofOfPerformance
        {
            get => _settingEditHeaderProofOfPerformance;
            set
            {
                _settingEditHeaderProofOfPerformance = value;
                OnPropertyChanged("SettingEditHeaderProofOfPerformance");
            }
        }

        public bool SettingEditFooterProofOfPerformance
        {
            get => _settingEditFooterProofOfPerformance;
            set
            {
                _settingEditFooterProofOfPerformance = value;
                OnPropertyChanged("SettingEditFooterProofOfPerformance");
            }
        }

        /// <summary>
        /// The positions of the proof.
        /// </summary>
        public ObservableCollection<ProofOfPerformancePositionModel> ProofOfPerformancePositions
        {
            get => _proofOfPerformancePositions;
            set
            {
                _proofOfPerformancePositions = value;
                OnPropertyChanged("ProofOfPerformancePositions");
            }
        }

        /// <summary>
        /// Open positions of the order that no proof holds yet.
        /// </summary>
        public ObservableCollection<ProofOfPerformancePositionModel> PossiblePoPPositions
        {
            get => _possiblePoPPositions;
            set
            {
                _possiblePoPPositions = value;
                OnPropertyChanged("PossiblePoPPositions");
            }
        }

        /// <summary>
        /// The rows picked in the open-positions grid; InitializeAsync empties it for each proof.
        /// </summary>
        public ObservableCollection<object> PossiblePositionsDataGridSelectedItems { get; set; } = new ObservableCollection<object>();

        /// <summary>
        /// Checklists with native fields ("Sonstiges").
        /// </summary>
        public ObservableCollection<ChecklistModel> Checklists
        {
            get => _checklists;
            set
            {
                _checklists = value;
                OnPropertyChanged("Checklists");
            }
        }

        /// <summary>
        /// Checklists shown with their HTML ("Zusatz").
        /// </summary>
        public List<ChecklistModel> ChecklistsForHTML
        {
            get => _checklistsForHTML;
            set
            {
                _checklistsForHTML = value;
                OnPropertyChanged("ChecklistsForHTML");
            }
        }

        public ChecklistWebViewViewModel ChecklistWebViewVM { get; }

        public ChecklistModel SelectedChecklistItem
        {
            get => _selectedChecklistItem;
            set
            {
                _selectedChecklistItem = value;
                OnPropertyChanged("SelectedChecklistItem");
            }
        }

        /// <summary>
        /// The field shown in the large text editor.
        /// </summary>
        public ChecklistFieldModel ChecklistFieldToEdit
        {
            get => _checklistFieldToEdit;
            set
            {
                _checklistFieldToEdit = value;
                OnPropertyChanged("ChecklistFieldToEdit");
            }
        }

        public bool TextEditorViewIsOpen
        {
            get => _textEditorViewIsOpen;
            set
            {
                if (_textEditorViewIsOpen != value)
                {
                    _textEditorViewIsOpen = value;
                    OnPropertyChanged("TextEditorViewIsOpen");
                }
            }
        }

        public bool CalendarViewIsVisible
        {
            get => _calendarViewIsVisible;
            set
            {
                if (_calendarViewIsVisible != value)
                {
                    _calendarViewIsVisible = value;
                    OnPropertyChanged("CalendarViewIsVisible");
                }
            }
        }

        public DateTime CalendarSelectedDate
        {
            get => _calendarSelectedDate;
            set
            {
                if (_calendarSelectedDate != value)
                {
                    _calendarSelectedDate = value;
                    OnPropertyChanged("CalendarSelectedDate");
                }
            }
        }

        /// <summary>
        /// The time picker's selection: hour and minute.
        /// </summary>
        public ObservableCollection<object> PickerTime
        {
            // TimeToPicker fills it with two two-digit strings, for example "07" and "05" for
            // 7:05.
            get => _pickerTime;
            set
            {
                _pickerTime = value;
                OnPropertyChanged("PickerTime");
            }
        }

        public bool TimePickerIsOpen
        {
            get => _timePickerIsOpen;
            set
            {
                if (_timePickerIsOpen != value)
                {
                    _timePickerIsOpen = value;
                    OnPropertyChanged("TimePickerIsOpen");
                }
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Each get of these expression-bodied properties builds a new Command instance.
        /// </summary>
        public ICommand SaveProofOfPerformanceButtonClicked => new Command(async () => await ExecuteSaveProofOfPerformanceButtonClicked());
        public ICommand OpenPossiblePositionsButtonClicked => new Command(() => ExecuteOpenPossiblePositionsButtonClicked());
        public ICommand DeletePositionButtonClicked => new Command((e) => ExecuteDeletePositionButtonClicked(e));
        public ICommand EditWageButtonClicked => new Command(async (e) => await ExecuteEditWageButtonClicked(e));
        public ICommand OpenChecklistClickedCommand => new Command((e) => ExecuteOpenChecklistClicked(e));
        public ICommand OpenTextEditorCommand => new Command((e) => ExecuteOpenTextEditor(e));
        public ICommand CloseTextEditorCommand => new Command(() => ExecuteCloseTextEditor());
        public ICommand EmailInputUnfocusedCommand => new Command((e) => ExecuteEmailInputUnfocused(e));
        public ICommand TextEditorNumericInputChangeCommand => new Command((e) => ExecuteTextEditorNumericInputChange(e));
        public ICommand OpenCalendarButtonClickedCommand => new Command((e) => ExecuteOpenCalendarButtonClicked(e));
        public ICommand CloseCalendarView => new Command(() => ExecuteCloseCalendarView());
        public ICommand CalendarSelectTodayClicked => new Command(() => ExecuteCalendarSelectTodayClicked());
        public ICommand EvaluateIsEmptyCheckbox => new Command((e) => ExecuteEvaluateIsEmptyCheckbox(e));
        public ICommand TimeButtonClicked => new Command((e) => ExecuteTimeButtonClicked(e));
        public ICommand TimeEditorUnfocusedCommand => new Command((e) => ExecuteTimeEditorUnfocused(e));
        public ICommand TimeSelectionPickerClosedCommand => new Command(() => ExecuteTimeSelectionPickerClosed());
        /// <summary>
        /// Formats the current time as HH:mm and parses it back through TimeToPicker, which fills
        /// the picker with the current hour and minute.
        /// </summary>
        public ICommand SetTimeNowButtonClicked => new Command(() => PickerTime = TimeToPicker(DateTime.Now.ToString("HH:mm")));
        #endregion

        #region Initialisation
        /// <summary>
        /// navigationData is the proof to edit; one with Id 0 is a new proof of the active order.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            IsInitializing = true;
            IsBusy = true;
            await base.InitializeAsync(navigationData);
            try
            {
                // Puts back the state an earlier proof may have left behind: first tab, no editor,
                // calendar or picker open, no pending wage edit, no grid selection.
                SaveProofOfPerformanceButtonIsEnabled = true;
                SelectedEditPoPTabIndex = 0;
                navigateToWagesViewModel = false;
                _wagePositionToEdit = null;
                TextEditorViewIsOpen = false;
                CalendarViewIsVisible = false;
                TimePickerIsOpen = false;
                PossiblePositionsDataGridSelectedItems.Clear();
                // a fresh open-positions view for each proof: its filters set its list in code
                openPoPPositionView = null;

                orderIdString = App.activeOrderId;
                orderName = App.activeOrderName;
                orderNumber = App.activeOrderNumber;

                var settingEditHeader = await _mobileProfileDataService.GetMobileSettingProfileSettingValue(SysMobileSettingEnum.EditHeaderProofOfPerformance);
                var settingEditFooter = await _mobileProfileDataService.GetMobileSettingProfileSettingValue(SysMobileSettingEnum.EditFooterProofOfPerformance);
                // A missing or empty setting counts as false; any other text goes through
                // _string2boolConverter.
                SettingEditHeaderProofOfPerformance = !string.IsNullOrEmpty(settingEditHeader) && (bool)_string2boolConverter.Convert(settingEditHeader, null, null, null);
                SettingEditFooterProofOfPerformance = !string.IsNullOrEmpty(settingEditFooter) && (bool)_string2boolConverter.Convert(settingEditFooter, null, null, null);

                // Null or any other object gives a fresh model with Id 0, so it is handled as a
                // new proof.
                var proofOfPerformance = navigationData as ProofOfPerformanceModel ?? new ProofOfPerformanceModel();
                if (proofOfPerformance.Id != 0)
                {
                    await PrepareForEditPoP(proofOfPerformance);
                }
                else
                {
                    if (!await PrepareForNewPoP())
                    {
                        // Returning inside the try skips the loading below and also skips raising
                        // VmInitialized after the finally; the busy flags are still cleared.
                        return;
                    }
                }
                // The texts are edited as copies. Saving writes them back into the proof before
                // anything is stored.
                HeaderText = ProofOfPerformanceToEdit.HeaderText;
                FooterText = ProofOfPerformanceToEdit.FooterText;

                // Must come after the positions are set, because positions already on this proof
                // are left out of the open positions.
                await LoadPossiblePositions();
                await LoadChecklists();
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
            finally
            {
                IsBusy = false;
                IsInitializing = false;
            }
            // Also raised after a caught exception, because it sits outside the try and after the
            // finally; it is skipped only by the early return above.
            VmInitialized?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A new proof takes its address and texts from the active order. Returns false when there
        /// is no active order or it is completed or canceled; the page is left then.
        /// </summary>
        private async Task<bool> PrepareForNewPoP()
        {
            Title = "Neuer Regiebericht";
            // Fresh empty lists, so no positions from an earlier proof carry over into the new
            // one.
            ProofOfPerformancePositions = new ObservableCollection<ProofOfPerformancePositionModel>();
            _proofOfPerformancePositionEntities = new List<ProofOfPerformancePos>();

            // Convert.ToInt32 throws on text that is not a number; InitializeAsync's catch then
            // logs the exception.
            var activeOrder = string.IsNullOrEmpty(orderIdString) ? null : await _getOrderDataService.GetOrderByGarrilixIdAsync(Convert.ToInt32(orderIdString));
            // Checked in this order: no order, completed, canceled. The first one that matches
            // sets the alert text.
            string refusal = activeOrder == null ? "Kein aktiver Auftrag ausgewählt."
                : activeOrder.State == (int)OrderState.Completed ? "Aktiver Auftrag ist bereits abgeschlossen."
                : activeOrder.State == (int)OrderState.Canceled ? "Aktiver Auftrag wurde storniert." : null;
            if (refusal != null)
            {
                await _dialogService.ShowAlertAsync(refusal, "Regiebericht", "OK");
                // Replaces whatever proof the property held with an empty one before going back.
                ProofOfPerformanceToEdit = new ProofOfPerformanceModel();
                await _navigationService.GoBackAsync();
                return false;
            }
            // The document number below joins its parts without separators, so order 4711 and
            // staff 12 give "RB4711", then ten time digits, then "12". A delivery country id that
            // is not a number becomes null.
            ActiveOrderModel = new OrderModel().ConvertFromEntity(activeOrder);

            // "RB" + server order id + local time as yyMMddHHmm + staff id, as delivery notes are
            // numbered.
            ProofOfPerformanceToEdit = new ProofOfPerformanceModel
            {
                ClientId = _clientId,
                DocumentNumber = "RB" + ActiveOrderModel.GarrilixId.ToString() + DateTime.Now.ToString("yyMMddHHmm") + _garrilixStaffId.ToString(),
                DebitorId = ActiveOrderModel.DebitorId,
                OrderId = ActiveOrderModel.Id,
                GarrilixOrderId = ActiveOrderModel.GarrilixId,
                OrderNumber = ActiveOrderModel.DocumentNumber,
                Name1 = ActiveOrderModel.Name1,
                Name2 = ActiveOrderModel.Name2,
                Name3 = ActiveOrderModel.Name3,
                Street = ActiveOrderModel.Street,
                Location = ActiveOrderModel.Location,
                ZipCode = ActiveOrderModel.ZipCode,
                CountryId = ActiveOrderModel.CountryId,
                AddressInfo = ActiveOrderModel.AddressInfo,
                Subject = ActiveOrderModel.Subject,
                HeaderText = ActiveOrderModel.HeaderText,
                FooterText = ActiveOrderModel.FooterText,
                Date = DateTime.Now,
                State = (int)OrderState.ToDo,
                DepartmentId = ActiveOrderModel.DepartmentId,
                CostCenterId = ActiveOrderModel.CostCenterId,
                AddressDeliveryId = ActiveOrderModel.AddressDeliveryId,
                AddressDeliveryName1 = ActiveOrderModel.AddressDeliveryName1,
                AddressDeliveryName2 = ActiveOrderModel.AddressDeliveryName2,
                AddressDeliveryName3 = ActiveOrderModel.AddressDeliveryName3,
                AddressDeliveryStreet = ActiveOrderModel.AddressDeliveryStreet,
                AddressDeliveryLocation = ActiveOrderModel.AddressDeliveryLocation,
                AddressDeliveryZipCode = ActiveOrderModel.AddressDeliveryZipCode,
                AddressDeliveryCountryId = int.TryParse(ActiveOrderModel.AddressDeliveryCountryId, out int countryId) ? countryId : (int?)null,
                AddressDeliveryAddressInfo = ActiveOrderModel.AddressDeliveryAddressInfo,
                Visible = true,
                Valid = true,
                Created = DateTime.Now,
                CreateGarrilixUserId = _garrilixStaffId
            };
            return true;
        }

        private async Task PrepareForEditPoP(ProofOfPerformanceModel proofOfPerformance)
        {
            Title = "Regiebericht bearbeiten";
            ProofOfPerformanceToEdit = proofOfPerformance;
            // Looks the order up by the proof's own GarrilixOrderId instead of App's active order.
            ActiveOrderModel = new OrderModel().ConvertFromEntity(await _getOrderDataService.GetOrderByGarrilixIdAsync(proofOfPerformance.GarrilixOrderId));

            // Kept as the reference copy for save; if the service returns null, an empty list is
            // used.
            _proofOfPerformancePositionEntities = await _proofOfPerformanceDataService.GetProofOfPerformancePositionsByLocalIdAsync(proofOfPerformance.Id) ?? new List<ProofOfPerformancePos>();
            var positions = new ObservableCollection<ProofOfPerformancePositionModel>();
            // Shown in stored Sort order; each row is converted with the help of the database
            // service.
            foreach (var position in _proofOfPerformancePositionEntities.OrderBy(i => i.Sort))
            {
                positions.Add(await new ProofOfPerformancePositionModel().PrepareProofOfPerformancePositionModel(position, _dbService));
            }
            ProofOfPerformancePositions = positions;
        }

        /// <summary>
        /// The order's open order positions, delivery note positions and bookings that no valid
        /// proof position and no position of this proof holds: a position is taken over once.
        /// </summary>
        public async Task LoadPossiblePositions()
        {
            var possiblePositions = new ObservableCollection<ProofOfPerformancePositionModel>();
            int garrilixOrderId = ProofOfPerformanceToEdit.GarrilixOrderId;

            // Valid positions of every proof in the table, including this proof's stored ones.
            var usedPositions = (await _dbService.GetDbTable<ProofOfPerformancePos>()).Where(i => i.Valid).ToList();
            // Ids come from both stored positions and the positions on screen; filtering for
            // values above 0 drops unset ones. A position removed from this proof but not yet
            // saved is still valid in storage, so it does not show as open until the proof is
            // saved.
            var usedOrderPositionIds = usedPositions.Select(i => i.OrderPositionId).Concat(ProofOfPerformancePositions.Select(i => i.OrderPositionId)).Where(i => i > 0).ToList();
            var usedDeliveryNotePositionIds = usedPositions.Select(i => i.DeliveryNotePositionId).Concat(ProofOfPerformancePositions.Select(i => i.DeliveryNotePositionId)).Where(i => i > 0).ToList();
            var usedWageIds = usedPositions.Select(i => i.WageId).Concat(ProofOfPerformancePositions.Select(i => i.WageId)).Where(i => i > 0).ToList();

            foreach (var orderPosition in await _getOrderDataService.GetOrderPositionsByOrderGarrilixIdAsync(garrilixOrderId) ?? new List<OrderPos>())
            {
                if (!usedOrderPositionIds.Contains(orderPosition.Id))
                {
                    var position = NewPosition(orderPosition.Description, orderPosition.Info, orderPosition.Amount, orderPosition.Unit);
                    position.OrderPositionId = orderPosition.Id;
                    position.GarrilixOrderPositionId = orderPosition.GarrilixId;
                    possiblePositions.Add(position);
                }
            }

            // Only positions of valid delivery notes qualify. A position with no HeaderId is
            // looked up as 0.
            var validDeliveryNoteIds = (await _deliveryNoteDataService.GetDeliveryNotesToOrderAsync(garrilixOrderId) ?? new List<DeliveryNote>()).Where(i => i.Valid).Select(i => i.Id).ToList();
            foreach (var deliveryNotePosition in await _deliveryNoteDataService.GetAllDeliveryNotePositions(garrilixOrderId) ?? new List<DeliveryNotePos>())
            {
                if (deliveryNotePosition.Valid && validDeliveryNoteIds.Contains(deliveryNotePosition.HeaderId ?? 0) && !usedDeliveryNotePositionIds.Contains(deliveryNotePosition.Id))
                {
                    var position = NewPosition(deliveryNotePosition.Description, deliveryNotePosition.Info, deliveryNotePosition.Amount, deliveryNotePosition.Unit);
                    position.DeliveryNotePositionId = deliveryNotePosition.Id;
                    position.GarrilixDeliveryNotePositionId = deliveryNotePosition.GarrilixId;
                    possiblePositions.Add(position);
                }
            }

            // Only valid bookings of this order qualify, listed oldest first.
            foreach (var wage in (await _wageDataService.GetAllWagesAsync() ?? new List<Wage>()).Where(i => i.Valid && i.GarrilixOrderId == garrilixOrderId).OrderBy(i => i.Date))
            {
                if (!usedWageIds.Contains(wage.Id))
                {
                    // Starts as an empty position and is then filled from the booking.
                    possiblePositions.Add(await PreparePositionFromWage(wage, NewPosition(null, null, null, null)));
                }
            }

            // The open list is swapped in one assignment rather than edited item by item.
            PossiblePoPPositions = possiblePositions;
        }

        private ProofOfPerformancePositionModel NewPosition(string description, string info, decimal? amount, string unit)
        {
            // The Id stays 0, so SaveProofOfPerformancePositions inserts this position.
            return new ProofOfPerformancePositionModel
            {
                ClientId = _clientId,
                Description = description,
                Info = info,
                Amount = amount,
                Unit = unit,
                OrderId = ActiveOrderModel.Id,
                GarrilixOrderId = ActiveOrderModel.GarrilixId,
                OrderNumber = ActiveOrderModel.DocumentNumber,
                Created = DateTime.Now,
                CreateGarrilixUserId = _garrilixStaffId,
                Valid = true,
                Visible = true
            };
        }

        /// <summary>
        /// A booking as position: its order-facing amount and texts where they are given.
        /// </summary>
        private async Task<ProofOfPerformancePositionModel> PreparePositionFromWage(Wage wage, ProofOfPerformancePositionModel position)
        {
            // When no staff record matches, the staff name is null.
            var staff = await _dbService.GetItemByGarrilixIdAsync<Staff>(wage.GarrilixStaffId);
            position.WageId = wage.Id;
            position.GarrilixWageId = wage.GarrilixId;
            // The order-facing amount wins when it is set: Amount 8 with AmountOrder 7.5 gives
            // 7.5.
            position.Amount = wage.AmountOrder ?? wage.Amount;
            position.Unit = "Std.";
            // An empty order description falls back to the booking's own text, just as a null one
            // does.
            position.Description = string.IsNullOrEmpty(wage.DescriptionOrder) ? wage.Description : wage.DescriptionOrder;
            position.Info = string.IsNullOrEmpty(wage.InfoOrder) ? wage.Info : wage.InfoOrder;
            position.WageStaffName = staff?.Name;
            position.WageAfterEffort = wage.AfterEffort;
            // Returns the same instance it was given, after changing it; UpdateEditedWage depends
            // on this.
            return position;
        }

        /// <summary>
        /// All valid checklists with their fields and this proof's answers; a field without an
        /// answer shows its default value. Checklists with HTML go to "Zusatz", the others to
        /// "Sonstiges".
        /// </summary>
        private async Task LoadChecklists()
        {
            // A new proof, with Id 0, has no stored answers, so the lookup is skipped.
            var answers = ProofOfPerformanceToEdit.Id > 0
                ? await _proofOfPerformanceDataService.GetPoPChecklistAssignsByHeaderLocalId(ProofOfPerformanceToEdit.Id) ?? new List<ProofOfPerformanceChecklistAssign>()
                : new List<ProofOfPerformanceChecklistAssign>();

            var checklists = new List<ChecklistModel>();
            // Every valid checklist that is not deleted is loaded for every proof, whether or not
            // this proof has answered it.
            foreach (var checklist in (await _dbService.GetDbTable<Checklist>()).Where(i => i.Valid && !i.Deleted))
            {
                var fields = await _proofOfPerformanceDataService.GetChecklistFieldsByListGarrilixId(checklist.GarrilixId) ?? new List<ChecklistField>();
                var checklistModel = ChecklistModel.ConvertFromEntity(checklist, fields);
                foreach (var field in checklistModel.ChecklistFields)
                {
                    // Answers are matched by the checklist's and the field's local Ids.
                    var answer = answers.FirstOrDefault(i => i.ChecklistId == checklistModel.Id && i.FieldId == field.Id);
                    // A stored answer is used even when its text is empty, together with its
                    // binary value; the default value applies only when there is no answer at all.
                    field.SetValue(answer != null ? answer.ValueCharacter : field.DefaultValue, answer?.ValueBinary);
                }
                checklists.Add(checklistModel);
            }
            // A checklist goes to exactly one of the two lists, depending on whether its Html is
            // empty.
            Checklists = new ObservableCollection<ChecklistModel>(checklists.Where(i => string.IsNullOrEmpty(i.Html)));
            ChecklistsForHTML = checklists.Where(i => !string.IsNullOrEmpty(i.Html)).ToList();
        }
        #endregion

        #region Save
        private async Task ExecuteSaveProofOfPerformanceButtonClicked()
        {
            // Disabled against a double save; enabled again only when the proof could not be
            // written.
            SaveProofOfPerformanceButtonIsEnabled = false;
            // Set before anything is written, so it stays set even when the save fails.
            App.mainViewLoadOrders = true;
            IsBusy = true;
            try
            {
                ProofOfPerformanceToEdit.HeaderText = HeaderText;
                ProofOfPerformanceToEdit.FooterText = FooterText;
                // Numbers the positions 1..n before they are written.
                ExecuteAutoAssignPositionNumbers();

                if (ProofOfPerformanceToEdit.Id == 0)
                {
                    var id = await _proofOfPerformanceDataService.InsertProofOfPerformanceAsync(ProofOfPerformanceToEdit);
                    // An id of 0 means the insert failed. The method returns while still inside
                    // the try, so there is no sync and no navigation.
                    if (id == 0)
                    {
                        IsBusy = false;
                        SaveProofOfPerformanceButtonIsEnabled = true;
                        return;
                    }
                    // The new id is needed by the position and checklist saves that follow.
                    ProofOfPerformanceToEdit.Id = id;
                }
                else
                {
                    // Loads the stored row again; the only values changed on it are the two states
                    // and the two texts.
                    var proofOfPerformance = await _proofOfPerformanceDataService.GetProofOfPerformanceByIdAsync(ProofOfPerformanceToEdit.Id);
                    // If the stored proof is missing, the header is not updated, but the positions
                    // and answers are still saved below.
                    if (proofOfPerformance != null)
                    {
                        // A changed proof needs its PDF and mail again.
                        if (LocalActivityStateHelper<ProofOfPerformance>.CheckForRequiredStatusChange(proofOfPerformance, ProofOfPerformanceToEdit, _proofOfPerformancePositionEntities, ProofOfPerformancePositions.ToList()))
                        {
                            // Only an up-to-date state is marked expired; any other state stays as
                            // it is.
                            if (proofOfPerformance.ActivityState == LocalActivityState.UpToDate)
                            {
                                proofOfPerformance.ActivityState = LocalActivityState.Expired;
                            }
                            if (proofOfPerformance.MailState == LocalActivityState.UpToDate)
                            {
                                proofOfPerformance.MailState = LocalActivityState.Expired;
                            }
                        }
                        proofOfPerformance.HeaderText = ProofOfPerformanceToEdit.HeaderText;
                        proofOfPerformance.FooterText = ProofOfPerformanceToEdit.FooterText;
                        if (!await _proofOfPerformanceDataService.UpdateProofOfPerformanceAsync(proofOfPerformance))
                        {
                            IsBusy = false;
                            SaveProofOfPerformanceButtonIsEnabled = true;
                            return;
                        }
                    }
                }

                // Positions are saved first, then checklist answers; both use
                // ProofOfPerformanceToEdit.Id.
                await SaveProofOfPerformancePositions();
                await SaveChecklistAnswers();
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                // On an exception, an alert is shown, the page stays open and no sync runs. The
                // save button is not turned back on in this path.
                await _dialogService.ShowAlertAsync("Fehler beim Speichern des Regieberichts", "Fehler", "OK");
                IsBusy = false;
                return;
            }

            // The sync runs only after every write has finished.
            await _syncDataService.SyncToGarrilixMobile();
            IsBusy = false;
            await BackButtonPressed();
        }

        /// <summary>
        /// Positions removed from the proof are kept with Valid = false, so the server learns of
        /// it; the others are updated or inserted under the proof.
        /// </summary>
        private async Task SaveProofOfPerformancePositions()
        {
            // Positions not yet stored have Id 0, so they never match a loaded entity.
            var keptIds = ProofOfPerformancePositions.Select(i => i.Id).ToList();
            foreach (var removed in _proofOfPerformancePositionEntities.Where(i => !keptIds.Contains(i.Id)))
            {
                // The loaded entity itself is flagged invalid and written back.
                removed.Valid = false;
                await _proofOfPerformanceDataService.UpdateProofOfPerformancePosAsync(removed);
            }

            // Sort follows display order starting at 1: the third row gets 3.
            int sort = 1;
            foreach (var positionModel in ProofOfPerformancePositions)
            {
                var position = PrepareProofOfPerformancePos(positionModel);
                position.HeaderId = ProofOfPerformanceToEdit.Id;
                position.GarrilixHeaderId = ProofOfPerformanceToEdit.GarrilixId;
                // Sort and HeaderId written here replace the values copied from the model.
                position.Sort = sort++;
                if (position.Id > 0)
                {
                    await _proofOfPerformanceDataService.UpdateProofOfPerformancePosAsync(position);
                }
                else
                {
                    // The new Id goes back onto the model, so saving again updates this row
                    // instead of inserting it a second time.
                    positionModel.Id = await _proofOfPerformanceDataService.InsertProofOfPerformancePosAsync(position);
                }
            }
        }

        /// <summary>
        /// Builds a new entity for each call and copies every field of the model into it.
        /// </summary>
        private ProofOfPerformancePos PrepareProofOfPerformancePos(ProofOfPerformancePositionModel model)
        {
            return new ProofOfPerformancePos
            {
                Id = model.Id,
                GarrilixId = model.GarrilixId,
                ClientId = model.ClientId,
                HeaderId = model.HeaderId,
                GarrilixHeaderId = model.GarrilixHeaderId,
                PositionNumber = model.PositionNumber,
                PositionTypeId = model.PositionTypeId,
                ForeignId = model.ForeignId,
                Description = model.Description,
                Info = model.Info,
                Sort = model.Sort,
                Amount = model.Amount,
                Unit = model.Unit,
                OrderId = model.OrderId,
                GarrilixOrderId = model.GarrilixOrderId,
                OrderPositionId = model.OrderPositionId,
                GarrilixOrderPositionId = model.GarrilixOrderPositionId,
                DeliveryNotePositionId = model.DeliveryNotePositionId,
                GarrilixDeliveryNotePositionId = model.GarrilixDeliveryNotePositionId,
                WageOrderBookingId = model.WageOrderBookingId,
                GarrilixWageOrderBookingId = model.GarrilixWageOrderBookingId,
                WageId = model.WageId,
                GarrilixWageId = model.GarrilixWageId,
                ArticleNumber = model.ArticleNumber,
                Created = model.Created,
                ModTime = model.ModTime,
                ModUserId = model.ModUserId,
                ModGarrilixUserId = model.ModGarrilixUserId,
                CreateUserId = model.CreateUserId,
                CreateGarrilixUserId = model.CreateGarrilixUserId,
                Valid = model.Valid,
                Visible = model.Visible
            };
        }

        /// <summary>
        /// One answer per field of every checklist: a changed answer is updated, a new one that
        /// holds a value is inserted.
        /// </summary>
        private async Task SaveChecklistAnswers()
        {
            // Both checklist lists are saved; a null list counts as empty.
            foreach (var checklist in (Checklists ?? new ObservableCollection<ChecklistModel>()).Concat(ChecklistsForHTML ?? new List<ChecklistModel>()))
            {
                foreach (var field in checklist.ChecklistFields)
                {
                    var value = field.GetValueCharacter();
                    // A binary value is always stored with the type "image/png".
                    var binaryType = field.InputBinary == null ? null : "image/png";
                    // Looks up the stored answer separately for each field, by proof, checklist
                    // and field Id.
                    var answer = await _proofOfPerformanceDataService.GetPoPChecklistAssignByIds(ProofOfPerformanceToEdit.Id, checklist.Id, field.Id);
                    if (answer != null)
                    {
                        // Writes only when the text or the binary value differs from the stored
                        // answer.
                        if (answer.ValueCharacter != value || answer.ValueBinary != field.InputBinary)
                        {
                            answer.ValueCharacter = value;
                            answer.ValueBinary = field.InputBinary;
                            answer.ValueBinaryType = binaryType;
                            await _proofOfPerformanceDataService.UpdateProofOfPerformanceChecklistAssignAsync(answer);
                        }
                    }
                    else if (!string.IsNullOrEmpty(value) || field.InputBinary != null)
                    {
                        await _proofOfPerformanceDataService.InsertProofOfPerformanceChecklistAssignAsync(new ProofOfPerformanceChecklistAssign
                        {
                            ClientId = _clientId,
                            HeaderId = ProofOfPerformanceToEdit.GarrilixId,
                            LocalHeaderId = ProofOfPerformanceToEdit.Id,
                            ChecklistId = checklist.Id,
                            FieldId = field.Id,
                            Fieldname = field.Name,
                            ValueCharacter = value,
                            ValueBinary = field.InputBinary,
                            ValueBinaryType = binaryType
                        });
                    }
                }
            }
        }
        #endregion

        #region Positions
        private void ExecuteOpenPossiblePositionsButtonClicked()
        {
            // ShowOverlay hands the view back, and it is kept here so later openings reuse it.
            openPoPPositionView = ShowOverlay(openPoPPositionView);
        }

        /// <summary>
        /// Removes the positions selected in the grid (the command parameter) from the proof.
        /// </summary>
        private void ExecuteDeletePositionButtonClicked(object e)
        {
            try
            {
                // If the parameter is not an SfDataGrid, this line throws a
                // NullReferenceException, which is caught and logged.
                var selected = (e as SfDataGrid).SelectedItems;
                // Always takes the first remaining item until the selection is empty, so no
                // enumeration is running while the collection changes.
                while (selected.Count > 0)
                {
                    var position = (ProofOfPerformancePositionModel)selected[0];
                    selected.Remove(position);
                    ProofOfPerformancePositions.Remove(position);
                }
                // Renumbers the rest: deleting position 2 of 1, 2, 3 leaves 1, 2.
                ExecuteAutoAssignPositionNumbers();
            }
            catch (Exception ex)
            {
                _logService.WriteLog(ex);
            }
        }

        /// <summary>
        /// Numbers the positions 1..n in their order.
        /// </summary>
        public void ExecuteAutoAssignPositionNumbers()
        {
            // Numbers are stored as text, starting at "1".
            int count = 1;
            foreach (var position in ProofOfPerformancePositions)
            {
                position.PositionNumber = count.ToString();
                count++;
            }
        }

        /// <summary>
        /// Opens the booking of the wage position selected in the grid (the command parameter) on
        /// the wages page; UpdateEditedWage takes the result over on return.
        /// </summary>
        private async Task ExecuteEditWageButtonClicked(object e)
        {
            try
            {
                // Takes the first selected position. Multiple selected rows are not each edited;
                // only this one is.
                var position = (e as SfDataGrid)?.SelectedItems.OfType<ProofOfPerformancePositionModel>().FirstOrDefault();
                // A position with no booking, or no position at all, leaves wage null and shows
                // the alert.
                var wage = position?.WageId > 0 ? await _wageDataService.GetWageById(position.WageId.Value) : null;
                if (wage == null)
                {
                    await _dialogService.ShowAlertAsync("Bitte eine Zeitbuchung auswählen.", "Buchung bearbeiten", "OK");
                    return;
                }
                // Remembered before navigating so UpdateEditedWage can find the position again.
                _wagePositionToEdit = position;
                App.popWageEditing = true;
                navigateToWagesViewModel = true;
                await _navigationService.NavigateToAsync<WagesViewModel>(new WageModel().PrepareWageModel(wage));
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Back from the wages page: the edited booking's amount and texts go into its position
        /// (a booking that was removed takes its position with it), and new bookings of the order
        /// show among the open positions.
        /// </summary>
        public async Task UpdateEditedWage()
        {
            try
            {
                // The flag is cleared first so it is reset even if a later step throws.
                navigateToWagesViewModel = false;
                if (_wagePositionToEdit != null)
                {
                    // WageId has a value here, because a position is remembered only when its
                    // WageId is above 0.
                    var wage = await _wageDataService.GetWageById(_wagePositionToEdit.WageId.Value);
                    // IndexOf matches by reference; if the position was removed in the meantime,
                    // the result is -1 and nothing changes.
                    int index = ProofOfPerformancePositions.IndexOf(_wagePositionToEdit);
                    if (index >= 0)
                    {
                        if (wage == null || !wage.Valid)
                        {
                            ProofOfPerformancePositions.RemoveAt(index);
                            ExecuteAutoAssignPositionNumbers();
                        }
                        else
                        {
                            // The same object is assigned back to its own index; setting an index
                            // on an ObservableCollection raises a Replace notification, and that
                            // refreshes the row.
                            ProofOfPerformancePositions[index] = await PreparePositionFromWage(wage, _wagePositionToEdit);
                        }
                    }
                    _wagePositionToEdit = null;
                }
                // Reloads the open positions so bookings added or removed on the wages page are
                // reflected.
                await LoadPossiblePositions();
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }
        #endregion

        #region Checklists
        private void ExecuteOpenChecklistClicked(object e)
        {
            if (e is ChecklistModel checklist)
            {
                // Toggles the checklist between opened and closed.
                checklist.IsVisible = !checklist.IsVisible;
            }
        }

        /// <summary>
        /// Shows the focused field in the large editor.
        /// </summary>
        private void ExecuteOpenTextEditor(object e)
        {
            if (e is ChecklistFieldModel field)
            {
                ChecklistFieldToEdit = field;
                TextEditorViewIsOpen = true;
                // Sent with this view model as the sender, after the editor has been made visible.
                MessagingCenter.Send(this, "FocusEntry");
            }
        }

        private void ExecuteCloseTextEditor()
        {
            // The unfocus message goes out while the editor is still shown; the editor is hidden
            // afterwards.
            MessagingCenter.Send(this, "UnfocusEntry");
            TextEditorViewIsOpen = false;
        }

        private void ExecuteEmailInputUnfocused(object e)
        {
            if (e is ChecklistFieldModel field)
            {
                // An empty mail field is not flagged; any other text must be accepted by
                // MailAddress.TryCreate.
                field.IsInvalidEmail = !string.IsNullOrEmpty(field.InputMail) && !MailAddress.TryCreate(field.InputMail, out _);
            }
        }

        /// <summary>
        /// A number field keeps digits, a minus sign and the decimal comma only.
        /// </summary>
        private void ExecuteTextEditorNumericInputChange(object e)
        {
            // Applies only to fields that have IsInteger set and already hold text.
            if (e is ChecklistFieldModel field && field.IsInteger && !string.IsNullOrEmpty(field.InputString))
            {
                // "12.5a" becomes "125". "-3,5" is kept as it is, and a minus sign in any
                // position, as in "1-2", also stays.
                var number = new string(field.InputString.Where(c => char.IsDigit(c) || c == '-' || c == ',').ToArray());
                // Writing only when something changed keeps an unchanged string from being set
                // again.
                if (number != field.InputString)
                {
                    field.InputString = number;
                }
            }
        }

        private void ExecuteOpenCalendarButtonClicked(object e)
        {
            if (e is ChecklistFieldModel field)
            {
                // Placeholder text such as "Datum wählen", or any text not in dd.MM.yyyy form,
                // opens the calendar on today.
                CalendarSelectedDate = DateTime.TryParseExact(field.SelectDateButtonName, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date)
                    ? date : DateTime.Today;
                // Set after the date, so the selection above does not count as the choice.
                _dateField = field;
                CalendarViewIsVisible = true;
            }
        }

        /// <summary>
        /// The date chosen in the calendar goes into the field it was opened for.
        /// </summary>
        private void ExecuteCloseCalendarView()
        {
            // When the calendar was not opened from a field, closing it only hides it.
            if (_dateField != null)
            {
                SetDateOfField(_dateField, CalendarSelectedDate.ToString("dd.MM.yyyy"));
                _dateField = null;
            }
            CalendarViewIsVisible = false;
        }

        private void ExecuteCalendarSelectTodayClicked()
        {
            // Selects today and then closes, so today is written into the field.
            CalendarSelectedDate = DateTime.Today;
            ExecuteCloseCalendarView();
        }

        /// <summary>
        /// The "leer" box of a date field: checked clears the date, unchecked sets today. Changes
        /// the view model makes itself are not the person's.
        /// </summary>
        private void ExecuteEvaluateIsEmptyCheckbox(object e)
        {
            // Ignores calls that come from SetDateOfField's own changes, and parameters that are
            // not fields.
            if (_changingDateOfField || !(e is ChecklistFieldModel field))
            {
                return;
            }
            SetDateOfField(field, field.IsDateEmpty ? DateTime.Today.ToString("dd.MM.yyyy") : null);
        }

        private void SetDateOfField(ChecklistFieldModel field, string date)
        {
            // The flag covers both assignments, so neither change notification reaches the
            // checkbox handler.
            _changingDateOfField = true;
            // A null date shows the placeholder and marks the field empty.
            field.SelectDateButtonName = date ?? "Datum wählen";
            field.IsDateEmpty = date == null;
            _changingDateOfField = false;
        }

        private void ExecuteTimeButtonClicked(object e)
        {
            if (e is ChecklistFieldModel field)
            {
                _timeField = field;
                // Button text that is not a time, such as the "Zeit wählen" placeholder, opens the
                // picker on the current time.
                PickerTime = TimeToPicker(field.SelectTimeButtonName);
                TimePickerIsOpen = true;
            }
        }

        /// <summary>
        /// The time chosen in the picker goes into the field it was opened for.
        /// </summary>
        private void ExecuteTimeSelectionPickerClosed()
        {
            // Writes a value only when both parts are non-empty strings.
            if (_timeField != null && PickerTime?.Count == 2 && !string.IsNullOrEmpty(PickerTime[0] as string) && !string.IsNullOrEmpty(PickerTime[1] as string))
            {
                // "07" and "05" become "07:05".
                _timeField.SelectTimeButtonName = PickerTime[0] + ":" + PickerTime[1];
            }
            // Cleared even when nothing was written, so the next close writes nothing unless the
            // picker is opened from a field again.
            _timeField = null;
            TimePickerIsOpen = false;
        }

        /// <summary>
        /// A typed time is written as HH:mm; text that is no time leaves the field without a time.
        /// </summary>
        private void ExecuteTimeEditorUnfocused(object e)
        {
            if (e is ChecklistFieldModel field)
            {
                // "7:5" becomes "07:05". "30" parses as thirty days and fails the under-one-day
                // test, so the field falls back to the placeholder.
                field.SelectTimeButtonName = TimeSpan.TryParse(field.SelectTimeButtonName, out TimeSpan time) && time < TimeSpan.FromDays(1)
                    ? time.ToString(@"hh\:mm") : "Zeit wählen";
            }
        }

        private static ObservableCollection<object> TimeToPicker(string time)
        {
            if (!TimeSpan.TryParse(time, out TimeSpan value))
            {
                value = DateTime.Now.TimeOfDay;
            }
            // Both parts are zero-padded to two digits, so 9:07 gives "09" and "07".
            return new ObservableCollection<object> { value.Hours.ToString("00"), value.Minutes.ToString("00") };
        }
        #endregion

        #region Navigation
        public void OnKeyDown(string key)
        {
            // Only the Escape key is handled.
            if (key == "Escape")
            {
                CloseDetailViews();
            }
        }

        /// <summary>
        /// Closes an open editor, calendar, time picker or overlay; returns whether one was open.
        /// </summary>
        public bool CloseDetailViews()
        {
            // OverlayIsVisible comes from the base class and also covers the open-positions
            // overlay.
            bool open = TextEditorViewIsOpen || CalendarViewIsVisible || TimePickerIsOpen || OverlayIsVisible;
            if (open)
            {
                TextEditorViewIsOpen = false;
                CalendarViewIsVisible = false;
                TimePickerIsOpen = false;
                // Clearing the remembered fields means any date or time chosen but not confirmed
                // is dropped.
                _dateField = null;
                _timeField = null;
                ClearOverlay();
            }
            return open;
        }

        /// <summary>
        /// Back to the list of proofs, which loads them again.
        /// </summary>
        public override async Task BackButtonPressed()
        {
            // Navigates forward to the list page instead of popping this page; nothing that is
            // still unsaved gets written.
            await _navigationService.NavigateToAsync<ProofOfPerformanceViewModel>();
        }
        #endregion
    }
}
