/*
 * Lets the user pick articles and amounts on a modal page, and hands the picks to subscribers of
 * ArticleSelectionCommitted. InitializeAsync reads the price setting and the active order, builds
 * the group list and selects its first entry, whose setter starts LoadArticles. LoadArticles turns
 * the group's articles into ArticleModels cached per server id, and FilterArticles narrows them by
 * the search text into Articles. Amount changes from the prompt, the plus and minus commands or
 * PosAmountChangedCommand all end in UpdateAddPositionsButton. That method counts every cached
 * model with a non-zero amount, including models of groups no longer shown.
 */
using NortaTro.Data.Entities;
using NortaTro.Models;
using NortaTro.Services;
using NortaTro.Services.Data;
using NortaTro.Services.Dialog;
using NortaTro.Services.HttpRequest;
using NortaTro.Services.Message;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;

namespace NortaTro.ViewModels
{
    /// <summary>
    /// Article selection, shown modally by the delivery note and order section editors: articles
    /// by group and search text, an amount per article, and the articles with an amount handed
    /// back through ArticleSelectionCommitted.
    /// </summary>
    public class ArticlesSelectionViewModel : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// Reads the article groups, and the articles of one group or of all groups.
        /// </summary>
        private readonly ArticleDataService _articleDataService;
        private readonly MobileProfileDataService _mobileProfileDataService;
        /// <summary>
        /// Used only in InitializeAsync, to load the active order by its server id.
        /// </summary>
        private readonly GetOrderDataService _getOrderDataService;

        // one model per article (server id), so amounts stay when the group or search changes
        private readonly Dictionary<int, ArticleModel> _articleModels = new Dictionary<int, ArticleModel>();
        /// <summary>
        /// Holds the loaded group's models ordered by Number. FilterArticles filters this list in
        /// memory, so a new search needs no reload.
        /// </summary>
        private List<ArticleModel> _groupArticles = new List<ArticleModel>();

        private ObservableCollection<ArticleGroup> _articleGroupFilters;
        private ArticleGroup _selectedArticleGroupFilter;
        private bool _articleGroupFilterPickerIsOpen;
        private string _articleGroupsFilterButtonName;
        private ObservableCollection<ArticleModel> _articles;
        private string _searchedArticlesText;
        private string _addPositionsButtonText;
        private bool _positionsButtonIsEnabled;
        private bool _settingHideArticlePrice;
        private Order _activeOrderEntity;
        #endregion

        /// <summary>
        /// Raised only when at least one model has a non-zero amount, and then with those models;
        /// the page closes afterwards.
        /// </summary>
        public event EventHandler<List<ArticleModel>> ArticleSelectionCommitted;

        public ArticlesSelectionViewModel(IDialogService dialogService, INavigationService navigationService, IHttpRequestService httpRequestService, IMessageService messageService, LogService logService,
            ArticleDataService articleDataService, MobileProfileDataService mobileProfileDataService, GetOrderDataService getOrderDataService)
            : base(dialogService, navigationService, httpRequestService, messageService, logService)
        {
            _articleDataService = articleDataService;
            _mobileProfileDataService = mobileProfileDataService;
            _getOrderDataService = getOrderDataService;
        }

        #region Properties
        public ObservableCollection<ArticleGroup> ArticleGroupFilters
        {
            get { return _articleGroupFilters; }
            set { _articleGroupFilters = value; OnPropertyChanged("ArticleGroupFilters"); }
        }

        /// <summary>
        /// Choosing a group closes the picker and loads its articles.
        /// </summary>
        public ArticleGroup SelectedArticleGroupFilter
        {
            get { return _selectedArticleGroupFilter; }
            set
            {
                // A null value, or the group already selected, is ignored, so picking the same
                // group again does not reload its articles.
                if (_selectedArticleGroupFilter != value && value != null)
                {
                    _selectedArticleGroupFilter = value;
                    OnPropertyChanged("SelectedArticleGroupFilter");
                    ArticleGroupsFilterButtonName = value.Name;
                    ArticleGroupFilterPickerIsOpen = false;
                    // LoadArticles is async void and is not awaited, so the setter returns before
                    // the list is filled.
                    LoadArticles();
                }
            }
        }

        public bool ArticleGroupFilterPickerIsOpen
        {
            get { return _articleGroupFilterPickerIsOpen; }
            set { _articleGroupFilterPickerIsOpen = value; OnPropertyChanged("ArticleGroupFilterPickerIsOpen"); }
        }

        public string ArticleGroupsFilterButtonName
        {
            get { return _articleGroupsFilterButtonName; }
            set { _articleGroupsFilterButtonName = value; OnPropertyChanged("ArticleGroupsFilterButtonName"); }
        }

        public ObservableCollection<ArticleModel> Articles
        {
            get { return _articles; }
            set { _articles = value; OnPropertyChanged("Articles"); }
        }

        public string SearchedArticlesText
        {
            get { return _searchedArticlesText; }
            set
            {
                // Each real change of the text filters the current group's cached models again.
                if (_searchedArticlesText != value)
                {
                    _searchedArticlesText = value;
                    OnPropertyChanged("SearchedArticlesText");
                    FilterArticles();
                }
            }
        }

        public string AddPositionsButtonText
        {
            get { return _addPositionsButtonText; }
            set { _addPositionsButtonText = value; OnPropertyChanged("AddPositionsButtonText"); }
        }

        public bool PositionsButtonIsEnabled
        {
            get { return _positionsButtonIsEnabled; }
            set { _positionsButtonIsEnabled = value; OnPropertyChanged("PositionsButtonIsEnabled"); }
        }

        public bool SettingHideArticlePrice
        {
            get { return _settingHideArticlePrice; }
            set { _settingHideArticlePrice = value; OnPropertyChanged("SettingHideArticlePrice"); }
        }

        public Order ActiveOrderEntity
        {
            get { return _activeOrderEntity; }
            set { _activeOrderEntity = value; OnPropertyChanged("ActiveOrderEntity"); }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Each command property returns a new Command on every get, and no state is carried
        /// between reads.
        /// </summary>
        public ICommand ArticleGroupsFilterButtonClicked => new Command(() => ArticleGroupFilterPickerIsOpen = true);
        public ICommand AskForPositionAmountCommand => new Command(async (e) => await ExecuteAskForPositionAmountCommand(e));
        public ICommand PosAmountPlus => new Command((e) => ChangePositionAmount(e as ArticleModel, 1));
        public ICommand PosAmountMinus => new Command((e) => ChangePositionAmount(e as ArticleModel, -1));
        /// <summary>
        /// Only refreshes the add button, for amount changes made outside the prompt and the plus
        /// and minus commands.
        /// </summary>
        public ICommand PosAmountChangedCommand => new Command((e) => UpdateAddPositionsButton());
        public ICommand AddSelectedArticlesButtonClicked => new Command(async () => await ExecuteAddSelectedArticlesButtonClicked());
        public ICommand BackButtonClickedCommand => new Command(async () => await BackButtonPressed());
        #endregion

        #region Initialisation
        /// <summary>
        /// Loads the price setting, the active order and the article groups; the first entry,
        /// "alle Artikel", lists every article.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            IsBusy = true;
            try
            {
                PickerWidth = App.pickerWidth;
                // A missing or unparsable setting value leaves hidePrice false.
                Boolean.TryParse(await _mobileProfileDataService.GetMobileSettingProfileSettingValue(Enums.SysMobileSettingEnum.HideArticlePrice), out bool hidePrice);
                SettingHideArticlePrice = hidePrice;
                // When the active order id is not a number, ActiveOrderEntity stays null.
                if (int.TryParse(App.activeOrderId, out int activeOrderId))
                {
                    ActiveOrderEntity = await _getOrderDataService.GetOrderByGarrilixIdAsync(activeOrderId);
                }

                // The placeholder group is built with only a name, and LoadArticles sends group id
                // 0 to the query for every article.
                var groups = new List<ArticleGroup> { new ArticleGroup { Name = "alle Artikel" } };
                groups.AddRange(await _articleDataService.GetAllArticleGroups());
                ArticleGroupFilters = new ObservableCollection<ArticleGroup>(groups);
                // Goes through the setter, which starts loading the articles; the field is still
                // null here, so the change check passes.
                SelectedArticleGroupFilter = groups[0];
                UpdateAddPositionsButton();
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
            // Also reached after a logged exception, because the catch does not rethrow.
            IsBusy = false;
        }

        private async void LoadArticles()
        {
            try
            {
                var groupId = SelectedArticleGroupFilter.GarrilixId;
                // Group id 0, the placeholder's, loads articles across all groups; any other id
                // loads only that group.
                var articles = groupId == 0 ? await _articleDataService.GetAllArticlesNoGroups() : await _articleDataService.GetAllArticles(groupId);
                // GetArticleModel reuses the model already made for an article, so an amount
                // entered earlier shows up again when its group is shown again.
                _groupArticles = articles.OrderBy(i => i.Number).Select(GetArticleModel).ToList();
                // Applies the current search text to the newly loaded group.
                FilterArticles();
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }
        }

        private ArticleModel GetArticleModel(Article article)
        {
            // The first load of an article fixes its model, and later loads return that same
            // object, so article data read later for the same server id is not copied again.
            if (!_articleModels.TryGetValue(article.GarrilixId, out var model))
            {
                model = new ArticleModel
                {
                    Id = article.Id,
                    GarrilixId = article.GarrilixId,
                    ClientId = article.ClientId,
                    Number = article.Number,
                    Description = article.Description,
                    Description2 = article.Description2,
                    Description3 = article.Description3,
                    Info = article.Info,
                    Price1 = article.Price1,
                    PriceFactor = article.PriceFactor,
                    PurchasePrice = article.PurchasePrice,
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
                    Valid = article.Valid
                };
                _articleModels[article.GarrilixId] = model;
            }
            return model;
        }

        /// <summary>
        /// Every word of the search text must appear in the number or one of the descriptions.
        /// </summary>
        private void FilterArticles()
        {
            // The text is lowercased and split on spaces, with empty pieces dropped. A null or
            // empty search gives no words, and All over no words is true, so the whole group
            // shows.
            var words = (SearchedArticlesText ?? string.Empty).ToLower().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // For example, the search "m8 schraube" keeps an article numbered "M8-100" and
            // described "Schraube verzinkt", because each word appears in some field. An article
            // whose fields contain only "M8" is dropped. A new collection is built each time.
            Articles = new ObservableCollection<ArticleModel>(_groupArticles.Where(a => words.All(w =>
                (a.Number ?? string.Empty).ToLower().Contains(w) || (a.Description ?? string.Empty).ToLower().Contains(w) ||
                (a.Description2 ?? string.Empty).ToLower().Contains(w) || (a.Description3 ?? string.Empty).ToLower().Contains(w))));
        }
        #endregion

        #region Amounts
        private async Task ExecuteAskForPositionAmountCommand(object e)
        {
            // A tap that does not carry an ArticleModel, or arrives without ItemTappedEventArgs,
            // ends here.
            var article = (e as ItemTappedEventArgs)?.ItemData as ArticleModel;
            if (article == null)
            {
                return;
            }
            // Android takes the default keyboard, as in the scan prompt of the delivery note.
            var keyboard = Device.RuntimePlatform == Device.Android ? Keyboard.Default : Keyboard.Numeric;
            // The prompt starts from the current amount, or from "1" when no amount is set.
            string amount = await _dialogService.ShowPromptDialog("Menge", article.Number + "\n" + article.Description, keyboard, "OK", "Abbrechen", "Menge", -1, article.PositionAmount?.ToString() ?? "1");
            // A null answer, or text that does not parse as a decimal in the current culture,
            // leaves the amount unchanged. A parsed value, even 0 or a negative number, is taken
            // as it is.
            if (amount != null && Decimal.TryParse(amount, out decimal amountDecimal))
            {
                article.PositionAmount = amountDecimal;
                UpdateAddPositionsButton();
            }
        }

        private void ChangePositionAmount(ArticleModel article, decimal step)
        {
            if (article != null)
            {
                // No amount counts as 0, and the result never goes below 0. For example, null plus
                // 1 gives 1, 0 minus 1 gives 0, and 0.5 minus 1 gives 0.
                article.PositionAmount = Math.Max(0, (article.PositionAmount ?? 0) + step);
                UpdateAddPositionsButton();
            }
        }

        private List<ArticleModel> GetSelectedArticles()
        {
            // Reads all cached models, not only Articles, so picks made in groups or searches not
            // currently shown are included. Null and 0 amounts are left out.
            return _articleModels.Values.Where(i => i.PositionAmount.HasValue && i.PositionAmount != 0).ToList();
        }

        private void UpdateAddPositionsButton()
        {
            var count = GetSelectedArticles().Count;
            // The count follows the glyph after a space, so three picks give the glyph then " 3";
            // with no picks, the glyph stands alone.
            AddPositionsButtonText = count > 0 ? "\uF00C " + count : "\uF00C";
            PositionsButtonIsEnabled = count > 0;
        }
        #endregion

        #region Navigation
        private async Task ExecuteAddSelectedArticlesButtonClicked()
        {
            var selectedArticles = GetSelectedArticles();
            // With nothing picked, no event is raised and the page only closes.
            if (selectedArticles.Count > 0)
            {
                ArticleSelectionCommitted?.Invoke(this, selectedArticles);
            }
            await BackButtonPressed();
        }

        /// <summary>
        /// The selection is a modal page; back closes it without handing anything over.
        /// </summary>
        public override async Task BackButtonPressed()
        {
            // The first back press closes an open group picker and stays on the page.
            if (ArticleGroupFilterPickerIsOpen)
            {
                ArticleGroupFilterPickerIsOpen = false;
                return;
            }
            // Pops only when a modal page is open, since this page is shown modally.
            if (Application.Current.MainPage.Navigation.ModalStack.Count > 0)
            {
                await Application.Current.MainPage.Navigation.PopModalAsync();
            }
        }
        #endregion
    }
}
