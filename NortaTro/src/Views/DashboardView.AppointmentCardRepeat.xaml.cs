/*
 * Builds, in code, a white card laid out as a three-row grid whose labels show properties of
 * whatever object becomes its binding context. LoadDataTemplate creates a fresh tree on each call
 * and returns it typed as object. Row 0 is a header with a name on the left and a type-dash-state
 * group on the right. Row 1 stacks the subject, date, order line and address. Row 2 holds a thin
 * divider coloured from a dynamic resource.
 */
using Xamarin.Forms;

namespace NortaTro.Views
{
    public partial class DashboardView : ContentView
    {
        private sealed partial class bpt
        {
            internal object LoadDataTemplate()
            {
                // Rows are Auto, Star and fixed 1: the header takes its measured height, the
                // divider row is one unit high, and the body gets whatever height is left.
                var root = new Grid();
                root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

                var headerGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Fill,
                    Margin = new Thickness(0),
                    BackgroundColor = Color.White
                };
                // Attached row and column values can be set before or after a child is added; any
                // child given no row or column sits in row 0, column 0.
                Grid.SetRow(headerGrid, 0);
                // The Star column takes the width the Auto column leaves over; with a 300-wide
                // card and an 80-wide type/state group, the staff name gets 220.
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var staffNameLabel = new Label
                {
                    FontSize = 10,
                    HorizontalOptions = LayoutOptions.Start
                };
                Grid.SetColumn(staffNameLabel, 0);
                // Bindings here name a property path only, so each resolves against the binding
                // context this tree inherits; a missing property leaves the label empty.
                staffNameLabel.SetBinding(Label.TextProperty, "StaffName");
                headerGrid.Children.Add(staffNameLabel);

                var typeStateLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                Grid.SetColumn(typeStateLayout, 1);

                var typeLabel = new Label
                {
                    FontSize = 10,
                    HorizontalOptions = LayoutOptions.End
                };
                typeLabel.SetBinding(Label.TextProperty, "TypeString");
                typeStateLayout.Children.Add(typeLabel);

                // The dash is fixed text, so it still shows when both neighbouring bound values
                // are empty.
                var separatorLabel = new Label
                {
                    Text = "-",
                    FontSize = 10,
                    HorizontalOptions = LayoutOptions.End
                };
                typeStateLayout.Children.Add(separatorLabel);

                var stateLabel = new Label
                {
                    FontSize = 10,
                    HorizontalOptions = LayoutOptions.End
                };
                stateLabel.SetBinding(Label.TextProperty, "StateString");
                typeStateLayout.Children.Add(stateLabel);

                headerGrid.Children.Add(typeStateLayout);
                root.Children.Add(headerGrid);

                // FillAndExpand lets the body fill the Star row below the header.
                var bodyLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.White
                };
                Grid.SetRow(bodyLayout, 1);

                var subjectLabel = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    FontAttributes = FontAttributes.Bold
                };
                subjectLabel.SetBinding(Label.TextProperty, "Subject");
                bodyLayout.Children.Add(subjectLabel);

                var dateLabel = new Label
                {
                    FontSize = 12,
                    TextColor = Color.Black
                };
                dateLabel.SetBinding(Label.TextProperty, "DateString");
                bodyLayout.Children.Add(dateLabel);

                // Order number and name sit side by side with the StackLayout's default spacing
                // between them.
                var orderLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };

                var orderNumberLabel = new Label
                {
                    FontSize = 10,
                    TextColor = Color.Black
                };
                orderNumberLabel.SetBinding(Label.TextProperty, "OrderNumber");
                orderLayout.Children.Add(orderNumberLabel);

                var orderNameLabel = new Label
                {
                    FontSize = 10,
                    TextColor = Color.Black
                };
                orderNameLabel.SetBinding(Label.TextProperty, "OrderName1");
                orderLayout.Children.Add(orderNameLabel);

                bodyLayout.Children.Add(orderLayout);

                var addressLabel = new Label
                {
                    FontSize = 10,
                    TextColor = Color.Black
                };
                addressLabel.SetBinding(Label.TextProperty, "OrderAddressDeliveryTextLine");
                bodyLayout.Children.Add(addressLabel);

                root.Children.Add(bodyLayout);

                // The frame is one unit wide and centred vertically in the one-unit row, inset 10
                // units on the left and right.
                var divider = new Frame
                {
                    WidthRequest = 1,
                    Margin = new Thickness(10, 0),
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(divider, 2);
                // A dynamic resource is looked up by key at runtime and re-applied if that
                // resource changes; with no matching key the border keeps its default colour.
                divider.SetDynamicResource(Frame.BorderColorProperty, "Garrilix_blue");
                root.Children.Add(divider);

                return root;
            }
        }
    }
}
