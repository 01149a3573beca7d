/*
 * Builds the view template for one appointment card in DashboardView: a three-row grid with a
 * title row, a details block and a bottom separator line. The factory lambda runs whenever the
 * template is realized and builds a new tree of labels and layouts each time, so cards never share
 * controls. All text comes from OneWay bindings to properties of the item set as the card's
 * BindingContext, looked up by name at runtime. Type and state appear together as "type - state"
 * at the right end of the title row.
 */
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NortaTro.Models;

namespace NortaTro.Views
{
    public partial class DashboardView : ContentView
    {
        /// <summary>
        /// Static and stateless: each call returns a new DataTemplate. The only outside state read
        /// is the application resource noted on the separator below.
        /// </summary>
        private static DataTemplate CreateAppointmentTemplate()
        {
            // Bindings are given only a path and no Source, so they resolve against the item bound
            // to the card. A renamed model property therefore breaks no build; the label just gets
            // no text.
            return new DataTemplate(() =>
            {
                // Row 0 sizes to the title, row 1 takes all remaining height for the details, and
                // row 2 is fixed at 1 unit for the separator. With three rows and one column,
                // every Children.Add below uses column 0 and picks a row.
                var grid = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition{ Height = GridLength.Auto},           // Title
                        new RowDefinition{ Height = GridLength.Star },         // Details
                        new RowDefinition{ Height = new GridLength(1) }         // Separator
                    },
                    BackgroundColor = Color.FromHex("#E1F1FA")
                };

                // The star column takes the width left over after the auto column is sized to fit
                // the type and state text. A long staff name is therefore limited to that leftover
                // width and does not push the status out of view.
                var titleGrid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star},
                        new ColumnDefinition { Width = GridLength.Auto },
                    },
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Fill,
                    Margin = new Thickness(0),
                    BackgroundColor = Color.FromHex("#E1F1FA")
                };

                var staffNameLabel = new Label { FontSize = 10 };

                staffNameLabel.SetBinding(Label.TextProperty, new Binding("StaffName", BindingMode.OneWay));
                staffNameLabel.HorizontalOptions = LayoutOptions.Start;

                // Children.Add(view, left, top) takes the column first, then the row.
                titleGrid.Children.Add(staffNameLabel, 0, 0);

                var typeLabel = new Label
                {
                    FontSize = 10,
                    HorizontalOptions = LayoutOptions.End
                };

                typeLabel.SetBinding(Label.TextProperty, new Binding("TypeString", BindingMode.OneWay));

                var stateLabel = new Label { FontSize = 10 };

                stateLabel.SetBinding(Label.TextProperty, new Binding("StateString", BindingMode.OneWay));
                stateLabel.HorizontalOptions = LayoutOptions.End;

                // The literal "-" label sits between the two bound labels, so an empty type or
                // state still leaves a dangling hyphen.
                titleGrid.Children.Add(new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        typeLabel,
                        new Label
                        {
                            FontSize = 10,
                            Text = "-",
                            HorizontalOptions = LayoutOptions.End
                        },
                        stateLabel
                    }
                }, 1, 0);

                // The whole title grid fills row 0 of the card.
                grid.Children.Add(titleGrid, 0, 0);

                var subjectLabel = new Label { FontSize = 14, TextColor = Color.Black, FontAttributes = FontAttributes.Bold };

                subjectLabel.SetBinding(Label.TextProperty, new Binding("Subject", BindingMode.OneWay));

                var dateLabel = new Label { FontSize = 12, TextColor = Color.Black };

                dateLabel.SetBinding(Label.TextProperty, new Binding("DateString", BindingMode.OneWay));

                var orderNumberLabel = new Label { FontSize = 10, TextColor = Color.Black };

                orderNumberLabel.SetBinding(Label.TextProperty, new Binding("OrderNumber", BindingMode.OneWay));

                var orderNameLabel = new Label { FontSize = 10, TextColor = Color.Black };

                orderNameLabel.SetBinding(Label.TextProperty, new Binding("OrderName1", BindingMode.OneWay));

                var deliveryAddressLabel = new Label { FontSize = 10, TextColor = Color.Black };

                deliveryAddressLabel.SetBinding(Label.TextProperty, new Binding("OrderAddressDeliveryTextLine", BindingMode.OneWay));

                // FillAndExpand lets this block fill the star row. Order number and name share one
                // horizontal line between the date and the delivery address.
                grid.Children.Add(new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.FromHex("#E1F1FA"),
                    Children =
                    {
                        subjectLabel,
                        dateLabel,
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children =
                            {
                                orderNumberLabel,
                                orderNameLabel
                            }
                        },
                        deliveryAddressLabel
                    }
                }, 0, 1);

                // Application.Current.Resources must hold "Garrilix_blue" before the first card is
                // created; otherwise the indexer throws when the template is realized.
                grid.Children.Add(new Frame
                {
                    BorderColor = (Color)Application.Current.Resources["Garrilix_blue"],
                    WidthRequest = 1,
                    Margin = new Thickness(10, 0),
                    VerticalOptions = LayoutOptions.Center
                }, 0, 2);

                // The grid is the root of the card; its outer size is set by the control that
                // realizes the template.
                return grid;
            });
        }
    }
}
