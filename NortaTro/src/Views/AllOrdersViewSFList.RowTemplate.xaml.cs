/*
 * Builds in code the visual for one row of the orders list. Each row is a three-row grid: a header
 * with the document number, the state text and icon markers for local data; a body with name,
 * description, address, a sub-type icon and a favourite button; and a thin separator. Every
 * element binds to the row's own binding context, except the favourite command, which is taken
 * from the list view passed to the constructor. Fonts and colours are looked up from application
 * resources by key, so those keys must exist before any row is built.
 */
using NortaTro.Icons;
using NortaTro.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    public partial class AllOrdersViewSFList : ContentView
    {

        private sealed class OrderItemTemplate
        {
            /// <summary>
            /// The list view whose binding context supplies the favourite command, which a row
            /// cannot reach through its own context (the row item).
            /// </summary>
            private readonly BindableObject listView;

            public OrderItemTemplate(BindableObject listView)
            {
                this.listView = listView;
            }

            /// <summary>
            /// Creates a fresh element tree on each call, so rows share no controls. Bindings
            /// resolve once the list assigns each row's binding context.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var root = new Grid();
                root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                // Auto-sized header, body filling the remaining height, and a fixed one-unit row
                // that holds only the separator.
                root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

                // Header: document number, state and markers for local data
                var header = new Grid();
                Grid.SetRow(header, 0);
                header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                // The number column sizes to its text, and the star column takes the rest, so the
                // end-aligned markers sit at the right edge.
                header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var documentNumber = new Label
                {
                    FontSize = 10d,
                    HorizontalOptions = LayoutOptions.Start
                };
                Grid.SetColumn(documentNumber, 0);
                documentNumber.SetBinding(Label.TextProperty, new Binding("DocumentNumber"));
                header.Children.Add(documentNumber);

                var markers = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.End
                };
                Grid.SetColumn(markers, 1);

                var orderState = new Label { FontSize = 10d };
                orderState.SetBinding(Label.TextProperty, new Binding("OrderStateString"));
                markers.Children.Add(orderState);

                // The markers follow the state text from left to right. Each one is visible only
                // while the bound property on the row item is true.
                markers.Children.Add(CreateMarker(ModuleIcons.DeliveryNotes, "LocalExistingDeliveryNotes"));
                markers.Children.Add(CreateMarker(ModuleIcons.ProofOfPerformance, "LocalExistingProofsOfPerformance"));
                markers.Children.Add(CreateMarker(ModuleIcons.Documentation, "LocalExistingDocus"));
                markers.Children.Add(CreateMarker(ModuleIcons.OrderPartialGroups, "LocalExistingOrderPartialGroups"));

                header.Children.Add(markers);
                root.Children.Add(header);

                // Body: customer, description, address, type icon and favourite button
                var body = new Grid();
                Grid.SetRow(body, 1);
                body.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                body.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                // Texts stretch in the first column, while the icon and button columns size to
                // their content and stay at the right edge.
                body.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var texts = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };
                Grid.SetColumn(texts, 0);

                var name = new Label
                {
                    FontSize = 14d,
                    TextColor = Color.Black,
                    FontAttributes = FontAttributes.Bold
                };
                name.SetBinding(Label.TextProperty, new Binding("Name1"));
                texts.Children.Add(name);

                var description = new Label
                {
                    FontSize = 12d,
                    TextColor = Color.Black
                };
                description.SetBinding(Label.TextProperty, new Binding("OrderDescription"));
                texts.Children.Add(description);

                var address = new Label
                {
                    FontSize = 10d,
                    TextColor = Color.Black
                };
                address.SetBinding(Label.TextProperty, new Binding("AddressDeliveryTextLine"));
                texts.Children.Add(address);

                body.Children.Add(texts);

                // Shows a glyph supplied as text by the row item, so the item decides which icon
                // appears.
                var subTypeIcon = new Label
                {
                    FontFamily = (string)Resource("FontAwesomeRegular"),
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(subTypeIcon, 1);
                subTypeIcon.SetBinding(Label.TextProperty, new Binding("SubTypeIcon"));
                body.Children.Add(subTypeIcon);

                var favoriteButton = new Button
                {
                    BackgroundColor = Color.Transparent,
                    Text = "\uF005",
                    FontFamily = (string)Resource("FontAwesomeRegular"),
                    FontSize = 15d,
                    WidthRequest = 25d,
                    Padding = new Thickness(0d, 0d),
                    Margin = new Thickness(0d, 0d),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End
                };
                Grid.SetColumn(favoriteButton, 2);
                // The glyph is fixed, so the favourite state shows only through this bound colour.
                favoriteButton.SetBinding(Button.TextColorProperty, new Binding("FavoriteIconColor"));
                // This path is resolved against the list view rather than the row, which makes the
                // command come from the list's context. Passing "." as the parameter hands the
                // command the row's own item, so it knows which entry to toggle.
                favoriteButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.ChangeOrderFavoriteStatusClicked", source: listView));
                favoriteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                body.Children.Add(favoriteButton);

                root.Children.Add(body);

                // Separator line
                var separator = new Frame
                {
                    BorderColor = (Color)Resource("Garrilix_blue"),
                    WidthRequest = 1d,
                    Margin = new Thickness(10d, 0d),
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.White
                };
                Grid.SetRow(separator, 2);
                root.Children.Add(separator);

                return root;
            }

            /// <summary>
            /// Shared by all four header markers, so each marker gets the same font, size and
            /// colour and differs only in glyph and visibility path.
            /// </summary>
            private static Label CreateMarker(string icon, string visibilityPath)
            {
                var marker = new Label
                {
                    Text = icon,
                    FontFamily = (string)Resource("FontAwesomeRegular"),
                    FontSize = 10d,
                    TextColor = (Color)Resource("Garrilix_red")
                };
                marker.SetBinding(VisualElement.IsVisibleProperty, new Binding(visibilityPath));
                return marker;
            }

            /// <summary>
            /// Needs Application.Current to be set. The dictionary indexer throws if the key is
            /// absent, and callers cast the result, so a value of the wrong type fails at the cast.
            /// </summary>
            private static object Resource(string key)
            {
                return Application.Current.Resources[key];
            }
        }
    }
}
