/*
 * Supplies the parts of DocuView that its code-built layout refers to: fields for the view model,
 * popup, list, filter toggle and activity indicator, the event handlers, and small loader classes.
 * The loaders create each row, attribute token and popup part when a template is instantiated.
 * Handlers and loaders all go through the shared viewModel field. Tapping a row sets SelectedDocu
 * and opens the actions; the popup's close button closes them, and the back button is handed to
 * the view model. The visibility checkbox writes SelectedDocu back. Each loader reaches page
 * resources, the view model and LoadDocuActionsTemplate through its root reference to the page.
 */
using System;
using Syncfusion.ListView.XForms;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;
using Syncfusion.XForms.PopupLayout;
using NortaTro.Helpers;
using NortaTro.Models;
using NortaTro.ViewModels;
using Xamarin.Forms;

namespace NortaTro.Views
{
    /// <summary>
    /// What DocuView's code-built page names but does not hold: its named elements, the row tap
    /// and visibility handlers, and the template loaders of the list, the actions popup and the
    /// attributes.
    /// </summary>
    public partial class DocuView
    {
        /// <summary>
        /// Every handler and loader dereferences this field, so it must be assigned before the page
        /// appears or any template loads.
        /// </summary>
        private DocuViewModel viewModel;
        private SfPopupLayout popupLayout;
        private NortaTro.Helpers.ToggleButton ToggleFilterVisibilityButton;
        private SfListView listView;
        private ActivityIndicator BaseActivityIndicator;

        /// <summary>
        /// async void because the override cannot return a task. The refresh completes after the
        /// page is shown, and an exception from RefreshAsync is not caught here.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await viewModel.RefreshAsync();
        }

        /// <summary>
        /// A tapped documentation opens its actions.
        /// </summary>
        private void listView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The as-cast gives null for item data that is not a DocuListModel. The next line then
            // keeps the actions closed instead of opening them for nothing.
            viewModel.SelectedDocu = e.ItemData as DocuListModel;
            viewModel.DocuActionsAreOpen = viewModel.SelectedDocu != null;
        }

        /// <summary>
        /// Returning true stops the platform from popping the page, so the view model closes open
        /// actions first and otherwise goes home.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            viewModel.BackButtonPressed();
            return true;
        }

        /// <summary>
        /// Runs on each checkbox change and passes the current SelectedDocu, so it depends on a row
        /// having been tapped before.
        /// </summary>
        private async void VisibleCheckboxStateChanged(object sender, EventArgs e)
        {
            await viewModel.SetDocuVisibleAsync(viewModel.SelectedDocu);
        }

        /// <summary>
        /// Shared helper for the small right-aligned header labels. A null fontFamily leaves the
        /// default font.
        /// </summary>
        private static Label Small(string path, string fontFamily = null)
        {
            var label = new Label { FontSize = 10, HorizontalOptions = LayoutOptions.End, FontFamily = fontFamily };
            label.SetBinding(Label.TextProperty, path);
            return label;
        }

        /// <summary>
        /// A row: creator, state and sync state, then number and subject, members and attributes,
        /// indented by its depth.
        /// </summary>
        private sealed class DocuItemTemplateLoader
        {
            /// <summary>
            /// Set by whoever creates the loader. Only root is read here: for page resources and
            /// the attribute template.
            /// </summary>
            internal DocuView root;
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                var fontAwesome = (string)Application.Current.Resources["FontAwesomeRegular"];
                // Used below so that the state label follows whether StateString is null or empty.
                var stringToBool = (IValueConverter)Application.Current.Resources["StringNullOrEmptyBoolConverter"];

                var header = new StackLayout { Orientation = StackOrientation.Horizontal };
                var userName = new Label { FontSize = 10, HorizontalOptions = LayoutOptions.StartAndExpand };
                userName.SetBinding(Label.TextProperty, "CreateUserName");
                header.Children.Add(userName);
                header.Children.Add(new ActivityStateLabel());
                var hidden = new Label { Text = "\uF070", FontFamily = fontAwesome, FontSize = 10 };
                // The hide marker's visibility is the inverse of the item's Visible value, through
                // an application converter.
                hidden.SetBinding(VisualElement.IsVisibleProperty, new Binding("Visible", converter: (IValueConverter)Application.Current.Resources["InverseBoolConverter"]));
                header.Children.Add(hidden);
                var state = Small("StateString");
                state.SetBinding(VisualElement.IsVisibleProperty, new Binding("StateString", converter: stringToBool));
                header.Children.Add(state);
                header.Children.Add(Small("SyncStateIcon", fontAwesome));

                var info = new Label { FontSize = 14, FontAttributes = FontAttributes.Bold };
                info.SetBinding(Label.TextProperty, "DocuInfo");

                var members = new Label { FontSize = 10, Margin = new Thickness(5, 2) };
                members.SetBinding(Label.TextProperty, "MemberInfo");
                members.SetBinding(VisualElement.IsVisibleProperty, "MemberInfoVisible");

                var attributes = new FlexLayout { Wrap = FlexWrap.Wrap };
                attributes.SetBinding(BindableLayout.ItemsSourceProperty, "DocuAttributes");
                // The platform is checked each time a row is built. UWP gets the square attribute
                // template; every other platform gets the rounded one. Both are read from the
                // page's resources.
                BindableLayout.SetItemTemplate(attributes, (DataTemplate)root.Resources[Device.RuntimePlatform == Device.UWP ? "SharpAttributeTemplate" : "RoundAttributeTemplate"]);

                // The final BoxView draws a one-unit separator line under each documentation.
                var content = new StackLayout { Spacing = 1, Children = { header, info, members, attributes, new BoxView { HeightRequest = 1, Color = (Color)Application.Current.Resources["Garrilix_blue"] } } };
                var cell = new Grid { Padding = new Thickness(2), BackgroundColor = Color.White, Children = { content } };
                // Binding to "." passes the whole item to DocuMarginConverter, which derives the
                // row's margin, and so its indentation, from it.
                cell.SetBinding(View.MarginProperty, new Binding(".", converter: (IValueConverter)root.Resources["DocuMarginConverter"]));
                return new ViewCell { View = cell };
            }
        }

        /// <summary>
        /// An attribute as a rounded token.
        /// </summary>
        private sealed class RoundAttributeTemplateLoader
        {
            internal DocuView root;
            internal object[] parentValues;

            internal object LoadDataTemplate() => Token(10);

            /// <summary>
            /// Shared by both attribute loaders; only the corner radius differs: 10 for rounded
            /// tokens and 0 for square ones.
            /// </summary>
            internal static View Token(float cornerRadius)
            {
                var name = new Label { FontSize = 10, TextColor = Color.White };
                name.SetBinding(Label.TextProperty, "Name");
                return new Frame
                {
                    Padding = new Thickness(6, 2),
                    Margin = new Thickness(0, 0, 3, 3),
                    CornerRadius = cornerRadius,
                    HasShadow = false,
                    BackgroundColor = (Color)Application.Current.Resources["Garrilix_blue"],
                    Content = name,
                };
            }
        }

        /// <summary>
        /// An attribute as a square token.
        /// </summary>
        private sealed class SharpAttributeTemplateLoader
        {
            internal DocuView root;
            internal object[] parentValues;

            /// <summary>
            /// Reuses the rounded builder with radius 0, so both token styles stay identical apart
            /// from their corners.
            /// </summary>
            internal object LoadDataTemplate() => RoundAttributeTemplateLoader.Token(0);
        }

        /// <summary>
        /// The popup's header: the tapped documentation and a button that closes the actions.
        /// </summary>
        private sealed class PopupHeaderTemplateLoader
        {
            internal DocuView root;
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                var title = new Label { FontSize = 16, TextColor = Color.White, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.StartAndExpand };
                // The path goes through SelectedDocu, so the header's binding context must be an
                // object that has that property, such as the view model, not a list item.
                title.SetBinding(Label.TextProperty, "SelectedDocu.DocuInfo");
                var close = new Button { Style = (Style)Application.Current.Resources["CloseButtonStyle"] };
                // Closing only sets DocuActionsAreOpen to false; SelectedDocu keeps its value
                // until the next tap.
                close.Clicked += (s, e) => root.viewModel.DocuActionsAreOpen = false;
                return new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(10, 5),
                    BackgroundColor = (Color)Application.Current.Resources["Garrilix_blue"],
                    Children = { title, close },
                };
            }
        }

        /// <summary>
        /// The popup's content: the actions of the tapped documentation.
        /// </summary>
        private sealed class PopupContentTemplateLoader
        {
            internal DocuView root;
            internal object[] parentValues;

            /// <summary>
            /// Builds the popup content with the page's own LoadDocuActionsTemplate, reached
            /// through root.
            /// </summary>
            internal object LoadDataTemplate() => root.LoadDocuActionsTemplate();
        }
    }
}
