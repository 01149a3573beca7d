/*
 * Builds the orders screen in code after InitializeComponent: a search bar, action buttons, three
 * dialog pickers, a count label and a list, each bound by property name to whatever BindingContext
 * the view receives. Taps, searches and list selection are forwarded to commands on that context
 * rather than handled here. The pickers open and close through two-way IsOpen bindings, and
 * ExecuteWhenClosed hooks each picker so that the matching MainViewModel command runs when its
 * IsOpen turns false. OrderFilterText, OrdersFilterButton and listView are assigned to members of
 * the class; the other controls exist only as constructor locals.
 */
using Syncfusion.ListView.XForms;
using Syncfusion.SfPicker.XForms;
using System;
using System.ComponentModel;
using System.Windows.Input;
using NortaTro.Models;
using NortaTro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    public partial class AllOrdersViewSFList : ContentView
    {
        public AllOrdersViewSFList()
        {
            // InitializeComponent runs first, and Content is reassigned at the end of the
            // constructor, so any content it set is replaced by the layout built here.
            InitializeComponent();

            OrderFilterText = new SearchBar
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 10, 0),
                FontSize = 14,
            };
            // The two-way binding lets typing update SearchedOrdersText and lets the view model
            // clear or change the bar; SearchOrdersCommand fires when the user submits a search.
            OrderFilterText.SetBinding(SearchBar.TextProperty, new Binding("SearchedOrdersText", BindingMode.TwoWay));
            OrderFilterText.SetBinding(SearchBar.SearchCommandProperty, new Binding("SearchOrdersCommand"));

            OrdersFilterButton = new Button();
            OrdersFilterButton.SetBinding(Button.TextProperty, new Binding("OrdersFilterButtonName"));
            OrdersFilterButton.SetBinding(Button.CommandProperty, new Binding("OrdersFilterButtonClicked"));

            var subTypeFilterButton = new Button();
            subTypeFilterButton.SetBinding(Button.TextProperty, new Binding("OrdersSubTypeFilterButtonName"));
            subTypeFilterButton.SetBinding(Button.CommandProperty, new Binding("OrdersSubTypeFilterButtonClicked"));

            var sortChoiceButton = new Button();
            sortChoiceButton.SetBinding(Button.TextProperty, new Binding("OrdersSortChoiceButtonName"));
            sortChoiceButton.SetBinding(Button.CommandProperty, new Binding("OrderSortChoiceButtonClickedCommand"));

            var addOrderButton = new Button();
            addOrderButton.SetBinding(Button.CommandProperty, new Binding("AddOrderButtonClicked"));
            // The add button's visibility follows settingCreateOrders on the context.
            addOrderButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("settingCreateOrders"));

            var openScanButton = new Button();
            openScanButton.SetBinding(Button.CommandProperty, new Binding("OpenScanButtonClicked"));

            var orderFilterPicker = new SfPicker
            {
                HeaderText = "Filter By:",
                PickerMode = PickerMode.Dialog,
            };
            orderFilterPicker.SetBinding(SfPicker.ItemsSourceProperty, new Binding("OrderFilters"));
            orderFilterPicker.SetBinding(SfPicker.SelectedItemProperty, new Binding("SelectedOrderFilter", BindingMode.TwoWay));
            // IsOpen is two-way, so setting OrdersFilterPickerIsOpen on the view model opens the
            // dialog, and closing the dialog writes false back; that change to false is what
            // ExecuteWhenClosed reacts to.
            orderFilterPicker.SetBinding(SfPicker.IsOpenProperty, new Binding("OrdersFilterPickerIsOpen", BindingMode.TwoWay));
            // The lambda reads the command when the picker closes, not now, so if the view model
            // replaces the command later, the replacement is the one that runs.
            ExecuteWhenClosed(orderFilterPicker, viewModel => viewModel.OrderFilterPickerClosedCommand);

            var orderSubTypeFilterPicker = new SfPicker
            {
                PickerMode = PickerMode.Dialog,
            };
            orderSubTypeFilterPicker.SetBinding(SfPicker.ItemsSourceProperty, new Binding("OrderSubTypeFilters"));
            orderSubTypeFilterPicker.SetBinding(SfPicker.SelectedItemProperty, new Binding("SelectedOrderSubTypeFilter", BindingMode.TwoWay));
            orderSubTypeFilterPicker.SetBinding(SfPicker.IsOpenProperty, new Binding("OrdersSubTypeFilterPickerIsOpen", BindingMode.TwoWay));
            ExecuteWhenClosed(orderSubTypeFilterPicker, viewModel => viewModel.OrderSubTypeFilterPickerClosedCommand);

            var orderSortChoicePicker = new SfPicker
            {
                HeaderText = "Sort By:",
                PickerMode = PickerMode.Dialog,
            };
            orderSortChoicePicker.SetBinding(SfPicker.ItemsSourceProperty, new Binding("OrderSortChoices"));
            orderSortChoicePicker.SetBinding(SfPicker.SelectedItemProperty, new Binding("SelectedOrderSortChoice", BindingMode.TwoWay));
            orderSortChoicePicker.SetBinding(SfPicker.IsOpenProperty, new Binding("OrdersSortChoicePickerIsOpen", BindingMode.TwoWay));
            ExecuteWhenClosed(orderSortChoicePicker, viewModel => viewModel.OrderSortChoicePickerClosedCommand);

            var ordersCountLabel = new Label
            {
                FontSize = 14,
            };
            // The label shows the number of orders, but it refreshes only when a change
            // notification for the Orders.Count path reaches the binding.
            ordersCountLabel.SetBinding(Label.TextProperty, new Binding("Orders.Count"));

            // Each row is a fixed 100 units tall. The template draws only a tinted row with a
            // 5-unit dark strip on its left and binds no order data.
            listView = new SfListView
            {
                Margin = new Thickness(0, 0, 0, 0),
                ItemSize = 100,
                ItemTemplate = new DataTemplate(() => new StackLayout
                {
                    Margin = new Thickness(10, 1, 10, 1),
                    Orientation = StackOrientation.Horizontal,
                    BackgroundColor = Color.FromHex("#F0F8FF"),
                    Children =
                    {
                        new BoxView { BackgroundColor = Color.FromHex("#171213"), WidthRequest = 5, VerticalOptions = LayoutOptions.FillAndExpand }
                    },
                }),
            };
            listView.SetBinding(SfListView.ItemsSourceProperty, new Binding("Orders"));
            listView.SetBinding(SfListView.SelectedItemProperty, new Binding("SelectedOrderListItem", BindingMode.TwoWay));
            // Tapping a row runs ShowOrderContextMenuCommand, while the two-way SelectedItem
            // binding keeps SelectedOrderListItem in step with the tapped row.
            listView.SetBinding(SfListView.TapCommandProperty, new Binding("ShowOrderContextMenuCommand"));

            // From top to bottom: search row, filter and sort buttons, the three pickers, the
            // count label and the list.
            Content = new StackLayout
            {
                Children =
                {
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { OrderFilterText, addOrderButton, openScanButton },
                    },
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { OrdersFilterButton, subTypeFilterButton, sortChoiceButton },
                    },
                    orderFilterPicker,
                    orderSubTypeFilterPicker,
                    orderSortChoicePicker,
                    ordersCountLabel,
                    listView,
                },
            };
        }

        /// <summary>
        /// Attaches a handler for the picker's whole lifetime. getCommand is applied to the current
        /// MainViewModel each time the picker closes.
        /// </summary>
        private static void ExecuteWhenClosed(SfPicker picker, Func<MainViewModel, ICommand> getCommand)
        {
            picker.PropertyChanged += (object sender, PropertyChangedEventArgs e) =>
            {
                // Skips every other property change and the opening change. For example, when the
                // user dismisses the dialog, IsOpen goes from true to false and the handler
                // continues.
                if (e.PropertyName != SfPicker.IsOpenProperty.PropertyName || picker.IsOpen)
                    return;

                // The context is read when the event fires; if it is null or not a MainViewModel,
                // nothing runs.
                var viewModel = picker.BindingContext as MainViewModel;
                if (viewModel == null)
                    return;

                var command = getCommand(viewModel);
                // The command always receives a null parameter and runs only when CanExecute(null)
                // allows it.
                if (command != null && command.CanExecute(null))
                    command.Execute(null);
            };
        }
    }
}
