/*
 * Backs a screen that lists the partial groups of the currently active order. InitializeAsync
 * reads the active order and staff details from static App fields. When the order id parses to a
 * positive number, it loads that order's valid partial groups and converts each one into a model,
 * using both the group and article data services. Tapping a list item opens a choice dialog, and
 * only the edit choice acts. Both the edit choice and the add button navigate to
 * EditOrderPartialGroupViewModel, but only editing passes the tapped item along.
 */
using NortaTro.Data.Entities;
using NortaTro.Models;
using NortaTro.Services;
using NortaTro.Services.Data;
using NortaTro.Services.Dialog;
using NortaTro.Services.HttpRequest;
using NortaTro.Services.Message;
using NortaTro.ViewModels.Base;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;

namespace NortaTro.ViewModels
{
    public class OrderPartialGroupsViewModel : ViewModelBase
    {
        #region Private members

        /// <summary>
        /// Holds the parsed App.activeOrderId. It stays 0 when parsing fails, which makes
        /// InitializeAsync skip loading any groups.
        /// </summary>
        private int activeOrderGarrilixId = 0;
        private string _activeOrder;
        private ObservableCollection<OrderPartialGroupModel> _orderPartialGroups;
        #endregion

        #region Public members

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
        public ObservableCollection<OrderPartialGroupModel> OrderPartialGroups
        {
            get { return _orderPartialGroups; }
            set
            {
                if (_orderPartialGroups != value)
                {
                    _orderPartialGroups = value;
                    OnPropertyChanged("OrderPartialGroups");
                }
            }
        }
        #endregion

        #region Service declarations

        private OrderPartialGroupDataService _orderPartialGroupDataService { get; }

        #endregion

        #region Commands

        /// <summary>
        /// Each read of these properties builds a new Command. The async lambdas are not awaited by
        /// the command itself.
        /// </summary>
        public ICommand AddOrderPartialGroupButtonClickedCommand => new Command(async () => await ExecuteAddOrderPartialGroupButtonClickedCommand());
        public ICommand ShowOrderPartialGroupContextMenuCommand => new Command<object>(async (obj) => await ExecuteShowOrderPartialGroupContextMenuCommand(obj));

        #endregion

        #region Constructor

        public OrderPartialGroupsViewModel(IDialogService dialogService, INavigationService navigationService, IHttpRequestService httpRequestService, IMessageService messageService, LogService logService, OrderPartialGroupDataService orderPartialGroupDataService) : base(dialogService, navigationService, httpRequestService, messageService, logService)
        {
            _orderPartialGroupDataService = orderPartialGroupDataService;
        }

        #endregion

        #region Initialization

        public override async Task InitializeAsync(object navigationData)
        {
            IsBusy = true;
            await base.InitializeAsync(navigationData);
            // The TryParse result is ignored because failure writes 0 to the out value. For
            // example, an id of "abc" or null yields 0, and the guard below then skips the load.
            int.TryParse(App.activeOrderId, out activeOrderGarrilixId);
            this.ActiveOrder = App.activeOrderNumber + ": " + App.activeOrderName;
            this.Name = App.staffNumber + " " + App.staffName;
            if (activeOrderGarrilixId > 0)
            {
                var orderPartialGroupEntities = await _orderPartialGroupDataService.GetValidOrderPartialGroups(activeOrderGarrilixId);
                // A fresh collection is assigned before filling, so the setter raises one change
                // notification for the whole list. Each Add then notifies the bound list view
                // separately.
                this.OrderPartialGroups = new ObservableCollection<OrderPartialGroupModel>();

                // The article data service is resolved from the locator rather than injected,
                // because the conversion step needs it.
                var articleDataService = ViewModelLocator.Resolve<ArticleDataService>();
                foreach (var entity in orderPartialGroupEntities)
                {
                    // Conversions are awaited one entity at a time, so the items keep the order in
                    // which GetValidOrderPartialGroups returns them.
                    this.OrderPartialGroups.Add(await new OrderPartialGroupModel().ConvertFromEntity(entity, _orderPartialGroupDataService, articleDataService));
                }
            }
            IsBusy = false;
        }
        #endregion

        #region Methods

        public override async Task BackButtonPressed()
        {
            await HomeAsync(false);
        }

        private async Task ExecuteAddOrderPartialGroupButtonClickedCommand()
        {
            await _navigationService.NavigateToAsync<EditOrderPartialGroupViewModel>();
        }

        private async Task ExecuteShowOrderPartialGroupContextMenuCommand(object obj)
        {
            // obj must be an ItemTappedEventArgs, or the cast throws. If the tapped data is not an
            // OrderPartialGroupModel, `as` yields null and nothing happens.
            var orderPartialGroupModel = ((ItemTappedEventArgs)obj).ItemData as OrderPartialGroupModel;
            if (orderPartialGroupModel != null)
            {
                string[] choices = new string[] {
                        string.Format("Positionen ({0})", orderPartialGroupModel.Positions.Count),
                        "Bearbeiten"};
                // The dialog's result is compared to choices[1], so picking the positions entry or
                // cancelling leads to no action here.
                var choice = await _dialogService.ShowChoiceDialog(orderPartialGroupModel.Name, ChoiceDialogCancelButton, null, choices);

                if (choice == choices[1])
                {
                    await ExecuteEditOrderPartialGroupCommand(((ItemTappedEventArgs)obj).ItemData);
                }
            }
        }

        /// <summary>
        /// The tapped item is passed as navigation data to the edit view model, whereas the add
        /// command navigates without any data.
        /// </summary>
        public async Task ExecuteEditOrderPartialGroupCommand(object obj)
        {
            await _navigationService.NavigateToAsync<EditOrderPartialGroupViewModel>(obj);
        }

        #endregion
    }
}
