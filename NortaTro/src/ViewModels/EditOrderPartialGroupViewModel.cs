/*
 * Backs a page that creates or edits an order section (OrderPartialGroupModel) and its positions
 * for the active order held in App. InitializeAsync looks up that order, then either takes the
 * group passed as navigation data or builds a new one, and copies the group's positions into the
 * observable Positions list the grid works on. Positions are added through a modal article
 * selection view or through a barcode overlay that matches codes against locally stored articles,
 * and removing them only takes them out of Positions. Saving stores the group first and then
 * reconciles Positions with the stored positions of that group id: missing ones are marked
 * invalid, matching ones updated and the rest inserted.
 */
using NortaTro.Data.Entities;
using NortaTro.Helpers;
using NortaTro.Models;
using NortaTro.Services;
using NortaTro.Services.Data;
using NortaTro.Services.Dialog;
using NortaTro.Services.HttpRequest;
using NortaTro.Services.Message;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using ZXing;
using ZXing.Net.Mobile.Forms;
using NortaTro.Views;
using System.Linq;

namespace NortaTro.ViewModels
{
    public class EditOrderPartialGroupViewModel : ViewModelBase, IArticleSelectionVM
    {
        /// <summary>
        /// Parsed from App.activeOrderId in InitializeAsync. It is used for the order lookup and
        /// becomes OrderGarrilixId of a newly created group.
        /// </summary>
        private int activeOrderGarrilixId;
        private string _activeOrder;
        /// <summary>
        /// Header text built from the App values as "number: name".
        /// </summary>
        public string ActiveOrder
        {
            get { return _activeOrder; }
            set
            {
                if (_activeOrder != value)
                {
                    _activeOrder = value;
                    OnPropertyChanged(nameof(ActiveOrder));
                }
            }
        }

        private OrderPartialGroupModel _groupToEdit;
        public OrderPartialGroupModel GroupToEdit
        {
            get { return _groupToEdit; }
            set
            {
                if (_groupToEdit != value)
                {
                    _groupToEdit = value;
                    OnPropertyChanged(nameof(GroupToEdit));
                }
            }
        }

        private bool _saveButtonIsEnabled;
        /// <summary>
        /// Set to false for the duration of a save and back to true in that method's finally block.
        /// </summary>
        public bool SaveButtonIsEnabled
        {
            get { return _saveButtonIsEnabled; }
            set
            {
                if (_saveButtonIsEnabled != value)
                {
                    _saveButtonIsEnabled = value;
                    OnPropertyChanged(nameof(SaveButtonIsEnabled));
                }
            }
        }

        private bool _editPositionDescriptionViewIsVisible;
        public bool EditPositionDescriptionViewIsVisible
        {
            get { return _editPositionDescriptionViewIsVisible; }
            set
            {
                if (_editPositionDescriptionViewIsVisible != value)
                {
                    _editPositionDescriptionViewIsVisible = value;
                    OnPropertyChanged(nameof(EditPositionDescriptionViewIsVisible));
                }
            }
        }

        private ObservableCollection<OrderPartialGroupPositionModel> _positions;
        /// <summary>
        /// Working copy of the group's positions. Grid edits, additions and removals change only
        /// this collection until SavePositions writes it to storage.
        /// </summary>
        public ObservableCollection<OrderPartialGroupPositionModel> Positions
        {
            get { return _positions; }
            set
            {
                if (_positions != value)
                {
                    _positions = value;
                    OnPropertyChanged(nameof(Positions));
                }
            }
        }

        private OrderPartialGroupPositionModel _positionToEdit;
        /// <summary>
        /// Unlike most setters here, this one raises PropertyChanged even when the same position is
        /// assigned again.
        /// </summary>
        public OrderPartialGroupPositionModel PositionToEdit
        {
            get { return _positionToEdit; }
            set
            {
                _positionToEdit = value;
                OnPropertyChanged(nameof(PositionToEdit));
            }
        }

        private string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged(nameof(Title));
                }
            }
        }

        #region Barcode Overlay

        private bool _scanningViewIsVisible;

        public bool ScanningViewIsVisible
        {
            get { return _scanningViewIsVisible; }
            set
            {
                _scanningViewIsVisible = value;
                OnPropertyChanged(nameof(ScanningViewIsVisible));
            }
        }

        /// <summary>
        /// Both this flag and _isScanning start true. ExecuteDismissScannedArticleButtonClicked
        /// sets them together, while a search hit clears only IsAnalyzing.
        /// </summary>
        private bool _isAnalyzing = true;

        public bool IsAnalyzing
        {
            get { return _isAnalyzing; }
            set
            {
                if (!object.Equals(_isAnalyzing, value))
                {
                    _isAnalyzing = value;
                    OnPropertyChanged(nameof(IsAnalyzing));
                }
            }
        }

        private bool _isScanning = true;

        public bool IsScanning
        {
            get { return _isScanning; }
            set
            {
                if (!object.Equals(_isScanning, value))
                {
                    _isScanning = value;
                    OnPropertyChanged(nameof(IsScanning));
                }
            }
        }

        /// <summary>
        /// Plain auto-property that raises no change notification. Each dismiss sets it to true.
        /// </summary>
        public bool ScanningIsEnabled { get; set; }

        private bool _isTorchOn;

        /// <summary>
        /// Assigning this also sets TorchSymbol, so the symbol follows every change of the torch
        /// state. It notifies even when the value is unchanged.
        /// </summary>
        public bool IsTorchOn
        {
            get { return _isTorchOn; }
            set
            {
                _isTorchOn = value;

                if (_isTorchOn)
                {
                    TorchSymbol = "\uF672";
                }
                else
                {
                    TorchSymbol = "\uF673";
                }

                OnPropertyChanged(nameof(IsTorchOn));
            }
        }

        /// <summary>
        /// Stays null until IsTorchOn is first assigned.
        /// </summary>
        private string _torchSymbol;

        public string TorchSymbol
        {
            get { return _torchSymbol; }
            set
            {
                _torchSymbol = value;
                OnPropertyChanged(nameof(TorchSymbol));
            }
        }

        private Result _result;
        /// <summary>
        /// Last scanner result. ScanCommand passes its Text, and a null Result gives null, which
        /// ExecuteSearchArticle ignores.
        /// </summary>
        public Result Result
        {
            get { return _result; }
            set
            {
                _result = value;
                OnPropertyChanged(nameof(Result));
            }
        }

        private Article _scannedArticle;
        /// <summary>
        /// Dismissing replaces this with a new empty Article rather than null, so the Id check in
        /// ExecuteAddScannedArticleButtonClicked rejects it.
        /// </summary>
        public Article ScannedArticle
        {
            get { return _scannedArticle; }
            set
            {
                _scannedArticle = value;
                OnPropertyChanged(nameof(ScannedArticle));
            }
        }

        private string _barcode;
        /// <summary>
        /// Holds the last searched code, including codes for which no article was found.
        /// </summary>
        public string Barcode
        {
            get { return _barcode; }
            set
            {
                _barcode = value;
                OnPropertyChanged(nameof(Barcode));
            }
        }

        private bool _addArticleButtonIsEnabled;
        /// <summary>
        /// Only a successful search turns this on, and every dismiss turns it off.
        /// </summary>
        public bool AddArticleButtonIsEnabled
        {
            get { return _addArticleButtonIsEnabled; }
            set
            {
                _addArticleButtonIsEnabled = value;
                OnPropertyChanged(nameof(AddArticleButtonIsEnabled));
            }
        }

        private decimal? _scannedAmount;
        /// <summary>
        /// Set to 1 on a search hit and to null on dismiss. A null or zero amount blocks adding the
        /// article.
        /// </summary>
        public decimal? ScannedAmount
        {
            get { return _scannedAmount; }
            set
            {
                _scannedAmount = value;
                OnPropertyChanged(nameof(ScannedAmount));
            }
        }

        #endregion


        #region ArticlesSelectionView

        private List<Article> _allArticles;
        /// <summary>
        /// Cache of local articles, filled on the first search. The setter notifies even when the
        /// same list is assigned.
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
                OnPropertyChanged(nameof(AllArticles));
            }
        }

        private string _searchedArticlesText;
        /// <summary>
        /// Typed search text for the SearchArticles command, cleared on every dismiss.
        /// </summary>
        public string SearchedArticlesText
        {
            get { return _searchedArticlesText; }
            set
            {
                _searchedArticlesText = value;
                OnPropertyChanged(nameof(SearchedArticlesText));
            }
        }

        private string _scanErrorMessage;
        public string ScanErrorMessage
        {
            get { return _scanErrorMessage; }
            set
            {
                // Visibility is derived from the message: a null or empty message hides it and any
                // other text shows it.
                if (_scanErrorMessage != value)
                {
                    _scanErrorMessage = value;
                    ScanErrorMessageIsVisible = !string.IsNullOrEmpty(_scanErrorMessage);
                    OnPropertyChanged(nameof(ScanErrorMessage));
                }
            }
        }

        private bool _scanErrorMessageIsVisible;
        public bool ScanErrorMessageIsVisible
        {
            get { return _scanErrorMessageIsVisible; }
            set
            {
                if (_scanErrorMessageIsVisible != value)
                {
                    _scanErrorMessageIsVisible = value;
                    OnPropertyChanged(nameof(ScanErrorMessageIsVisible));
                }
            }
        }

        #endregion

        #region Commands



        /// <summary>
        /// Every command getter here builds a new Command instance on each read.
        /// </summary>
        public ICommand SaveOrderPartialGroupCommand
        {
            get { return new Command(async () => await ExecuteSaveOrderPartialGroupCommand()); }
        }

        public ICommand AddPositionButtonClicked
        {
            get { return new Command(async () => await ExecuteAddPositionButtonClicked()); }
        }

        public ICommand CloseEditPositionDescriptionViewButtonClickedCommand
        {
            get { return new Command(() => ExecuteCloseEditPositionDescriptionViewButtonClickedCommand()); }
        }

        /// <summary>
        /// The open command expects grid tap event args as its parameter. The delete command
        /// expects the grid itself, so it can read the selected items.
        /// </summary>
        public ICommand OpenEditPositionDescriptionViewButtonClickedCommand => new Command((e) => ExecuteOpenEditPositionDescriptionViewButtonClickedCommand(e));
        public ICommand DeletePositionButtonClicked => new Command((e) => ExecuteDeletePositionButtonClicked(e));
        public ICommand ScanPositionButtonClicked => new Command(() => ExecuteScanPositionButtonClicked());
        /// <summary>
        /// ScanCommand and SearchArticles share one lookup and differ only in where the code comes
        /// from: the scanner result or the typed text.
        /// </summary>
        public ICommand ScanCommand => new Command(async () => await ExecuteSearchArticle(Result?.Text));
        public ICommand SearchArticles => new Command(async () => await ExecuteSearchArticle(SearchedArticlesText));
        public ICommand AddScannedArticleButtonClicked => new Command(async () => await ExecuteAddScannedArticleButtonClicked());
        public ICommand DismissScannedArticleButtonClicked => new Command(() => ExecuteDismissScannedArticleButtonClicked());
        #endregion

        #region Services
        /// <summary>
        /// Data services used for the order lookup, saving the group and its positions, and loading
        /// articles.
        /// </summary>
        private readonly GetOrderDataService _getOrderDataService;
        private readonly OrderDataService _orderDataService;
        private readonly OrderPartialGroupDataService _orderPartialGroupDataService;
        private readonly ArticleDataService _articleDataService;
        #endregion

        #region Constructor

        /// <summary>
        /// The dialog, navigation, HTTP, message and log services go to the base class. Only the
        /// four data services are kept here.
        /// </summary>
        public EditOrderPartialGroupViewModel(
            IDialogService dialogService,
            INavigationService navigationService,
            IHttpRequestService httpRequestService,
            IMessageService messageService,
            LogService logService,
            GetOrderDataService getOrderDataService,
            OrderDataService orderDataService,
            OrderPartialGroupDataService orderPartialGroupDataService,
            ArticleDataService articleDataService
        ) : base(dialogService, navigationService, httpRequestService, messageService, logService)
        {
            _getOrderDataService = getOrderDataService;
            _orderDataService = orderDataService;
            _orderPartialGroupDataService = orderPartialGroupDataService;
            _articleDataService = articleDataService;
        }

        #endregion
        public override async Task InitializeAsync(object navigationData)
        {
            base.InitializeAsync(navigationData);
            // If the active order id does not parse, activeOrderGarrilixId stays 0 and the lookup
            // below uses 0.
            int.TryParse(App.activeOrderId, out activeOrderGarrilixId);
            ActiveOrder = $"{App.activeOrderNumber}: {App.activeOrderName}";
            // The order lookup runs in both branches, but its result is used only when a new group
            // is built.
            var activeOrder = await _getOrderDataService.GetOrderByGarrilixIdAsync(activeOrderGarrilixId);
            if (navigationData is OrderPartialGroupModel) //Bearbeiten
            {
                GroupToEdit = (OrderPartialGroupModel)navigationData;
                Title = "Abschnitt bearbeiten";
            }
            else //Neuer Abschnitt
            {
                // A new group gets today's date. OrderId falls back to 0 when no order with that
                // id is stored locally.
                GroupToEdit = new OrderPartialGroupModel
                {
                    Date = DateTime.Today,
                    OrderId = activeOrder?.Id ?? 0,
                    OrderGarrilixId = activeOrderGarrilixId,
                };
                Title = "Neuer Abschnitt";
            }
            // The collection constructor copies the list, so adding or removing items here leaves
            // GroupToEdit.Positions as it was. The position objects themselves are shared.
            Positions = new ObservableCollection<OrderPartialGroupPositionModel>(GroupToEdit.Positions);

            // Resets the view state each time the page is initialized, including when an edit is
            // reopened.
            EditPositionDescriptionViewIsVisible = false;
            SaveButtonIsEnabled = true;
        }

        #region Command Methods
        private async Task ExecuteSaveOrderPartialGroupCommand()
        {
            try
            {
                // An empty or null name only shows an alert. Nothing is stored and the page stays
                // open.
                if (string.IsNullOrEmpty(GroupToEdit.Name))
                {
                    await _dialogService.ShowAlertAsync("Name darf nicht leer sein", "Speichern", "OK");
                }
                else
                {
                    SaveButtonIsEnabled = false;
                    IsBusy = true;
                    // The group is saved before its positions because the id returned here is what
                    // SavePositions loads by and what new positions receive as GroupId. A new
                    // group gets its id at this point.
                    GroupToEdit.Id = await _orderPartialGroupDataService.SaveOrderPartialGroupAsync(GroupToEdit);
                    await SavePositions();
                    BackButtonPressed();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged but not shown to the user. The finally block then re-enables
                // saving.
                await _logService.WriteLogAsync(ex, "C:\\TFS_Projects\\GarrilixMobilApp\\NortaTro\\ViewModels\\EditOrderPartialGroupViewModel.cs", nameof(ExecuteSaveOrderPartialGroupCommand));
            }
            finally
            {
                SaveButtonIsEnabled = true;
                IsBusy = false;
            }
        }

        private async Task SavePositions()
        {
            // The stored positions are loaded once and handed to both steps. Stale positions are
            // invalidated before the current list is written.
            var origPositions = await _orderPartialGroupDataService.GetOrderPartialGroupPositionsByGroupId(GroupToEdit.Id);
            await DeletePositions(origPositions);
            await InsertOrUpdatePositions(origPositions);
        }

        private async Task InsertOrUpdatePositions(List<OrderPartialGroupPosition> origPositions)
        {
            try
            {
                foreach (var position in Positions)
                {
                    // Positions are matched to stored rows by Id. A position with no stored match,
                    // such as one added on this page, takes the insert branch.
                    var originalPosition = origPositions.Where(i => i.Id == position.Id).FirstOrDefault();
                    if (originalPosition != null)
                    {
                        // Only these fields and the group's GarrilixId are copied onto the stored
                        // entity. Any other field keeps the value loaded from storage.
                        originalPosition.Description = position.Description;
                        originalPosition.Amount = position.Amount;
                        originalPosition.Info = position.Info;
                        originalPosition.Number = position.Number;
                        originalPosition.Unit = position.Unit;
                        // The group's GarrilixId is copied onto every position, including existing
                        // ones, so positions follow the group's current value after each save.
                        originalPosition.GroupGarrilixId = GroupToEdit.GarrilixId;
                        await _orderPartialGroupDataService.UpdateOrderPartialGroupPosition(originalPosition);
                    }
                    else
                    {
                        // New positions are tied to the group through both its local Id and its
                        // GarrilixId before they are inserted.
                        position.GroupId = GroupToEdit.Id;
                        position.GroupGarrilixId = GroupToEdit.GarrilixId;
                        await _orderPartialGroupDataService.InsertOrderPartialGroupPosition(position);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop at the failing position and is only logged, so
                // positions after it are not written in this save.
                await _logService.WriteLogAsync(ex, "C:\\TFS_Projects\\GarrilixMobilApp\\NortaTro\\ViewModels\\EditOrderPartialGroupViewModel.cs", nameof(InsertOrUpdatePositions));
            }
        }

        private async Task DeletePositions(List<OrderPartialGroupPosition> origPositions)
        {
            try
            {
                // Stored ids that are no longer in Positions. Example: stored ids {3, 5, 7} and
                // current ids {3, 7, 0} give {5}, so 5 is invalidated, 3 and 7 are updated, and 0
                // has no match and is inserted.
                var positionDeltas = origPositions.Select(i => i.Id).Except(Positions.Select(i => i.Id));
                foreach (var item in positionDeltas)
                {
                    // Each stale position is reloaded by its id and kept with Valid set to false
                    // rather than removed. An id that no longer loads is skipped.
                    var deletePosition = await _orderPartialGroupDataService.GetOrderPartialGroupPositionByLocalId(item);
                    if(deletePosition != null)
                    {
                        deletePosition.Valid = false;
                        await _orderPartialGroupDataService.UpdateOrderPartialGroupPosition(deletePosition);
                    }
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex, "C:\\TFS_Projects\\GarrilixMobilApp\\NortaTro\\ViewModels\\EditOrderPartialGroupViewModel.cs", nameof(DeletePositions));
            }
        }

        private void ExecuteCloseEditPositionDescriptionViewButtonClickedCommand()
        {
            EditPositionDescriptionViewIsVisible = false;
        }

        /// <summary>
        /// Runs the dismiss with scanning stopped, then also hides the overlay, switches the torch
        /// off and clears any error message.
        /// </summary>
        public void ExecuteCloseScanningViewCommand()
        {
            ExecuteDismissScannedArticleButtonClicked(true, true);
            IsScanning = false;
            IsAnalyzing = false;
            ScanningViewIsVisible = false;
            IsTorchOn = false;
            ScanErrorMessage = string.Empty;
        }

        /// <summary>
        /// Resets every scan field to its empty state. By default scanning and analysing resume;
        /// with stopScanning both stop. With resetErrorMessage false, the current error text is
        /// kept.
        /// </summary>
        public void ExecuteDismissScannedArticleButtonClicked(bool stopScanning = false, bool resetErrorMessage = true)
        {
            try
            {
                AddArticleButtonIsEnabled = false;
                SearchedArticlesText = string.Empty;
                Barcode = string.Empty;
                ScannedArticle = new Article();
                ScannedAmount = null;
                if (resetErrorMessage)
                {
                    ScanErrorMessage = string.Empty;
                }
                if (stopScanning)
                {
                    IsScanning = false;
                    IsAnalyzing = false;
                }
                else
                {
                    IsScanning = true;
                    IsAnalyzing = true;
                }
                // Set to true in both branches, including when scanning is stopped.
                ScanningIsEnabled = true;
            }
            catch (Exception ex)
            {
                _logService.WriteLog(ex, "C:\\TFS_Projects\\GarrilixMobilApp\\NortaTro\\ViewModels\\EditOrderPartialGroupViewModel.cs", nameof(ExecuteDismissScannedArticleButtonClicked));
            }
        }

        private async Task ExecuteAddPositionButtonClicked()
        {
            // Positions picked in the modal view arrive later through
            // ArticlesSelectionVM_ArticleSelectionCommitted.
            await NavigateToArticleSelectionView();
        }

        private void ExecuteOpenEditPositionDescriptionViewButtonClickedCommand(object e)
        {
            // If the parameter is not tap args, or the tapped row is not a position,
            // PositionToEdit becomes null and the edit view stays hidden.
            PositionToEdit = (e as Syncfusion.SfDataGrid.XForms.GridTappedEventArgs)?.RowData as OrderPartialGroupPositionModel;
            EditPositionDescriptionViewIsVisible = PositionToEdit != null;
        }

        /// <summary>
        /// Removes the positions selected in the grid; the save marks stored ones invalid.
        /// </summary>
        private void ExecuteDeletePositionButtonClicked(object e)
        {
            var selectedPositions = (e as Syncfusion.SfDataGrid.XForms.SfDataGrid)?.SelectedItems;
            // Each pass removes the first selected item from both the selection and Positions, so
            // the loop ends once the selection is empty. A parameter that is not a grid gives null
            // and skips the loop.
            while (selectedPositions?.Count > 0)
            {
                var position = selectedPositions[0] as OrderPartialGroupPositionModel;
                selectedPositions.RemoveAt(0);
                Positions.Remove(position);
            }
        }

        private void ExecuteScanPositionButtonClicked()
        {
            // Clears any previous result and restarts scanning and analysing before the overlay is
            // shown.
            ExecuteDismissScannedArticleButtonClicked();
            ScanningViewIsVisible = true;
        }

        /// <summary>
        /// Looks a scanned or typed code up in the local articles as the delivery note scan does:
        /// article number (any case), stored barcode (the code without its last character), EAN.
        /// A hit pauses the analysis until the article is added or dismissed.
        /// </summary>
        private async Task ExecuteSearchArticle(string code)
        {
            // Also covers ScanCommand firing with no result, since the command passes null in that
            // case.
            if (string.IsNullOrEmpty(code))
            {
                return;
            }
            try
            {
                // The article list is read from storage only on the first search and reused
                // afterwards.
                AllArticles = AllArticles ?? await _articleDataService.GetAllArticlesNoGroups();
                Barcode = code;
                // The checks run in order and the first match wins. Example: code "ab123" matches
                // Number "AB123" before any barcode check; otherwise Barcode is compared with
                // "ab12", then EAN with "ab123".
                var article = AllArticles.FirstOrDefault(i => i.Number?.ToLower() == code.ToLower())
                    ?? AllArticles.FirstOrDefault(i => i.Barcode == code.Substring(0, code.Length - 1))
                    ?? AllArticles.FirstOrDefault(i => i.EAN == code);
                if (article == null)
                {
                    // On a miss IsAnalyzing is left as it was, so the scanner keeps analysing. The
                    // setter makes the message visible.
                    ScanErrorMessage = "Artikel konnte lokal nicht gefunden werden.";
                    return;
                }
                ScanErrorMessage = string.Empty;
                IsAnalyzing = false;
                ScannedArticle = article;
                ScannedAmount = 1;
                AddArticleButtonIsEnabled = true;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        private async Task ExecuteAddScannedArticleButtonClicked()
        {
            // Adding requires a positive article id and a non-null, non-zero amount. Negative
            // amounts pass this check.
            if (ScannedArticle?.Id > 0 && ScannedAmount.HasValue && ScannedAmount != 0)
            {
                // Only the ids and amount are passed on. PrepareOrderPartialGroupPositionModel
                // reloads the full article by GarrilixId, and the dismiss afterwards resumes
                // scanning for the next code.
                Positions.Add(await PrepareOrderPartialGroupPositionModel(new ArticleModel { ClientId = ScannedArticle.ClientId, GarrilixId = ScannedArticle.GarrilixId, PositionAmount = ScannedAmount }));
                ExecuteDismissScannedArticleButtonClicked();
            }
        }
        #endregion

        /// <summary>
        /// Returns true if any detail view or overlay was open, after closing all of them. It
        /// returns false when none was open.
        /// </summary>
        public bool CloseDetailViews()
        {
            var counter = 0;

            if (EditPositionDescriptionViewIsVisible ||
                OverlayIsVisible ||
                ScanningViewIsVisible
            )
            {
                counter++;
            }

            if (counter > 0)
            {
                EditPositionDescriptionViewIsVisible = false;
                ScanningViewIsVisible = false;
                ClearOverlay();
                return true;
            }
            return false;
        }

        #region Navigation

        /// <summary>
        /// Also used after a successful save to leave the page.
        /// </summary>
        public override async Task BackButtonPressed()
        {
            await _navigationService.NavigateToAsync<OrderPartialGroupsViewModel>();
        }

        public async Task NavigateToArticleSelectionView()
        {
            // The view model is taken from the new view's binding context. The handler is attached
            // before initialization and the modal push so that committed selections reach this
            // instance.
            var articleSelectionView = new ArticlesSelectionView();
            var viewModel = articleSelectionView.BindingContext as ArticlesSelectionViewModel;
            viewModel.ArticleSelectionCommitted += ArticlesSelectionVM_ArticleSelectionCommitted;
            await viewModel.InitializeAsync(null);

            await Application.Current.MainPage.Navigation.PushModalAsync(articleSelectionView);
        }

        /// <summary>
        /// Each selected article becomes one position. Each add completes before the next number is
        /// computed, so numbers keep rising: with a current maximum of 4, two articles get 5 and 6.
        /// </summary>
        public async void ArticlesSelectionVM_ArticleSelectionCommitted(object sender, List<ArticleModel> selectedArticles)
        {
            ArticlesSelectionViewModel senderViewModel = (ArticlesSelectionViewModel)sender;
            foreach (var article in selectedArticles)
            {
                var position = await PrepareOrderPartialGroupPositionModel(article);
                Positions.Add(position);
            }
        }
        #endregion

        #region Mapping
        /// <summary>
        /// Scans Positions for the largest number that parses as an int. Non-numeric numbers are
        /// ignored and an empty list gives 0; for example, "2", "10" and "A" give 10.
        /// </summary>
        public int GetMaxPositionNumber()
        {
            var ret = 0;
            foreach (var item in Positions)
            {
                int num;
                if (int.TryParse(item.Number, out num) && num > ret)
                {
                    ret = num;
                }
            }
            return ret;
        }

        private async Task<OrderPartialGroupPositionModel> PrepareOrderPartialGroupPositionModel(ArticleModel article)
        {
            // Each new position is numbered one above the current maximum and starts visible and
            // valid.
            var position = new OrderPartialGroupPositionModel
            {
                ClientId = article.ClientId,
                Number = (GetMaxPositionNumber() + 1).ToString(),
                Visible = true,
                Valid = true,
            };
            // The decimal amount is converted to double only when present. Otherwise Amount keeps
            // the model's default.
            if (article.PositionAmount.HasValue)
            {
                position.Amount = (double)article.PositionAmount.Value;
            }
            // The article is loaded by GarrilixId, so the position carries the stored article
            // rather than the selection model.
            position.Article = await _articleDataService.GetArticleByGarrilixIdAsync(article.GarrilixId);
            return position;
        }
        #endregion
    }
}
