/*
 * Code-behind for a page that lists documents for an entity built from an order, a static data
 * item or a client, backed by a DocuViewModel that is also its binding context. On each appearance
 * it loads documents while the list is empty, hooks the shell back button so it opens a modal
 * form, and asks the view model to create a document of the type named in the page parameters. The
 * row buttons pass their row's DocuListModel to the view model to archive or remove it. A nested
 * template class builds each list cell in code and resolves converters, fonts and colors from the
 * page's resources, falling back to the application's.
 */
using Telerik.XamarinForms.DataControls.ListView;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using NortaTro.Data.Repositories;
using NortaTro.ViewModels;
using System;
using NortaTro.Helpers;
using Telerik.XamarinForms.DataControls.ListView.PullToRefresh;
using NortaTro.Models;
using Syncfusion.ListView.XForms;
using Xamarin.Forms.Internals;
using Syncfusion.Data;
using Telerik.XamarinForms.Common.Data;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocuView : ContentPage
	{
		/// <summary>
		/// Same instance as the BindingContext; every handler below works through it, so the
		/// constructors must set it before OnAppearing runs.
		/// </summary>
		DocuViewModel viewmodel;
        /// <summary>
        /// Back button found on the last appearance, kept so its Clicked handler can be detached
        /// before a new button is looked up; null when none was found.
        /// </summary>
        Button PageBackButton;

        /// <summary>
        /// Null when a constructor receives a null entity; it is passed to the view model as is.
        /// </summary>
        Ixrira.u.DS.OrderApi.Order _entity;
        /// <summary>
        /// Wraps the item in a new Order; a null item gives a null entity instead of an exception.
        /// </summary>
        public DocuView(Ixrira.u.DS.OrderApi.StaticDataItem entity)
		{
			InitializeComponent();
            _entity = entity != null? new Ixrira.u.DS.OrderApi.Order(entity): null;
            BindingContext = viewmodel = new DocuViewModel(this, _entity, null, forceShowOthers: false);
        }
        public DocuView(Ixrira.u.DS.OrderApi.PersonApi.Client entity)
        {
            InitializeComponent();
            _entity = entity != null ? new Ixrira.u.DS.OrderApi.Order(entity) : null;
            BindingContext = viewmodel = new DocuViewModel(this, _entity, null, forceShowOthers: false);
        }
	    /// <summary>
	    /// Uses the given order directly, without wrapping it.
	    /// </summary>
	    public DocuView (Ixrira.u.DS.OrderApi.Order entity, DocuType? defaultType = null, bool? forceNew = false)
	    {
            _entity = entity;
		    InitializeComponent ();
            BindingContext = viewmodel = new DocuViewModel(this, _entity, null, forceShowOthers: false);
        }

		protected override async void OnAppearing()
        {
			base.OnAppearing();

            if (PageBackButton != null)
            {
                PageBackButton.Clicked -= CloseFormButton_ButtonClicked;
            }
            PageBackButton = this.GetPageBackButton();

            // Loads only while the list is empty, so returning to the page keeps the documents
            // already loaded instead of fetching them again.
            if (viewmodel.Documents.Count == 0)
            {
                await viewmodel.LoadDataAsync();
            }

            // The handler is attached on every appearance after being detached from the previous
            // button, so it is never attached twice.
            if (PageBackButton != null)
            {
                PageBackButton.Clicked += CloseFormButton_ButtonClicked;
                PageBackButton.Text = "< Powrót";
            }

            // Starts as INVOICE_NEW and is replaced only when the page parameters hold a non-null
            // DOCUMENT entry; with no parameters set, Create receives INVOICE_NEW.
            DocuType? defaultType = DocuType.INVOICE_NEW;
            if (PageParams.PageParameters != null && PageParams.PageParameters.ContainsKey(Parameters.DOCUMENT) && PageParams.PageParameters[Parameters.DOCUMENT] != null)
            {
                defaultType = (DocuType?)PageParams.PageParameters[Parameters.DOCUMENT];
            }

            if (defaultType != null)
            {
                // When the NEW parameter is true the document is created in Local_edit state; when
                // it is missing or false (the default passed here) the state argument is null.
                await viewmodel.Create((DocuType)defaultType, (PageParams.GetDefault(Parameters.NEW, false) ? Ixrira.u.DS.OrderApi.Order.OrderState.Local_edit : (Ixrira.u.DS.OrderApi.Order.OrderState?)null));
            }
        }

        void CloseFormButton_ButtonClicked(object sender, EventArgs e)
        {
            // Shows the tab bar again before the modal form opens.
            Shell.SetTabBarIsVisibleNoAnimation(this, true);

            // Detached here, so further clicks on this button do nothing until OnAppearing
            // attaches the handler again.
            PageBackButton.Clicked -= CloseFormButton_ButtonClicked;
            PageBackButton.Text = "Wyjście";

            // The form from FormsHolder is wrapped in a NavigationPage so it gets its own
            // navigation stack inside the modal.
            MasterView.OpenFormModal(new NavigationPage(FormsHolder.GetForm()));
        }

		protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Clears the list's help icon and header template when the page goes away.
            listView.ScrollDownHelpIcon = null;
            listView.ScrollDownHelpIcon = null;
            listView.HeaderTemplate = null;
            listView.HeaderTemplate = null;
        }

        private async void Archive_Clicked(object sender, EventArgs e)
        {
            // The button's parent carries the row's binding context; the cast throws if that
            // context is not a DocuListModel.
            var buttonselectionChangedSender = (Button)sender;
            var docuListModel = (DocuListModel)buttonselectionChangedSender.Parent.BindingContext;

            await viewmodel.ArchiveDocument(docuListModel);
        }

        private async void Delete_Clicked(object sender, EventArgs e)
        {
            var buttonselectionChangedSender = (Button)sender;
            // Same lookup as in Archive_Clicked; the row model is handed to the view model for
            // removal.
            var docuListModel = (DocuListModel)buttonselectionChangedSender.Parent.BindingContext;

            await viewmodel.RemoveDocument(docuListModel);
        }

        private sealed partial class DocuListItemTemplate
        {
            /// <summary>
            /// Builds one list cell entirely in code: a header grid, the document and member info
            /// labels, and an attribute flex layout are stacked in row 0, with a separator in row
            /// 1, all wrapped in a padded white grid inside a ViewCell.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Null when no DocuView is among the parent values; every resource lookup then
                // goes to the application resources, and the margin converter gets a null
                // parameter.
                var page = parentValues?.OfType<DocuView>().FirstOrDefault();

                var userNameLabel = new Label { FontSize = 10 };
                userNameLabel.SetBinding(Label.TextProperty, new Binding("CreateUserName"));
                userNameLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("CreateUserName", converter: (IValueConverter)FindResource(page, "StringNullOrEmptyBoolConverter")));

                var mailCounterLabel = new MailCounterLabel();
                Grid.SetColumn(mailCounterLabel, 1);

                var activityStateLabel = new ActivityStateLabel();
                Grid.SetColumn(activityStateLabel, 2);

                var hiddenIconLabel = new Label
                {
                    Text = "\uF070",
                    FontFamily = (string)FindResource(page, "FontAwesomeRegular"),
                    FontSize = 10,
                    HorizontalOptions = LayoutOptions.End
                };
                // Its visibility goes through InverseBoolConverter, so it follows the inverse of
                // the item's Visible value.
                hiddenIconLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Visible", converter: (IValueConverter)FindResource(page, "InverseBoolConverter")));
                Grid.SetColumn(hiddenIconLabel, 3);

                var stateLabel = new Label
                {
                    FontSize = 10,
                    HorizontalOptions = LayoutOptions.End,
                    HorizontalTextAlignment = TextAlignment.End
                };
                stateLabel.SetBinding(Label.TextProperty, new Binding("StateString"));
                stateLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("StateString", converter: (IValueConverter)FindResource(page, "StringNullOrEmptyBoolConverter")));
                Grid.SetColumn(stateLabel, 4);

                var syncStateIconLabel = new Label
                {
                    StyleId = "SyncStateIconLabel",
                    HorizontalOptions = LayoutOptions.End,
                    FontFamily = (string)FindResource(page, "FontAwesomeRegular"),
                    Margin = new Thickness(0, -2)
                };
                syncStateIconLabel.SetBinding(Label.TextProperty, new Binding("SyncStateIcon"));
                Grid.SetColumn(syncStateIconLabel, 5);

                // One star column followed by five auto columns gives columns 0 to 5: the user
                // name, left in column 0, takes the remaining width, and the five labels set to
                // columns 1 to 5 size to their content on the right.
                var headerGrid = new Grid { Margin = new Thickness(0) };
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                for (int column = 0; column < 5; column++)
                {
                    headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                }
                headerGrid.Children.Add(userNameLabel);
                headerGrid.Children.Add(mailCounterLabel);
                headerGrid.Children.Add(activityStateLabel);
                headerGrid.Children.Add(hiddenIconLabel);
                headerGrid.Children.Add(stateLabel);
                headerGrid.Children.Add(syncStateIconLabel);

                var docuInfoLabel = new Label
                {
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold
                };
                docuInfoLabel.SetBinding(Label.TextProperty, new Binding("DocuInfo"));

                var memberInfoLabel = new Label
                {
                    Margin = new Thickness(5, 2),
                    FontSize = 10
                };
                memberInfoLabel.SetBinding(Label.TextProperty, new Binding("MemberInfo"));
                memberInfoLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("MemberInfoVisible"));

                DataTemplate attributeTemplate = null;
                // Only iOS and Android pick RoundAttributeTemplate and only UWP picks
                // SharpAttributeTemplate; any other platform leaves the item template null.
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                    case Device.Android:
                        attributeTemplate = (DataTemplate)FindResource(page, "RoundAttributeTemplate");
                        break;
                    case Device.UWP:
                        attributeTemplate = (DataTemplate)FindResource(page, "SharpAttributeTemplate");
                        break;
                }

                var attributesLayout = new FlexLayout();
                attributesLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("DocuAttributes"));
                // Visibility follows the number of attributes through CountToBoolConverter.
                attributesLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("DocuAttributes.Count", converter: (IValueConverter)FindResource(page, "CountToBoolConverter")));
                BindableLayout.SetItemTemplate(attributesLayout, attributeTemplate);

                var contentLayout = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };
                Grid.SetRow(contentLayout, 0);
                contentLayout.Children.Add(headerGrid);
                contentLayout.Children.Add(docuInfoLabel);
                contentLayout.Children.Add(memberInfoLabel);
                contentLayout.Children.Add(attributesLayout);

                var separatorFrame = new Frame
                {
                    BorderColor = (Color)FindResource(page, "Garrilix_blue"),
                    WidthRequest = 1,
                    Margin = new Thickness(10, 0),
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.White
                };
                Grid.SetRow(separatorFrame, 1);

                var innerGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(1)
                };
                // Three rows: content, a 1-unit row for the separator, and a third auto row that
                // holds no child.
                innerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                innerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                innerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                innerGrid.Children.Add(contentLayout);
                innerGrid.Children.Add(separatorFrame);

                var cellGrid = new Grid
                {
                    Padding = new Thickness(2),
                    BackgroundColor = Color.White
                };
                // Binds to the whole item with path "." so DocuMarginConverter receives the entire
                // row model, with the page's list view as the parameter; that parameter is null
                // when no page was found.
                cellGrid.SetBinding(View.MarginProperty, new Binding(".", converter: (IValueConverter)FindResource(page, "DocuMarginConverter"), converterParameter: page?.listView));
                cellGrid.Children.Add(innerGrid);

                var cell = new ViewCell { View = cellGrid };
                // The label is registered in a name scope set on the cell, so it can be looked up
                // within that cell by the name SyncStateIconLabel, which matches its StyleId.
                var nameScope = new NameScope();
                NameScope.SetNameScope(cell, nameScope);
                ((INameScope)nameScope).RegisterName("SyncStateIconLabel", syncStateIconLabel);
                return cell;
            }

            /// <summary>
            /// Looks in the page's own resources first, then falls back to
            /// Application.Current.Resources with the same key, so a page-level resource overrides
            /// an application-level one.
            /// </summary>
            static object FindResource(DocuView page, string key)
            {
                if (page != null && page.Resources != null && page.Resources.TryGetValue(key, out var value))
                {
                    return value;
                }
                return Application.Current.Resources[key];
            }
        }
    }
}
