/*
 * Builds the article selection page in code: a group picker, a header with order details and
 * search, filter, close and add buttons, and a multi-select article list, each bound by property
 * name to the binding context.
 */
using NortaTro.ViewModels.Base;
using NortaTro.Data.Entities;
using NortaTro.Helpers;
using NortaTro.ViewModels;
using Syncfusion.ListView.XForms;
using Syncfusion.SfPicker.XForms;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [DesignTimeVisible(false)]
    public partial class ArticlesSelectionView : ContentPage
    {
        private SfListView listView;

        public ArticlesSelectionView(ArticleGroup articleGroup, int articleGroupFilterInitialIndex, bool positionsButtonIsEnabled)
        {
            InitializeComponent();
            // Every binding path above, such as Articles or SearchedArticlesText, resolves against
            // this view model, which receives the constructor's three arguments.
            BindingContext = ViewModelLocator.Resolve<ArticlesSelectionViewModel>(articleGroup, articleGroupFilterInitialIndex, positionsButtonIsEnabled);
        }

        private void InitializeComponent()
        {
            var pickerStyle = new Style(typeof(DynamicSfPicker));
            pickerStyle.Setters.Add(new Setter { Property = SfPicker.PickerWidthProperty, Value = new Binding("PickerWidth") });
            Resources = new ResourceDictionary();
            Resources.Add("AppPickerWidth", pickerStyle);

            var rootGrid = new Grid { BackgroundColor = Color.White };

            var articleGroupPicker = new DynamicSfPicker();
            articleGroupPicker.SetBinding(SfPicker.ItemsSourceProperty, new Binding("ArticleGroupFilters"));
            articleGroupPicker.SetBinding(SfPicker.SelectedItemProperty, new Binding("SelectedArticleGroupFilter", BindingMode.TwoWay));
            articleGroupPicker.SetValue(SfPicker.DisplayMemberPathProperty, "Name");
            articleGroupPicker.SetValue(SfPicker.HeaderTextProperty, "Artikelgruppe wählen");
            articleGroupPicker.SetBinding(SfPicker.IsOpenProperty, new Binding("ArticleGroupFilterPickerIsOpen", BindingMode.TwoWay));
            rootGrid.Children.Add(articleGroupPicker);

            var contentGrid = new Grid();
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    contentGrid.Margin = new Thickness(10, 40, 10, 10);
                    break;
                case Device.Android:
                case Device.UWP:
                    contentGrid.Margin = new Thickness(10, 10);
                    break;
            }
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var headerStack = new StackLayout();
            Grid.SetRow(headerStack, 0);

            var titleLabel = new Label
            {
                Text = "Materialauswahl",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.Black
            };
            headerStack.Children.Add(titleLabel);

            var orderLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.Black
            };
            Grid.SetRow(orderLabel, 1);
            var orderBinding = new MultiBinding { StringFormat = "Auftrag: {0} - {1}" };
            orderBinding.Bindings.Add(new Binding("ActiveOrderEntity.DocumentNumber"));
            orderBinding.Bindings.Add(new Binding("ActiveOrderEntity.Subject"));
            orderLabel.SetBinding(Label.TextProperty, orderBinding);
            headerStack.Children.Add(orderLabel);

            var searchBar = new SearchBar
            {
                HorizontalOptions = LayoutOptions.Fill,
                Placeholder = "Suche...",
                BackgroundColor = Color.White
            };
            Grid.SetRow(searchBar, 2);
            searchBar.SetBinding(SearchBar.TextProperty, new Binding("SearchedArticlesText"));
            headerStack.Children.Add(searchBar);

            contentGrid.Children.Add(headerStack);

            var closeButton = new Button
            {
                Style = (Style)Application.Current.Resources["CloseButtonStyle"],
                WidthRequest = 50,
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start
            };
            closeButton.SetBinding(Button.CommandProperty, new Binding("BackButtonClickedCommand"));
            contentGrid.Children.Add(closeButton);

            var articleGroupButton = new Button
            {
                Style = (Style)Application.Current.Resources["SelectionButtonStyle"]
            };
            Grid.SetRow(articleGroupButton, 1);
            articleGroupButton.SetBinding(Button.TextProperty, new Binding("ArticleGroupsFilterButtonName"));
            var articleGroupButtonBehavior = new EventToCommandBehavior();
            articleGroupButtonBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "Clicked");
            articleGroupButtonBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("ArticleGroupsFilterButtonClicked"));
            articleGroupButton.Behaviors.Add(articleGroupButtonBehavior);
            contentGrid.Children.Add(articleGroupButton);

            listView = new SfListView
            {
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple,
                AutoFitMode = AutoFitMode.DynamicHeight,
                ItemSpacing = new Thickness(5),
                ItemTemplate = new DataTemplate(LoadDataTemplate)
            };
            Grid.SetRow(listView, 2);
            // The row template (.RowTemplate) finds the list by its name, as a XAML x:Name would register it.
            NameScope.SetNameScope(this, new NameScope());
            ((INameScope)this).RegisterName("listView", listView);
            listView.SetBinding(SfListView.ItemsSourceProperty, new Binding("Articles"));
            var itemTappedBehavior = new EventToCommandBehavior();
            itemTappedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "ItemTapped");
            itemTappedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("AskForPositionAmountCommand"));
            listView.Behaviors.Add(itemTappedBehavior);
            contentGrid.Children.Add(listView);

            var addPositionsButton = new Button
            {
                Style = (Style)Application.Current.Resources["MediumButtonStyle"],
                FontFamily = (string)Application.Current.Resources["FontAwesomeRegular"],
                WidthRequest = 50,
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow(addPositionsButton, 2);
            addPositionsButton.SetBinding(Button.TextProperty, new Binding("AddPositionsButtonText"));
            addPositionsButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("PositionsButtonIsEnabled"));
            var addPositionsBehavior = new EventToCommandBehavior();
            addPositionsBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "Clicked");
            addPositionsBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("AddSelectedArticlesButtonClicked"));
            addPositionsButton.Behaviors.Add(addPositionsBehavior);
            contentGrid.Children.Add(addPositionsButton);

            rootGrid.Children.Add(contentGrid);
            rootGrid.Children.Add(new ActivityIndicator());

            Content = rootGrid;
        }
    }
}
