/*
 * Builds the order list's row template in code as a ListViewTemplateCell whose view is a grid with
 * three rows: header, body and separator. Each label and the button bind to property paths on the
 * row's item, so one template serves every order. Header marker icons appear only while their
 * bound flag is true. Fonts and colours come from FindResource, which checks this view's resources
 * before the application's. The favorite button takes its command from listView's binding context
 * and receives the row item as its parameter.
 */
using NortaTro.Icons;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    public partial class AllOrdersView : ContentView
    {
        /// <summary>
        /// Each call creates a new cell with its own element tree. No values are set per order;
        /// everything arrives through bindings once the cell gets its BindingContext.
        /// </summary>
        private object LoadDataTemplate()
        {
            var cell = new ListViewTemplateCell();

            var rootGrid = new Grid();
            // Row 0 sizes to the header text. Row 1 is fixed at 65 units for the three body text
            // lines plus icons. Row 2 is 1 unit high for the separator.
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(65) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

            // Header: document number and state with local document markers
            var headerGrid = new Grid();
            // Children without Grid.SetRow default to row 0, so the body and separator below must
            // set their rows or they would overlap this header.
            Grid.SetRow(headerGrid, 0);
            // The Auto column holds only the document number. The Star column takes the remaining
            // width, letting the End-aligned state stack sit at the right edge.
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var documentNumberLabel = new Label
            {
                FontSize = 10,
                HorizontalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(documentNumberLabel, 0);
            documentNumberLabel.SetBinding(Label.TextProperty, "DocumentNumber");
            headerGrid.Children.Add(documentNumberLabel);

            var stateStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetColumn(stateStack, 1);

            var orderStateLabel = new Label { FontSize = 10 };
            orderStateLabel.SetBinding(Label.TextProperty, "OrderStateString");
            stateStack.Children.Add(orderStateLabel);

            // The order of these calls fixes the left-to-right order of the markers after the
            // state text.
            stateStack.Children.Add(CreateLocalIndicatorLabel(ModuleIcons.DeliveryNotes, "LocalExistingDeliveryNotes"));
            stateStack.Children.Add(CreateLocalIndicatorLabel(ModuleIcons.ProofOfPerformance, "LocalExistingProofsOfPerformance"));
            stateStack.Children.Add(CreateLocalIndicatorLabel(ModuleIcons.Documentation, "LocalExistingDocus"));
            stateStack.Children.Add(CreateLocalIndicatorLabel(ModuleIcons.OrderPartialGroups, "LocalExistingOrderPartialGroups"));

            headerGrid.Children.Add(stateStack);
            rootGrid.Children.Add(headerGrid);

            // Body: customer, description, address, type icon and favorite button
            var bodyGrid = new Grid();
            Grid.SetRow(bodyGrid, 1);
            // The text column is Star so it absorbs width changes. The icon and button columns
            // take only the width their content needs.
            bodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            bodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            bodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var textStack = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };
            Grid.SetColumn(textStack, 0);

            var nameLabel = new Label
            {
                FontSize = 14,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold
            };
            nameLabel.SetBinding(Label.TextProperty, "Name1");
            textStack.Children.Add(nameLabel);

            var descriptionLabel = new Label
            {
                FontSize = 12,
                TextColor = Color.Black
            };
            descriptionLabel.SetBinding(Label.TextProperty, "OrderDescription");
            textStack.Children.Add(descriptionLabel);

            var addressLabel = new Label
            {
                FontSize = 10,
                TextColor = Color.Black
            };
            addressLabel.SetBinding(Label.TextProperty, "AddressDeliveryTextLine");
            textStack.Children.Add(addressLabel);

            bodyGrid.Children.Add(textStack);

            var subTypeIconLabel = new Label
            {
                FontFamily = FindResource<string>("FontAwesomeRegular"),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(subTypeIconLabel, 1);
            subTypeIconLabel.SetBinding(Label.TextProperty, "SubTypeIcon");
            bodyGrid.Children.Add(subTypeIconLabel);

            var favoriteButton = new Button
            {
                BackgroundColor = Color.Transparent,
                Text = "\uF005",
                FontFamily = FindResource<string>("FontAwesomeRegular"),
                FontSize = 15,
                WidthRequest = 25,
                Padding = new Thickness(0, 0),
                Margin = new Thickness(0, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetColumn(favoriteButton, 2);
            favoriteButton.SetBinding(Button.TextColorProperty, "FavoriteIconColor");
            // Because the binding's source is listView, the path resolves against the list view's
            // BindingContext, not the row item, which has no such command.
            favoriteButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.ChangeOrderFavoriteStatusClicked", source: listView));
            // The "." path binds the whole row item, so the command receives the order being
            // toggled.
            favoriteButton.SetBinding(Button.CommandParameterProperty, ".");
            bodyGrid.Children.Add(favoriteButton);

            rootGrid.Children.Add(bodyGrid);

            // Separator
            var separatorFrame = new Frame
            {
                BorderColor = FindResource<Color>("Garrilix_blue"),
                WidthRequest = 1,
                Margin = new Thickness(10, 0),
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White
            };
            Grid.SetRow(separatorFrame, 2);
            rootGrid.Children.Add(separatorFrame);

            cell.View = rootGrid;
            return cell;
        }

        /// <summary>
        /// Returns a small icon label whose IsVisible binds to visibilityPath on the row item, so
        /// it shows only while that property is true.
        /// </summary>
        private Label CreateLocalIndicatorLabel(string icon, string visibilityPath)
        {
            var label = new Label
            {
                Text = icon,
                FontFamily = FindResource<string>("FontAwesomeRegular"),
                FontSize = 10,
                TextColor = FindResource<Color>("Garrilix_red")
            };
            label.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
            return label;
        }

        /// <summary>
        /// Looks in this view's Resources first, then the application's. A missing key returns
        /// default(T): null for string, the default Color for Color. A found value that is not a T
        /// makes the cast throw.
        /// </summary>
        private T FindResource<T>(string key)
        {
            if (Resources.TryGetValue(key, out var value) || Application.Current.Resources.TryGetValue(key, out value))
                return (T)value;
            return default(T);
        }
    }
}
