/*
 * Builds the documentation list page in code: a header with count, search, sort and a filter
 * toggle that shows three token combo boxes, a create button, the list, and a popup, with the
 * activity indicator layered above. Template loaders receive parentValues so their templates can
 * reach the page. Data triggers shrink the popup from 380 to 340 or 300 depending on
 * SettingDeleteDocus and MailButtonIsVisible.
 */
using System;
using System.Collections.Generic;
using Syncfusion.XForms.PopupLayout;
using NortaTro.Models;
using NortaTro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NortaTro.Data.Entities;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocuView : ContentPage
    {
        /// <summary>
        /// Builds the page in code; the constructor only forwards to InitializeComponent, which
        /// must finish before bindings resolve against the page's BindingContext.
        /// </summary>
        public DocuView()
        {
            InitializeComponent();
            // Bindings created in InitializeComponent resolve once this BindingContext is set.
            BindingContext = viewModel = NortaTro.ViewModels.Base.ViewModelLocator.Resolve<DocuViewModel>();
            // popupLayout is only assigned inside InitializeComponent, so this binding must follow
            // that call.
            popupLayout.SetBinding(SfPopupLayout.IsOpenProperty, nameof(DocuViewModel.DocuActionsAreOpen));
        }

        /// <summary>
        /// Order matters: named elements are created and registered in the name scope before
        /// templates and bindings reference them.
        /// </summary>
        private void InitializeComponent()
        {
            var docuMarginConverter = new DocuMarginConverter();

            var sharpAttributeLoader = new SharpAttributeTemplateLoader { root = this };
            var sharpAttributeTemplate = new DataTemplate(sharpAttributeLoader.LoadDataTemplate);
            sharpAttributeLoader.parentValues = new object[] { sharpAttributeTemplate, this };

            var roundAttributeLoader = new RoundAttributeTemplateLoader { root = this };
            var roundAttributeTemplate = new DataTemplate(roundAttributeLoader.LoadDataTemplate);
            roundAttributeLoader.parentValues = new object[] { roundAttributeTemplate, this };

            var rootGrid = new Grid();
            popupLayout = new SfPopupLayout();
            ToggleFilterVisibilityButton = new NortaTro.Helpers.ToggleButton();
            listView = new SfListView();
            BaseActivityIndicator = new ActivityIndicator();

            var nameScope = Xamarin.Forms.Internals.NameScope.GetNameScope(this) ?? new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);

            void RegisterName(string name, Element element)
            {
                nameScope.RegisterName(name, element);
                if (element.StyleId == null)
                {
                    element.StyleId = name;
                }
            }

            RegisterName("popupLayout", popupLayout);
            RegisterName("ToggleFilterVisibilityButton", ToggleFilterVisibilityButton);
            RegisterName("listView", listView);
            RegisterName("BaseActivityIndicator", BaseActivityIndicator);

            NavigationPage.SetHasBackButton(this, false);
            Resources.Add("DocuMarginConverter", docuMarginConverter);
            Resources.Add("SharpAttributeTemplate", sharpAttributeTemplate);
            Resources.Add("RoundAttributeTemplate", roundAttributeTemplate);

            rootGrid.BackgroundColor = Color.White;

            // Popup
            var popupView = new PopupView
            {
                ShowHeader = true,
                ShowFooter = false,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                ShowCloseButton = false,
                HeightRequest = 380
            };

            var inverseBoolConverter = (IValueConverter)Application.Current.Resources["InverseBoolConverter"];
            var popupViewStyle = new Style(typeof(PopupView));
            popupViewStyle.Triggers.Add(new DataTrigger(typeof(PopupView))
            {
                Binding = new Binding("SettingDeleteDocus"),
                Value = "False",
                Setters = { new Setter { Property = VisualElement.HeightRequestProperty, Value = 340d } }
            });
            popupViewStyle.Triggers.Add(new DataTrigger(typeof(PopupView))
            {
                Binding = new Binding("MailButtonIsVisible"),
                Value = "False",
                Setters = { new Setter { Property = VisualElement.HeightRequestProperty, Value = 340d } }
            });
            popupViewStyle.Triggers.Add(new DataTrigger(typeof(PopupView))
            {
                Binding = new MultiBinding
                {
                    Converter = (IMultiValueConverter)Application.Current.Resources["AllTrueMultiConverter"],
                    Bindings =
                    {
                        new Binding("SettingDeleteDocus", converter: inverseBoolConverter),
                        new Binding("MailButtonIsVisible", converter: inverseBoolConverter)
                    }
                },
                Value = "True",
                Setters = { new Setter { Property = VisualElement.HeightRequestProperty, Value = 300d } }
            });
            popupView.Style = popupViewStyle;

            var popupMargin = new OnPlatform<Thickness>();
            popupMargin.Platforms.Add(new On { Platform = new List<string> { Device.iOS }, Value = new Thickness(20) });
            popupMargin.Platforms.Add(new On { Platform = new List<string> { Device.Android, Device.UWP }, Value = new Thickness(10) });
            popupView.Margin = popupMargin;

            var popupHeaderLoader = new PopupHeaderTemplateLoader { root = this };
            var popupHeaderTemplate = new DataTemplate(popupHeaderLoader.LoadDataTemplate);
            popupHeaderLoader.parentValues = new object[] { popupHeaderTemplate, popupView, popupLayout, rootGrid, this };
            popupView.HeaderTemplate = popupHeaderTemplate;

            var popupContentLoader = new PopupContentTemplateLoader { root = this };
            var popupContentTemplate = new DataTemplate(popupContentLoader.LoadDataTemplate);
            popupContentLoader.parentValues = new object[] { popupContentTemplate, popupView, popupLayout, rootGrid, this };
            popupView.ContentTemplate = popupContentTemplate;

            popupLayout.PopupView = popupView;

            // Page content
            var contentGrid = new Grid { Padding = new Thickness(10, 10) };
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var headerStack = new StackLayout();
            Grid.SetRow(headerStack, 0);

            var fontAwesome = (string)Application.Current.Resources["FontAwesomeRegular"];
            var brandColor = (Color)Application.Current.Resources["Garrilix_blue"];

            var titleGrid = new Grid();
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var docuCountLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Start
            };
            docuCountLabel.SetBinding(Label.TextProperty, new Binding("Docus.Count", stringFormat: "Dokumentationen ({0})"));
            titleGrid.Children.Add(docuCountLabel);

            var infoButton = new Button
            {
                Text = "\uF05A",
                FontFamily = fontAwesome,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
                WidthRequest = 40,
                HeightRequest = 30,
                Padding = new Thickness(0),
                TextColor = brandColor,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(infoButton, 1);
            infoButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("SettingDocuInfoLink", converter: (IValueConverter)Application.Current.Resources["StringNullOrEmptyBoolConverter"]));
            infoButton.SetBinding(Button.CommandProperty, "ShowInfoLinkCommand");
            titleGrid.Children.Add(infoButton);

            headerStack.Children.Add(titleGrid);

            var inactiveDocusStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            inactiveDocusStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("InactiveDocusAvailable", BindingMode.TwoWay));

            inactiveDocusStack.Children.Add(new Label
            {
                Text = "ausgeblendete Dokus anzeigen: ",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Center
            });

            var showInactiveCheckBox = new SfCheckBox { VerticalOptions = LayoutOptions.Center };
            showInactiveCheckBox.SetBinding(SfCheckBox.IsCheckedProperty, new Binding("ShowInactiveDocus", BindingMode.TwoWay));
            inactiveDocusStack.Children.Add(showInactiveCheckBox);

            headerStack.Children.Add(inactiveDocusStack);

            var searchGrid = new Grid();
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var searchBar = new SearchBar
            {
                HorizontalOptions = LayoutOptions.Fill,
                Placeholder = "Suche..."
            };
            Grid.SetColumn(searchBar, 0);
            searchBar.SetBinding(SearchBar.TextProperty, new Binding("SearchedDocumentationsText", BindingMode.TwoWay));
            searchGrid.Children.Add(searchBar);

            var sortButton = new Button
            {
                Text = "\uF0DC",
                FontFamily = fontAwesome,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
                WidthRequest = 40,
                TextColor = brandColor,
                BackgroundColor = Color.Transparent
            };
            Grid.SetColumn(sortButton, 1);
            sortButton.SetBinding(VisualElement.IsVisibleProperty, "SortButtonIsEnabled");
            sortButton.SetBinding(Button.CommandProperty, "SortCommand");
            searchGrid.Children.Add(sortButton);

            ToggleFilterVisibilityButton.WidthRequest = 40;
            Grid.SetColumn(ToggleFilterVisibilityButton, 2);
            ToggleFilterVisibilityButton.Text = "\uF0B0";
            ToggleFilterVisibilityButton.FontFamily = fontAwesome;
            searchGrid.Children.Add(ToggleFilterVisibilityButton);

            headerStack.Children.Add(searchGrid);

            // Filters
            TokenSettings CreateTokenSettings()
            {
                return new TokenSettings
                {
                    BackgroundColor = brandColor,
                    TextColor = Color.White,
                    FontFamily = "Arial",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    DeleteButtonColor = Color.White
                };
            }

            EventToCommandBehavior CreateFilterBehavior()
            {
                var behavior = new EventToCommandBehavior();
                behavior.SetValue(EventToCommandBehavior.EventNameProperty, "SelectionChanged");
                behavior.SetBinding(EventToCommandBehavior.CommandProperty, "DocuFilterItemsSelectionChangedCommand");
                return behavior;
            }

            var filterStack = new StackLayout();
            filterStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsToggled", source: ToggleFilterVisibilityButton));

            var typeFilterComboBox = new SfComboBox
            {
                DisplayMemberPath = "Name",
                MultiSelectMode = MultiSelectMode.Token,
                TokensWrapMode = TokensWrapMode.Wrap,
                VerticalOptions = LayoutOptions.Center,
                EnableAutoSize = true,
                Watermark = "Nach Typen filtern...",
                IsSelectedItemsVisibleInDropDown = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsEditableMode = true
            };
            typeFilterComboBox.SetBinding(SfComboBox.DataSourceProperty, "DocuTypes");
            typeFilterComboBox.SetBinding(SfComboBox.SelectedItemProperty, new Binding("SelectedDocuTypes", BindingMode.TwoWay));
            typeFilterComboBox.Behaviors.Add(CreateFilterBehavior());
            typeFilterComboBox.TokenSettings = CreateTokenSettings();
            filterStack.Children.Add(typeFilterComboBox);

            var attributeFilterComboBox = new SfComboBox
            {
                DisplayMemberPath = "Name",
                MultiSelectMode = MultiSelectMode.Token,
                TokensWrapMode = TokensWrapMode.Wrap,
                VerticalOptions = LayoutOptions.Center,
                EnableAutoSize = true,
                Watermark = "Nach Attributen filtern...",
                IsSelectedItemsVisibleInDropDown = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsEditableMode = true
            };
            attributeFilterComboBox.SetBinding(SfComboBox.DataSourceProperty, "DocuAttributes");
            attributeFilterComboBox.SetBinding(SfComboBox.SelectedItemProperty, new Binding("SelectedDocuAttributes", BindingMode.TwoWay));
            attributeFilterComboBox.SetBinding(VisualElement.IsVisibleProperty, new Binding("DocuAttributes.Count", converter: (IValueConverter)Application.Current.Resources["CountToBoolConverter"]));
            attributeFilterComboBox.Behaviors.Add(CreateFilterBehavior());
            attributeFilterComboBox.TokenSettings = CreateTokenSettings();
            filterStack.Children.Add(attributeFilterComboBox);

            var stateFilterComboBox = new SfComboBox
            {
                DisplayMemberPath = "Name",
                MultiSelectMode = MultiSelectMode.Token,
                TokensWrapMode = TokensWrapMode.Wrap,
                VerticalOptions = LayoutOptions.Center,
                EnableAutoSize = true,
                Watermark = "Nach Status filtern...",
                IsSelectedItemsVisibleInDropDown = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsEditableMode = true
            };
            stateFilterComboBox.SetBinding(SfComboBox.DataSourceProperty, "DocuStates");
            stateFilterComboBox.SetBinding(SfComboBox.SelectedItemProperty, new Binding("SelectedDocuStates", BindingMode.TwoWay));
            stateFilterComboBox.Behaviors.Add(CreateFilterBehavior());
            stateFilterComboBox.TokenSettings = CreateTokenSettings();
            filterStack.Children.Add(stateFilterComboBox);

            headerStack.Children.Add(filterStack);
            contentGrid.Children.Add(headerStack);

            // New documentation button
            var createDocuGrid = new Grid { Margin = new Thickness(15, 5) };
            Grid.SetRow(createDocuGrid, 1);

            var createDocuButton = new Button();
            createDocuButton.SetBinding(Button.CommandProperty, "CreateDocuCommand");
            createDocuGrid.Children.Add(createDocuButton);

            var createDocuStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                InputTransparent = true
            };
            createDocuStack.Children.Add(new Label
            {
                Text = "\uF067",
                FontFamily = fontAwesome,
                FontSize = 20,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            });
            createDocuStack.Children.Add(new Label
            {
                Text = "neue Dokumentation",
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            });
            createDocuGrid.Children.Add(createDocuStack);
            contentGrid.Children.Add(createDocuGrid);

            // Documentation list
            Grid.SetRow(listView, 2);
            listView.SetBinding(SfListView.ItemsSourceProperty, "Docus");
            listView.FocusBorderThickness = new Thickness(0);
            listView.AutoFitMode = AutoFitMode.DynamicHeight;
            listView.SelectionMode = Syncfusion.ListView.XForms.SelectionMode.None;
            listView.IsScrollBarVisible = false;
            listView.ItemSpacing = new Thickness(2);
            listView.ItemTapped += listView_ItemTapped;

            var docuItemLoader = new DocuItemTemplateLoader { root = this };
            var docuItemTemplate = new DataTemplate(docuItemLoader.LoadDataTemplate);
            docuItemLoader.parentValues = new object[] { docuItemTemplate, listView, contentGrid, popupLayout, rootGrid, this };
            listView.ItemTemplate = docuItemTemplate;

            contentGrid.Children.Add(listView);

            popupLayout.Content = contentGrid;
            rootGrid.Children.Add(popupLayout);
            rootGrid.Children.Add(BaseActivityIndicator);
            Content = rootGrid;
        }
    }
}
