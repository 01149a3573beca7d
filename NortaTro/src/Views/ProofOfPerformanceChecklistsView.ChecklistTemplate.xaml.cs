/*
 * Builds the item template for a list of checklists in code. Each item is a white card with three
 * rows: a tappable header showing the checklist's name and an open/close icon, a one-unit divider,
 * and a collapsible area holding a nested multi-select list of the checklist's fields. A header
 * tap sends the item to a command read from the BindingContext of `listView`, so that view's
 * context must expose OpenChecklistClickedCommand. Colors and fonts come from FindResource, which
 * looks in this view's resources before the application's.
 */
using NortaTro.Models;
using NortaTro.ViewModels;
using Syncfusion.ListView.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    public partial class ProofOfPerformanceChecklistsView : ContentView
    {
        private DataTemplate CreateChecklistTemplate()
        {
            // The factory runs for every cell the list realises, so each item gets its own
            // controls and bindings against that item's context.
            return new DataTemplate(() =>
            {
                var cell = new ViewCell();

                var checklistGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(1)
                };
                checklistGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The middle row is fixed at one unit for the divider, while rows 0 and 2 size to
                // their content.
                checklistGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                checklistGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // Checklist name
                var nameLabel = new Label
                {
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(0, 5),
                    VerticalOptions = LayoutOptions.Center
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                Grid.SetRow(nameLabel, 0);
                checklistGrid.Children.Add(nameLabel);

                // Tap area over the header row to open or close the checklist
                var headerFrame = new Frame
                {
                    BackgroundColor = Color.Transparent,
                    BorderColor = Color.Transparent,
                    HasShadow = false
                };
                // The transparent frame shares row 0 with the name label and is added after it, so
                // it sits on top of the label and catches taps over it. The icon is added later
                // and lies above the frame.
                Grid.SetRow(headerFrame, 0);
                var openChecklistTap = new TapGestureRecognizer();
                // Because the source is `listView`, the path resolves against that view's
                // BindingContext rather than the checklist item.
                openChecklistTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.OpenChecklistClickedCommand", source: listView));
                // The "." path passes the whole checklist item as the command parameter.
                openChecklistTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                headerFrame.GestureRecognizers.Add(openChecklistTap);
                checklistGrid.Children.Add(headerFrame);

                // Open / close icon
                var openCloseLabel = new Label
                {
                    FontFamily = (string)FindResource("FontAwesomeRegular"),
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(10, 5),
                    HorizontalOptions = LayoutOptions.End,
                    TextColor = (Color)FindResource("Garrilix_blue"),
                    VerticalOptions = LayoutOptions.Center
                };
                openCloseLabel.SetBinding(Label.TextProperty, "OpenCloseIcon");
                Grid.SetRow(openCloseLabel, 0);
                checklistGrid.Children.Add(openCloseLabel);

                // Divider
                var divider = new Frame
                {
                    BorderColor = (Color)FindResource("Garrilix_blue"),
                    WidthRequest = 1,
                    Margin = new Thickness(10, 0),
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(divider, 1);
                checklistGrid.Children.Add(divider);

                // Checklist fields
                var fieldsGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(5),
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // Both the fields grid and the nested list bind IsVisible to the item, so
                // collapsing the item hides the whole area.
                fieldsGrid.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");
                Grid.SetRow(fieldsGrid, 2);
                var fieldsRow = new RowDefinition();
                // The only row takes its height from the item's ChecklistGridHeight, so each item
                // sets how tall its expanded area is.
                fieldsRow.SetBinding(RowDefinition.HeightProperty, "ChecklistGridHeight");
                fieldsGrid.RowDefinitions.Add(fieldsRow);

                var checklistListView = new SfListView
                {
                    ItemSpacing = new Thickness(10),
                    SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple,
                    AutoFitMode = AutoFitMode.DynamicHeight,
                    ItemTemplate = new DataTemplate(LoadDataTemplate)
                };
                Grid.SetRow(checklistListView, 0);
                checklistListView.SetBinding(SfListView.ItemsSourceProperty, "ChecklistFields");
                checklistListView.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");
                fieldsGrid.Children.Add(checklistListView);
                checklistGrid.Children.Add(fieldsGrid);

                var outerGrid = new Grid();
                outerGrid.Children.Add(checklistGrid);
                cell.View = outerGrid;

                // Each cell gets its own name scope with the nested list registered as
                // "ChecklistListView", so a lookup by that name finds only this cell's list.
                // StyleId is set to the same name only when it is still unset.
                var nameScope = new NameScope();
                NameScope.SetNameScope(cell, nameScope);
                ((INameScope)nameScope).RegisterName("ChecklistListView", checklistListView);
                if (checklistListView.StyleId == null)
                {
                    checklistListView.StyleId = "ChecklistListView";
                }

                return cell;
            });
        }

        private object FindResource(string key)
        {
            // Resources can be null when this view defines none, so it is checked before lookup.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            // If the key is also absent from the application dictionary, this indexer throws
            // rather than returning null.
            return Application.Current.Resources[key];
        }
    }
}
