/*
 * Runs the edit-docu screen. InitializeAsync builds the Docu entity `_docu` from the navigation
 * data: it loads an existing docu or creates a new one for an order, a parent docu or a proof of
 * performance. It then copies the entity's fields into DocuToEdit, fills the pickers from local
 * database tables, loads the data that depends on the docu type, and stores a JSON snapshot of
 * what the screen holds. SaveAsync reads the HTML out of the rich text editors, which it finds by
 * name inside the tab view. It writes the screen values back onto `_docu`, saves the docu and its
 * attribute, member and checklist assignments, takes a new snapshot and calls the sync service.
 * The tab view reference `_editDocuTabView` is shared by these steps. Until DocuTypeChanged,
 * SaveAsync or InsertTextBlockAsync sets it, editor reads return null and the checklist web view
 * is not fed. Leaving the screen compares a fresh snapshot with the saved one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json;
using NortaTro.ContentViews;
using NortaTro.Data.Entities;
using NortaTro.Helpers;
using NortaTro.Models;
using NortaTro.Services;
using NortaTro.Services.Data;
using NortaTro.Services.Database;
using NortaTro.Services.Dialog;
using NortaTro.Services.HttpRequest;
using NortaTro.Services.Message;
using NortaTro.Views;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;
using Syncfusion.XForms.TabView;
using Telerik.XamarinForms.RichTextEditor;
using Xamarin.Forms;

namespace NortaTro.ViewModels
{
    /// <summary>
    /// Edits a documentation (EditDocuView): main data, state, attributes, texts with text blocks,
    /// footer, members and the checklists of its type. Reached with a DocuModel (Id &gt; 0: that
    /// docu; Id 0: a new one for its order, below ParentId for a sub-docu) or with a
    /// ProofOfPerformanceModel (a new docu for the proof's order, linked to the proof).
    /// </summary>
    public class EditDocuViewModel : ViewModelBase
    {
        #region VARIABLES
        private readonly DocuDataService _docuDataService;
        private readonly OrderDataService _orderDataService;
        private readonly ComObjectDataService _comObjectDataService;
        private readonly SyncDataService _syncDataService;
        private readonly IDbService _dbService;

        /// <summary>
        /// The entity that is actually saved. Its ids, Garrilix ids and values the screen does not
        /// show are kept here, while DocuToEdit only carries the editable fields.
        /// </summary>
        private Docu _docu = new Docu();
        /// <summary>
        /// Set only when the navigation data is a proof of performance. In that case each
        /// successful save also links the docu to that proof.
        /// </summary>
        private ProofOfPerformanceModel _proofOfPerformance;
        /// <summary>
        /// Null until DocuTypeChanged, SaveAsync or InsertTextBlockAsync provides a tab view. While
        /// it is null, FindEditor and ShowChecklistsAsync find nothing.
        /// </summary>
        private SfTabView _editDocuTabView;
        /// <summary>
        /// JSON snapshot from GetEditStateAsync, taken after loading and after each successful
        /// save. It stays null if InitializeAsync fails before reaching the snapshot, and then
        /// leaving never asks.
        /// </summary>
        private string _savedState;
        /// <summary>
        /// True while InitializeAsync runs. It keeps the SelectedDocuType setter from starting its
        /// own unawaited LoadDocuTypeDataAsync, because InitializeAsync awaits that load itself
        /// once the attributes and members are in place.
        /// </summary>
        private bool _isInitializing;

        /// <summary>
        /// These hold what ShowOverlay returns, so the same field is passed back to it the next
        /// time the overlay opens.
        /// </summary>
        private AddDocuAddressFromOrderMemberView _addDocuAddressFromOrderMemberView;
        private SelectAddressView _selectAddressView;
        #endregion

        #region CONSTRUCTOR
        public EditDocuViewModel(IDialogService dialogService, INavigationService navigationService, IHttpRequestService httpRequestService, IMessageService messageService, LogService logService,
            DocuDataService docuDataService, OrderDataService orderDataService, ComObjectDataService comObjectDataService, SyncDataService syncDataService, IDbService dbService)
            : base(dialogService, navigationService, httpRequestService, messageService, logService)
        {
            _docuDataService = docuDataService;
            _orderDataService = orderDataService;
            _comObjectDataService = comObjectDataService;
            _syncDataService = syncDataService;
            _dbService = dbService;
        }
        #endregion

        #region COMMANDS
        /// <summary>
        /// Each command property creates a new Command on every read. Both save commands take the
        /// tab view as parameter; the second one only navigates back after a save that got through
        /// every step.
        /// </summary>
        public ICommand EditDocuSaveCommand => new Command(async (obj) => await SaveAsync(obj as SfTabView, false));
        public ICommand EditDocuSaveAndGoBackCommand => new Command(async (obj) => await SaveAsync(obj as SfTabView, true));
        public ICommand OpenSelectTextBlockView => new Command(() => SelectTextBlockViewIsVisible = true);
        public ICommand CloseSelectTextBlockView => new Command(() => SelectTextBlockViewIsVisible = false);
        public ICommand InsertTextBlockButtonClicked => new Command(async (obj) => await InsertTextBlockAsync(obj as Grid));
        public ICommand AddFromOrderMembersButtonClickedCommand => new Command(async () => await ShowOrderMembersAsync());
        /// <summary>
        /// The tapped item is cast to MemberModel. A null result is passed on and then filtered out
        /// in AddDocuAddressesAsync.
        /// </summary>
        public ICommand AddDocuAddressCommand => new Command(async (obj) => await AddDocuAddressesAsync(new[] { (obj as ItemTappedEventArgs)?.ItemData as MemberModel }));
        /// <summary>
        /// Adds every member listed in the overlay; addresses the docu already has are skipped
        /// there.
        /// </summary>
        public ICommand AddAllDocuAddressButtonClickedCommand => new Command(async () => await AddDocuAddressesAsync(OrderMembers));
        public ICommand EditDocuAddressAssignCommand => new Command(async (obj) => await EditDocuAddressAssignAsync((obj as ItemTappedEventArgs)?.ItemData as DocuAddressAssignModel));
        /// <summary>
        /// The parameter is the list view's selection list, which RemoveDocuAddresses empties after
        /// removing the items.
        /// </summary>
        public ICommand RemoveDocuAddressToEditCommand => new Command((obj) => RemoveDocuAddresses(obj as IList));
        public ICommand SelectAddressButtonClicked => new Command(() => _selectAddressView = ShowOverlay(_selectAddressView));
        public ICommand SearchAddress => new Command(async () => await SearchAddressAsync());
        public ICommand SetAddressButtonClicked => new Command(async () => await AddSelectedAddressAsync());
        #endregion

        #region PROPERTIES
        private string _title;
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        private int _selectedEditDocuTabIndex;
        public int SelectedEditDocuTabIndex
        {
            get => _selectedEditDocuTabIndex;
            set => SetProperty(ref _selectedEditDocuTabIndex, value);
        }

        /// <summary>
        /// The docu as edited on the screen; its plain ids are local ids.
        /// </summary>
        private DocuModel _docuToEdit = new DocuModel();
        public DocuModel DocuToEdit
        {
            get => _docuToEdit;
            set => SetProperty(ref _docuToEdit, value);
        }

        /// <summary>
        /// The parent of a sub-docu.
        /// </summary>
        private DocuModel _selectedDocu;
        /// <summary>
        /// IsSubDocu is only raised when SetProperty reports that the value changed.
        /// </summary>
        public DocuModel SelectedDocu
        {
            get => _selectedDocu;
            set
            {
                if (SetProperty(ref _selectedDocu, value))
                    OnPropertyChanged(nameof(IsSubDocu));
            }
        }

        /// <summary>
        /// Decides which docu types are offered (the SubDocu or the MainDocu flag) and which title
        /// a new docu gets.
        /// </summary>
        public bool IsSubDocu => SelectedDocu != null;

        private ObservableCollection<DocuTypeModel> _docuTypes = new ObservableCollection<DocuTypeModel>();
        public ObservableCollection<DocuTypeModel> DocuTypes
        {
            get => _docuTypes;
            set => SetProperty(ref _docuTypes, value);
        }

        private DocuTypeModel _selectedDocuType;
        public DocuTypeModel SelectedDocuType
        {
            get => _selectedDocuType;
            set
            {
                // A changed type always refreshes the save button state. Outside initialization it
                // also starts a type reload without awaiting it; any errors are logged inside
                // LoadDocuTypeDataAsync.
                if (SetProperty(ref _selectedDocuType, value))
                {
                    OnPropertyChanged(nameof(IsDocuSaveButtonEnabled));
                    if (!_isInitializing)
                        _ = LoadDocuTypeDataAsync();
                }
            }
        }

        private List<DocuState> _docuStates = new List<DocuState>();
        public List<DocuState> DocuStates
        {
            get => _docuStates;
            set => SetProperty(ref _docuStates, value);
        }

        private DocuState _selectedDocuState;
        public DocuState SelectedDocuState
        {
            get => _selectedDocuState;
            set => SetProperty(ref _selectedDocuState, value);
        }

        private List<Staff> _staffs = new List<Staff>();
        public List<Staff> Staffs
        {
            get => _staffs;
            set => SetProperty(ref _staffs, value);
        }

        private Staff _selectedStaff;
        public Staff SelectedStaff
        {
            get => _selectedStaff;
            set => SetProperty(ref _selectedStaff, value);
        }

        private ObservableCollection<DocuAttribute> _docuAttributes = new ObservableCollection<DocuAttribute>();
        public ObservableCollection<DocuAttribute> DocuAttributes
        {
            get => _docuAttributes;
            set => SetProperty(ref _docuAttributes, value);
        }

        /// <summary>
        /// The chosen attributes; the token combo box sets a new collection on each change.
        /// </summary>
        private object _selectedDocuAttributes = new ObservableCollection<object>();
        /// <summary>
        /// Kept as object because of the combo box. SaveAsync and GetEditStateAsync cast it to
        /// IEnumerable and only use its DocuAttribute items.
        /// </summary>
        public object SelectedDocuAttributes
        {
            get => _selectedDocuAttributes;
            set => SetProperty(ref _selectedDocuAttributes, value);
        }

        private RichTextSource _docuTextSource;
        public RichTextSource DocuTextSource
        {
            get => _docuTextSource;
            set => SetProperty(ref _docuTextSource, value);
        }

        private RichTextSource _docuFooterTextSource;
        public RichTextSource DocuFooterTextSource
        {
            get => _docuFooterTextSource;
            set => SetProperty(ref _docuFooterTextSource, value);
        }

        private ObservableCollection<DocuAddressAssignModel> _docuAddresses = new ObservableCollection<DocuAddressAssignModel>();
        public ObservableCollection<DocuAddressAssignModel> DocuAddresses
        {
            get => _docuAddresses;
            set => SetProperty(ref _docuAddresses, value);
        }

        private ObservableCollection<MemberModel> _orderMembers = new ObservableCollection<MemberModel>();
        public ObservableCollection<MemberModel> OrderMembers
        {
            get => _orderMembers;
            set => SetProperty(ref _orderMembers, value);
        }

        /// <summary>
        /// Only checklists with non-empty Html end up here. Their fields carry the answers that
        /// SaveAsync stores and that the snapshot compares.
        /// </summary>
        private List<ChecklistModel> _checklistsForHTML = new List<ChecklistModel>();
        public List<ChecklistModel> ChecklistsForHTML
        {
            get => _checklistsForHTML;
            set => SetProperty(ref _checklistsForHTML, value);
        }

        private List<TextBlockGroup> _textBlockGroups = new List<TextBlockGroup>();
        public List<TextBlockGroup> TextBlockGroups
        {
            get => _textBlockGroups;
            set => SetProperty(ref _textBlockGroups, value);
        }

        private TextBlockGroup _selectedTextBlockGroup;
        public TextBlockGroup SelectedTextBlockGroup
        {
            get => _selectedTextBlockGroup;
            set
            {
                // Choosing another group reloads its text blocks without awaiting, and
                // LoadTextBlocksAsync logs its own errors. Selecting the first group in
                // LoadDocuTypeDataAsync goes through this setter too.
                if (SetProperty(ref _selectedTextBlockGroup, value))
                    _ = LoadTextBlocksAsync();
            }
        }

        private List<TextBlock> _textBlocks = new List<TextBlock>();
        public List<TextBlock> TextBlocks
        {
            get => _textBlocks;
            set => SetProperty(ref _textBlocks, value);
        }

        private TextBlock _selectedTextBlock;
        public TextBlock SelectedTextBlock
        {
            get => _selectedTextBlock;
            set => SetProperty(ref _selectedTextBlock, value);
        }

        private bool _selectTextBlockViewIsVisible;
        public bool SelectTextBlockViewIsVisible
        {
            get => _selectTextBlockViewIsVisible;
            set => SetProperty(ref _selectTextBlockViewIsVisible, value);
        }

        private bool _isSaving;
        /// <summary>
        /// Computed, so the code raises it by hand whenever `_isSaving` or the type changes. With
        /// no type selected, or while saving, it is false.
        /// </summary>
        public bool IsDocuSaveButtonEnabled => SelectedDocuType != null && !_isSaving;

        // Address search of the "aus Adressstamm" overlay (SelectAddressView)
        private string _searchedAddressText;
        public string SearchedAddressText
        {
            get => _searchedAddressText;
            set => SetProperty(ref _searchedAddressText, value);
        }

        private string _searchInfoString;
        public string SearchInfoString
        {
            get => _searchInfoString;
            set => SetProperty(ref _searchInfoString, value);
        }

        private List<ReducedAddressModel> _addresses = new List<ReducedAddressModel>();
        public List<ReducedAddressModel> Addresses
        {
            get => _addresses;
            set => SetProperty(ref _addresses, value);
        }

        private ReducedAddressModel _selectedAddress;
        public ReducedAddressModel SelectedAddress
        {
            get => _selectedAddress;
            set => SetProperty(ref _selectedAddress, value);
        }
        #endregion

        #region INITIALIZE
        /// <summary>
        /// IsBusy and `_isInitializing` cover the whole load. Any exception is logged and skips the
        /// remaining steps, but the finally block still resets both flags.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            IsBusy = true;
            _isInitializing = true;
            try
            {
                // Any other kind of navigation data leaves both values null, which leads to a new
                // docu without order or parent.
                var docuModel = navigationData as DocuModel;
                _proofOfPerformance = navigationData as ProofOfPerformanceModel;

                if (docuModel != null && docuModel.Id > 0)
                {
                    // An id that is not found falls back to an empty Docu, without the defaults
                    // that the new-docu branch sets.
                    _docu = await _docuDataService.GetDocuById(docuModel.Id) ?? new Docu();
                }
                else
                {
                    _docu = new Docu
                    {
                        ClientId = _clientId,
                        DocuDate = DateTime.Today,
                        Valid = true,
                        Visible = true,
                    };
                    // A DocuModel with Id 0 brings the order and the parent, each as local id and
                    // as Garrilix id.
                    if (docuModel != null)
                    {
                        _docu.OrderId = docuModel.OrderId;
                        _docu.GarrilixOrderId = docuModel.GarrilixOrderId;
                        _docu.ParentId = docuModel.ParentId;
                        _docu.GarrilixParentId = docuModel.GarrilixParentId;
                    }
                    else if (_proofOfPerformance != null)
                    {
                        _docu.OrderId = _proofOfPerformance.OrderId;
                        _docu.GarrilixOrderId = _proofOfPerformance.GarrilixOrderId;
                        _docu.Subject = _proofOfPerformance.Subject;
                    }
                }

                // This has to come before the type filter and SetTitle, because both read
                // IsSubDocu, which depends on this parent.
                SelectedDocu = _docu.ParentId.HasValue ? await _docuDataService.GetDocuModelById(_docu.ParentId.Value) : null;
                // A docu whose date was never set (the DateTime default) shows today's date on the
                // screen.
                DocuToEdit = new DocuModel
                {
                    Id = _docu.Id,
                    Number = _docu.Number,
                    DocuDate = _docu.DocuDate == default ? DateTime.Today : _docu.DocuDate,
                    Subject = _docu.Subject,
                    Info = _docu.Info,
                    Location = _docu.Location,
                    Prio = _docu.Prio,
                    NewPage = _docu.NewPage,
                    Valid = _docu.Valid,
                    Visible = _docu.Visible,
                };
                SetTitle();

                List<DocuType> docuTypes = await _dbService.GetDbTable<DocuType>();
                // Because `&&` binds tighter than `||`, a type is listed if it is valid, not
                // deleted and matches the sub or main flag, or if it is the type a saved docu
                // already has. For example, a saved docu of deleted type 7 still lists type 7. The
                // list is sorted by Sort, then by Name.
                DocuTypes = new ObservableCollection<DocuTypeModel>(docuTypes
                    .Where(i => i.Valid && !i.Deleted && (IsSubDocu ? i.SubDocu : i.MainDocu) || i.Id == _docu.DocuTypeId && _docu.Id > 0)
                    .OrderBy(i => i.Sort).ThenBy(i => i.Name)
                    .Select(i => new DocuTypeModel().ConvertFromEntity(i)));
                // The docu's own type is selected, otherwise the first type in the list. If the
                // list is empty the selection is null, and saving stays disabled.
                SelectedDocuType = DocuTypes.FirstOrDefault(i => i.Id == _docu.DocuTypeId) ?? DocuTypes.FirstOrDefault();

                // As with the types, the docu's current state stays in the list even if it is no
                // longer valid. A docu without a state leaves the selection null.
                DocuStates = (await _dbService.GetDbTable<DocuState>()).Where(i => i.Valid && !i.Deleted || i.Id == _docu.DocuStateId).ToList();
                SelectedDocuState = DocuStates.FirstOrDefault(i => i.Id == _docu.DocuStateId);

                Staffs = (await _dbService.GetDbTable<Staff>()).Where(i => i.Valid && !i.Deleted || i.Id == _docu.StaffId).ToList();
                // A saved staff id selects that staff member. Without one, the staff whose
                // Garrilix id equals `_garrilixStaffId` is preselected.
                SelectedStaff = Staffs.FirstOrDefault(i => _docu.StaffId.HasValue ? i.Id == _docu.StaffId : i.GarrilixId == _garrilixStaffId);

                // Only valid, non-deleted attributes are offered. An assigned attribute outside
                // that set appears neither in the list nor in the selection.
                List<DocuAttribute> docuAttributes = (await _dbService.GetDbTable<DocuAttribute>()).Where(i => i.Valid && !i.Deleted).ToList();
                DocuAttributes = new ObservableCollection<DocuAttribute>(docuAttributes);
                List<DocuAttributeAssign> attributeAssigns = _docu.Id > 0 ? await _docuDataService.GetDocuAttributeAssignsByDocuIdAsync(_docu.Id) : new List<DocuAttributeAssign>();
                // The selection is built from the same docuAttributes objects as the list, so its
                // items are the very instances shown.
                SelectedDocuAttributes = new ObservableCollection<object>(docuAttributes.Where(a => attributeAssigns.Any(i => i.DocuAttributeId == a.Id)));

                // Members are read by the docu's local id. A new docu starts with none.
                DocuAddresses = new ObservableCollection<DocuAddressAssignModel>(_docu.Id > 0
                    ? await _docuDataService.GetDocuAddressAssignsByDocuLocalIdAsync(_docu.Id)
                    : new List<DocuAddressAssignModel>());

                // Awaited here while `_isInitializing` is still true. That makes it the only type
                // load during initialization.
                await LoadDocuTypeDataAsync();

                DocuTextSource = RichTextSource.FromString(_docu.Text);
                DocuFooterTextSource = RichTextSource.FromString(_docu.FooterText);

                // The baseline for AskForAbortEditing. It contains the editors' HTML only if a tab
                // view is already known at this point.
                _savedState = await GetEditStateAsync();
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
            finally
            {
                _isInitializing = false;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Called again after saving, so a new docu's title switches to the number-based one once
        /// it has an id.
        /// </summary>
        private void SetTitle()
        {
            if (_docu.Id > 0)
                Title = $"Dokumentation {_docu.Number} bearbeiten";
            else
                Title = IsSubDocu ? "Neuer untergeordneter Eintrag" : "Neue Dokumentation";
        }

        /// <summary>
        /// What belongs to the docu type: its text block groups and its checklists; a new docu
        /// without texts gets the type's default header text block as text and its footer text
        /// block as footer.
        /// </summary>
        private async Task LoadDocuTypeDataAsync()
        {
            try
            {
                // Taken once, so that the whole run uses one type even if the selection changes
                // during an await.
                DocuTypeModel docuType = SelectedDocuType;
                if (docuType == null)
                    return;

                // Groups are linked to the type through Garrilix ids, both for the type and for
                // the group.
                List<DocuTypeTextBlockGroupAssign> groupAssigns = await _docuDataService.GetTextBlockGroupAssigns();
                TextBlockGroups = (await _dbService.GetDbTable<TextBlockGroup>())
                    .Where(g => g.Valid && !g.Deleted && groupAssigns.Any(i => i.DocuTypeId == docuType.GarrilixId && i.TextBlockGroupId == g.GarrilixId))
                    .OrderBy(g => g.Name).ToList();
                SelectedTextBlockGroup = TextBlockGroups.FirstOrDefault();

                // The type's HTML checklists with this docu's answers (a field without one shows its
                // default value), for the "Zusatz" tab.
                List<DocuTypeChecklistAssign> checklistAssigns = await _docuDataService.GetAllDocuTypeChecklistAssigns();
                List<ChecklistField> fields = await _dbService.GetDbTable<ChecklistField>();
                // A new docu has no answers, so each of its fields shows its default value.
                List<DocuChecklistAssign> answers = _docu.Id > 0 ? await _docuDataService.GetDocuChecklistAssigns(_docu.Id) : new List<DocuChecklistAssign>();
                ChecklistsForHTML = (await _dbService.GetDbTable<Checklist>())
                    .Where(c => c.Valid && !c.Deleted && checklistAssigns.Any(i => i.DocuTypeGarrilixId == docuType.GarrilixId && i.ChecklistGarrilixId == c.GarrilixId))
                    .Select(c => ChecklistModel.ConvertFromEntity(c, fields.Where(f => f.ChecklistId == c.GarrilixId)))
                    .Where(c => !string.IsNullOrEmpty(c.Html)).ToList();
                foreach (var checklist in ChecklistsForHTML)
                    foreach (var field in checklist.ChecklistFields)
                    {
                        // The checklist's and field's Id values are compared with the answer's
                        // Garrilix columns. When there is no answer, the default value is used and
                        // the binary value is null.
                        var answer = answers.FirstOrDefault(i => i.ChecklistGarrilixId == checklist.Id && i.FieldGarrilixId == field.Id);
                        field.SetValue(answer != null ? answer.ValueCharacter : field.DefaultValue, answer?.ValueBinary);
                    }
                // Does nothing until the tab view is known. In that case the checklists are only
                // held here.
                await ShowChecklistsAsync();

                // Only for a new docu: an empty text or footer is filled from the type's header or
                // footer text block, looked up by Garrilix id. A missing block gives null through
                // TextToHtml.
                if (_docu.Id == 0)
                {
                    if (string.IsNullOrEmpty(_docu.Text) && docuType.HeaderTextBlockId.HasValue)
                        DocuTextSource = RichTextSource.FromString(TextToHtml((await _dbService.GetItemByGarrilixIdAsync<TextBlock>(docuType.HeaderTextBlockId.Value))?.Text));
                    if (string.IsNullOrEmpty(_docu.FooterText) && docuType.FooterTextBlockId.HasValue)
                        DocuFooterTextSource = RichTextSource.FromString(TextToHtml((await _dbService.GetItemByGarrilixIdAsync<TextBlock>(docuType.FooterTextBlockId.Value))?.Text));
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        private async Task LoadTextBlocksAsync()
        {
            try
            {
                TextBlockGroup group = SelectedTextBlockGroup;
                // Blocks are matched on the group's Garrilix id and sorted by name. Without a
                // group the list is empty, and the selection becomes null.
                TextBlocks = group == null ? new List<TextBlock>() : (await _dbService.GetDbTable<TextBlock>())
                    .Where(i => i.Valid && !i.Deleted && i.GarrilixTextBlockGroupId == group.GarrilixId)
                    .OrderBy(i => i.Name).ToList();
                SelectedTextBlock = TextBlocks.FirstOrDefault();
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Called by the main tab when the docu type picker changes; keeps the tab view for reading
        /// the text editors.
        /// </summary>
        public void DocuTypeChanged(SfTabView editDocuTabView)
        {
            // Only stores the tab view. The reload for the new type is started by the
            // SelectedDocuType setter.
            _editDocuTabView = editDocuTabView;
        }

        /// <summary>
        /// Hands the checklists to the checklist tab's web view.
        /// </summary>
        private async Task ShowChecklistsAsync()
        {
            // Takes the first tab whose content is a ChecklistWebViewView. Nothing happens if
            // there is no tab view, no such tab, or a different BindingContext.
            var checklistView = _editDocuTabView?.Items.Select(i => i.Content).OfType<ChecklistWebViewView>().FirstOrDefault();
            if (checklistView?.BindingContext is ChecklistWebViewViewModel checklistViewModel)
            {
                checklistViewModel.ChecklistsForHTML = ChecklistsForHTML;
                await checklistViewModel.InitializeHtmlView();
            }
        }
        #endregion

        #region SAVE
        private async Task SaveAsync(SfTabView editDocuTabView, bool goBack)
        {
            // Needs a type and blocks a second save while one is still running, for example after
            // a double tap.
            if (SelectedDocuType == null || _isSaving)
                return;

            _isSaving = true;
            OnPropertyChanged(nameof(IsDocuSaveButtonEnabled));
            IsBusy = true;
            try
            {
                if (editDocuTabView != null)
                    _editDocuTabView = editDocuTabView;

                // Each read returns null if the editor cannot be found. In that case the entity
                // keeps its stored text or footer.
                string text = await GetEditorHtmlAsync("rteText");
                string footerText = await GetEditorHtmlAsync("rteFooterText");
                if (text != null)
                    DocuTextSource = RichTextSource.FromString(text);
                if (footerText != null)
                    DocuFooterTextSource = RichTextSource.FromString(footerText);

                _docu.Subject = DocuToEdit.Subject;
                _docu.Info = DocuToEdit.Info;
                _docu.Location = DocuToEdit.Location;
                _docu.Prio = DocuToEdit.Prio;
                _docu.DocuDate = DocuToEdit.DocuDate;
                _docu.NewPage = DocuToEdit.NewPage;
                _docu.Valid = DocuToEdit.Valid;
                _docu.Text = text ?? _docu.Text;
                _docu.FooterText = footerText ?? _docu.FooterText;
                // Each reference is stored both as local id and as Garrilix id. An empty state or
                // staff selection clears both ids.
                _docu.DocuTypeId = SelectedDocuType.Id;
                _docu.GarrilixDocuTypeId = SelectedDocuType.GarrilixId;
                _docu.DocuStateId = SelectedDocuState?.Id;
                _docu.GarrilixDocuStateId = SelectedDocuState?.GarrilixId;
                _docu.StaffId = SelectedStaff?.Id;
                _docu.GarrilixStaffId = SelectedStaff?.GarrilixId;

                // Taken before SaveDocu runs. The Id and Number of `_docu` are copied into the
                // screen model only after saving.
                bool isNew = _docu.Id == 0;
                // A return value of 0 counts as failure: the user sees an alert, no assignments
                // are saved, and `_savedState` stays unchanged, so leaving still warns.
                if (await _docuDataService.SaveDocu(_docu) == 0)
                {
                    await _dialogService.ShowAlertAsync("Die Dokumentation konnte nicht gespeichert werden.", "Fehler", "OK");
                    return;
                }

                var selectedAttributes = (SelectedDocuAttributes as IEnumerable)?.OfType<DocuAttribute>().ToList() ?? new List<DocuAttribute>();
                await _docuDataService.SaveDocuAttributeAssigns(_docu, selectedAttributes);
                await _docuDataService.SaveDocuAddressAssigns(_docu, DocuAddresses.ToList());
                await _docuDataService.SaveDocuChecklistAssigns(_docu, ChecklistsForHTML);
                // Runs after every successful save of a docu opened from a proof of performance,
                // not only the first one.
                if (_proofOfPerformance != null)
                    await _docuDataService.AssignDocuToProofOfPerformance(_docu, _proofOfPerformance.Id, _proofOfPerformance.GarrilixId);

                // Only a docu that existed before goes through LocalActivityStateHelper; a newly
                // created one skips this step.
                if (!isNew)
                    await LocalActivityStateHelper<Docu>.SetActivityAndMailStateExpiredIfUpToDate(_docu);

                // Id and Number are changed in place, which bypasses SetProperty, so the change
                // notice for DocuToEdit is raised by hand.
                DocuToEdit.Id = _docu.Id;
                DocuToEdit.Number = _docu.Number;
                OnPropertyChanged(nameof(DocuToEdit));
                SetTitle();
                // The saved state becomes the new baseline, so leaving right after a save does not
                // ask.
                _savedState = await GetEditStateAsync();

                // Awaited before navigating back, so going back waits for the sync call to finish.
                await _syncDataService.SyncToGarrilixMobile();

                if (goBack)
                    await _navigationService.GoBackAsync();
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
            finally
            {
                _isSaving = false;
                OnPropertyChanged(nameof(IsDocuSaveButtonEnabled));
                IsBusy = false;
            }
        }

        /// <summary>
        /// The HTML of the named rich text editor in the tabs of the edit page; null when the page
        /// is not known.
        /// </summary>
        private async Task<string> GetEditorHtmlAsync(string editorName)
        {
            RadRichTextEditor editor = FindEditor(editorName);
            return editor == null ? null : await editor.GetHtmlAsync();
        }

        private RadRichTextEditor FindEditor(string editorName)
        {
            // Looks in each tab's content by name, skips content that is not an Element, and
            // returns the first editor found.
            return _editDocuTabView?.Items
                .Select(i => (i.Content as Element)?.FindByName<RadRichTextEditor>(editorName))
                .FirstOrDefault(i => i != null);
        }

        /// <summary>
        /// Turns plain text into one paragraph per line, with each line HTML-encoded. For example,
        /// "A\r\nB&lt;C" becomes "&lt;p&gt;A&lt;/p&gt;&lt;p&gt;B&amp;lt;C&lt;/p&gt;". An empty line
        /// gives "&lt;p&gt;&lt;/p&gt;", and null or empty text gives null.
        /// </summary>
        private static string TextToHtml(string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;
            return string.Concat(text.Replace("\r", "").Split('\n').Select(line => "<p>" + WebUtility.HtmlEncode(line) + "</p>"));
        }
        #endregion

        #region TEXT BLOCKS
        /// <summary>
        /// Appends the chosen text block to the text of the open tab: the footer on the footer tab,
        /// else the text.
        /// </summary>
        private async Task InsertTextBlockAsync(Grid editGrid)
        {
            try
            {
                // With no block selected, nothing happens and the picker stays open.
                if (SelectedTextBlock == null)
                    return;

                // The command passes the page's grid, and its first SfTabView becomes the current
                // tab view.
                SfTabView tabView = editGrid?.Children.OfType<SfTabView>().FirstOrDefault();
                if (tabView != null)
                    _editDocuTabView = tabView;

                // The footer is chosen only when the selected tab shows an EditDocuFooterTextView.
                // No tab view, or an index out of range, means the main text.
                bool footer = _editDocuTabView != null
                    && _editDocuTabView.SelectedIndex >= 0 && _editDocuTabView.SelectedIndex < _editDocuTabView.Items.Count
                    && _editDocuTabView.Items[_editDocuTabView.SelectedIndex].Content is EditDocuFooterTextView;

                // Uses the live editor HTML, or the entity's stored text when the editor cannot be
                // reached. For example, "<p>x</p>" plus a block "y" gives "<p>x</p><p>y</p>".
                string html = await GetEditorHtmlAsync(footer ? "rteFooterText" : "rteText") ?? (footer ? _docu.FooterText : _docu.Text);
                // A block with empty text adds null, and string concatenation then leaves the HTML
                // unchanged.
                html = (html ?? string.Empty) + TextToHtml(SelectedTextBlock.Text);

                if (footer)
                    DocuFooterTextSource = RichTextSource.FromString(html);
                else
                    DocuTextSource = RichTextSource.FromString(html);

                SelectTextBlockViewIsVisible = false;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }
        #endregion

        #region MEMBERS
        private async Task ShowOrderMembersAsync()
        {
            try
            {
                // Members are read by the docu's Garrilix order id.
                OrderMembers = new ObservableCollection<MemberModel>(await _orderDataService.GetOrderMembersAsync(_docu.GarrilixOrderId));
                _addDocuAddressFromOrderMemberView = ShowOverlay(_addDocuAddressFromOrderMemberView);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// Takes order members over as members of the docu; an address the docu has already is
        /// not added twice.
        /// </summary>
        private async Task AddDocuAddressesAsync(IEnumerable<MemberModel> members)
        {
            try
            {
                // The communication types are loaded once per call and shared by every member
                // added. A null result is treated as an empty list.
                List<ComType> comTypes = await _comObjectDataService.GetAllComTypesAsync() ?? new List<ComType>();
                List<SysComType> sysComTypes = await _comObjectDataService.GetAllSysComTypesAsync() ?? new List<SysComType>();

                // Works on a null-free copy. The duplicate check also covers members added earlier
                // in the same batch, because DocuAddresses grows inside the loop: two members with
                // address 12 add only the first one.
                foreach (MemberModel member in members.Where(m => m != null).ToList())
                {
                    if (DocuAddresses.Any(i => i.GarrilixAddressId == member.GarrilixAddressId))
                        continue;

                    // DocuId and GarrilixDocuId are those of `_docu` at the moment the member is
                    // added.
                    var docuAddress = new DocuAddressAssignModel
                    {
                        ClientId = _clientId,
                        DocuId = _docu.Id,
                        GarrilixDocuId = _docu.GarrilixId,
                        AddressId = member.AddressId,
                        GarrilixAddressId = member.GarrilixAddressId,
                        Name = member.Name,
                        MemberType = member.MemberType,
                        MemberTypeId = member.MemberType?.GarrilixId,
                        MemberFunction = member.MemberFunction,
                        Description = member.Description,
                        Info = member.Info,
                        EmailList = member.EmailList,
                        GarrilixStaffId = _garrilixStaffId,
                    };
                    // The communication objects are loaded first; the phone and mail collections
                    // and the preferred objects are then set up from them, in this order.
                    await docuAddress.GetComObjects(_comObjectDataService, comTypes, sysComTypes);
                    await docuAddress.RefreshPhoneAndMailComTypeCollections(sysComTypes);
                    docuAddress.SetPreferedComObjects();
                    DocuAddresses.Add(docuAddress);
                }

                // Clears the overlay after the loop, even when every member was a duplicate. The
                // call is skipped if an exception is thrown first.
                ClearOverlay();
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        /// <summary>
        /// A tap on a member edits its function.
        /// </summary>
        private async Task EditDocuAddressAssignAsync(DocuAddressAssignModel docuAddress)
        {
            if (docuAddress == null)
                return;

            string memberFunction = await _dialogService.ShowPromptDialog(docuAddress.Name, "Funktion", Keyboard.Text, "OK", ChoiceDialogCancelButton, "Funktion", -1, docuAddress.MemberFunction ?? string.Empty);
            // A null result leaves the function unchanged. Any other string, including an empty
            // one, replaces it.
            if (memberFunction != null)
                docuAddress.MemberFunction = memberFunction;
        }

        private void RemoveDocuAddresses(IList selectedItems)
        {
            if (selectedItems == null)
                return;

            // The selection is copied first, so removing items cannot disturb the enumeration if
            // the removals also change the selection list.
            foreach (DocuAddressAssignModel docuAddress in selectedItems.OfType<DocuAddressAssignModel>().ToList())
            {
                DocuAddresses.Remove(docuAddress);
            }
            selectedItems.Clear();
        }

        private async Task SearchAddressAsync()
        {
            Addresses = await _comObjectDataService.SearchAddressesAsync(SearchedAddressText, false);
            // Shows the number of hits, for example "3 Adressen gefunden".
            SearchInfoString = $"{Addresses.Count} Adressen gefunden";
        }

        private async Task AddSelectedAddressAsync()
        {
            ReducedAddressModel address = SelectedAddress;
            if (address == null)
                return;

            // The Id of the search hit is used as a Garrilix id. The local address supplies the
            // local id, or 0 if it is not found.
            Address entity = await _dbService.GetItemByGarrilixIdAsync<Address>(address.Id);
            await AddDocuAddressesAsync(new[] { new MemberModel
            {
                // Joins Name1 and Name2 with a space and skips blank parts: "North" and "Works"
                // give "North Works", "North" and "" give "North".
                Name = string.Join(" ", new[] { address.Name1, address.Name2 }.Where(i => !string.IsNullOrWhiteSpace(i))),
                AddressId = entity?.Id ?? 0,
                GarrilixAddressId = address.Id,
            } });
            SelectedAddress = null;
        }
        #endregion

        #region LEAVE
        /// <summary>
        /// What the screen holds, to tell whether something was changed since loading or saving.
        /// </summary>
        private async Task<string> GetEditStateAsync()
        {
            // The snapshot is a JSON array. Attribute ids are sorted, so choosing 5 then 3
            // compares equal to choosing 3 then 5. Members count by address id, email list and
            // function, and checklist values are flattened in list order. Editor HTML is null
            // while no tab view is known.
            return JsonConvert.SerializeObject(new object[]
            {
                DocuToEdit.Subject, DocuToEdit.Info, DocuToEdit.Location, DocuToEdit.Prio, DocuToEdit.DocuDate, DocuToEdit.NewPage, DocuToEdit.Valid,
                SelectedDocuType?.Id, SelectedDocuState?.Id, SelectedStaff?.Id,
                (SelectedDocuAttributes as IEnumerable)?.OfType<DocuAttribute>().Select(i => i.Id).OrderBy(i => i),
                DocuAddresses.Select(i => new object[] { i.GarrilixAddressId, i.EmailList, i.MemberFunction }),
                ChecklistsForHTML.SelectMany(c => c.ChecklistFields.Select(f => f.GetValueCharacter())),
                await GetEditorHtmlAsync("rteText"), await GetEditorHtmlAsync("rteFooterText"),
            });
        }

        /// <summary>
        /// True when the screen may be left: nothing changed, or the user agrees to drop the
        /// changes.
        /// </summary>
        public async Task<bool> AskForAbortEditing()
        {
            // A missing baseline, or a snapshot equal to it as a string, lets the user leave
            // without a question.
            if (_savedState == null || await GetEditStateAsync() == _savedState)
                return true;

            return await _messageService.ShowMessage("Dokumentation", "Die Änderungen sind nicht gespeichert. Trotzdem verlassen?", "Ja", "Nein");
        }

        /// <summary>
        /// Each press closes only one layer: first the text block picker, then any overlay, and
        /// only then the unsaved-changes check before going back.
        /// </summary>
        public override async Task BackButtonPressed()
        {
            if (SelectTextBlockViewIsVisible)
            {
                SelectTextBlockViewIsVisible = false;
                return;
            }
            if (OverlayIsVisible)
            {
                ClearOverlay();
                return;
            }
            if (await AskForAbortEditing())
                await _navigationService.GoBackAsync();
        }
        #endregion
    }
}
