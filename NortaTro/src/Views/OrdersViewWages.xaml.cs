/*
 * Builds the orders panel in code: a title showing the order count, a search bar two-way bound to
 * SearchedOrdersText, and a single-select list whose taps run SetOrderButtonClicked. The list is
 * registered as "listView" so row templates can reach its binding context.
 */
using System;
using System.Linq;
using NortaTro.ViewModels;
using Syncfusion.ListView.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrdersViewWages : ContentView
    {
        /// <summary>
        /// Assigned only in InitializeComponent, which the constructor runs, so FocusSearchBar can
        /// use it.
        /// </summary>
        private SearchBar OrderFilterText;
        private SfListView listView;

        public OrdersViewWages()
        {
            InitializeComponent();
        }

        public void FocusSearchBar()
        {
            OrderFilterText.Focus();
        }

        /// <summary>
        /// The selected-item binding is one-way; taps reach the view model only through the
        /// ItemTapped command.
        /// </summary>
        private void InitializeComponent()
        {
            var rootGrid = new Grid();
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var headerGrid = new Grid
            {
                Margin = new Thickness(10, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(headerGrid, 0);
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var titleLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(titleLabel, 0);
            Grid.SetColumn(titleLabel, 0);
            titleLabel.SetBinding(Label.TextProperty, new Binding("Orders.Count", stringFormat: "Aufträge ({0})") { FallbackValue = "Aufträge" });
            headerGrid.Children.Add(titleLabel);

            OrderFilterText = new SearchBar
            {
                StyleId = "OrderFilterText",
                Placeholder = "Suche...",
                BackgroundColor = Color.White,
                TextColor = Color.Black
            };
            Grid.SetRow(OrderFilterText, 2);
            Grid.SetColumn(OrderFilterText, 0);
            Grid.SetColumnSpan(OrderFilterText, 2);
            OrderFilterText.SetBinding(SearchBar.TextProperty, new Binding("SearchedOrdersText", BindingMode.TwoWay));
            headerGrid.Children.Add(OrderFilterText);

            rootGrid.Children.Add(headerGrid);

            listView = new SfListView
            {
                StyleId = "listView",
                Margin = new Thickness(10, 0),
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Single,
                SelectionGesture = TouchGesture.Tap,
                AutoFitMode = AutoFitMode.DynamicHeight,
                ItemSpacing = new Thickness(2),
                SelectionBackgroundColor = Color.FromHex("#E1F1FA")
            };
            Grid.SetRow(listView, 1);
            listView.SetBinding(SfListView.ItemsSourceProperty, new Binding("Orders"));
            listView.SetBinding(SfListView.SelectedItemProperty, new Binding("SelectedOrderListItem", BindingMode.OneWay));

            var itemTappedBehavior = new EventToCommandBehavior();
            itemTappedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "ItemTapped");
            itemTappedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("SetOrderButtonClicked"));
            listView.Behaviors.Add(itemTappedBehavior);

            var selectedItemTemplate = new DataTemplate();
            var selectedItemLoader = new SelectedItemTemplateLoader
            {
                parentValues = new object[] { selectedItemTemplate, listView, rootGrid, this },
                root = this
            };
            ((Xamarin.Forms.Internals.IDataTemplate)selectedItemTemplate).LoadTemplate = selectedItemLoader.LoadDataTemplate;
            listView.SelectedItemTemplate = selectedItemTemplate;

            var itemTemplate = new DataTemplate();
            var itemLoader = new ItemTemplateLoader
            {
                parentValues = new object[] { itemTemplate, listView, rootGrid, this },
                root = this
            };
            ((Xamarin.Forms.Internals.IDataTemplate)itemTemplate).LoadTemplate = itemLoader.LoadDataTemplate;
            listView.ItemTemplate = itemTemplate;

            rootGrid.Children.Add(listView);

            // The row template finds the list by its name (its favourite button binds to the list's context).
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, new Xamarin.Forms.Internals.NameScope());
            Xamarin.Forms.Internals.NameScope.GetNameScope(this).RegisterName("listView", listView);

            Content = rootGrid;
        }
    }
}
