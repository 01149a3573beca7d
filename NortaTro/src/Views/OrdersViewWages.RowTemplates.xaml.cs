/*
 * Builds, in code, the visual tree for one row of an orders list. The tree is a three-row grid: a
 * header with the document number, the order state and three status markers; a body with name,
 * description, address, a subtype icon and a favourite button; and a thin separator. Static
 * resources and named elements are looked up through the `parentValues` chain, so that chain must
 * be filled before `LoadDataTemplate` runs. Selected rows reuse the same layout through a subclass
 * that adds nothing.
 */
namespace NortaTro.Views {
    using System;
    using System.Collections.Generic;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    
    
    public partial class OrdersViewWages : Xamarin.Forms.ContentView {

        /// <summary>
        /// The selected row looks like any other row; the list marks it with its selection colour.
        /// </summary>
        private sealed class SelectedItemTemplateLoader : ItemTemplateLoader {
        }
        
        /// <summary>
        /// Builds a fresh row each time `LoadDataTemplate` is called. Shared resources and the list
        /// reference are resolved at build time, so a missing key or name fails while the row is
        /// being created.
        /// </summary>
        private class ItemTemplateLoader {

            /// <summary>
            /// Ancestor objects searched, in array order, by both `FindResource` and
            /// `FindReference`. If this is null, the `foreach` in either lookup throws a
            /// `NullReferenceException`.
            /// </summary>
            internal object[] parentValues;

            internal object root;
            
            internal object LoadDataTemplate() {
                Grid root = new Grid { BackgroundColor = Color.White };
                // Each built row gets its own empty name scope, attached to its root grid.
                NameScope.SetNameScope(root, new NameScope());
                // Row 0 sizes to the header, row 1 takes the remaining height for the body, and
                // row 2 is fixed at 1 unit for the separator.
                root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                
                Grid header = new Grid { BackgroundColor = Color.White };
                Grid.SetRow(header, 0);
                // The Auto column keeps the document number at its natural width on the left. The
                // Star column takes the rest, so the end-aligned markers sit at the right edge.
                header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                
                Label documentNumber = new Label { FontSize = 10, HorizontalOptions = LayoutOptions.Start };
                Grid.SetColumn(documentNumber, 0);
                documentNumber.SetBinding(Label.TextProperty, "DocumentNumber");
                header.Children.Add(documentNumber);
                
                StackLayout markers = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.End };
                Grid.SetColumn(markers, 1);
                
                Label orderState = new Label { FontSize = 10 };
                orderState.SetBinding(Label.TextProperty, "OrderStateString");
                markers.Children.Add(orderState);
                
                Label deliveryNotes = new Label { Text = "\uF570" };
                // The cast throws `InvalidCastException` if the resource found under this key is
                // not a string.
                deliveryNotes.FontFamily = (string)FindResource("FontAwesomeRegular");
                deliveryNotes.FontSize = 10;
                // The marker is hidden unless the bound value is true, so any combination of the
                // three markers can appear.
                deliveryNotes.SetBinding(VisualElement.IsVisibleProperty, "LocalExistingDeliveryNotes");
                deliveryNotes.TextColor = (Color)FindResource("Garrilix_red");
                markers.Children.Add(deliveryNotes);
                
                Label proofsOfPerformance = new Label { Text = "\uF872" };
                proofsOfPerformance.FontFamily = (string)FindResource("FontAwesomeRegular");
                proofsOfPerformance.FontSize = 10;
                proofsOfPerformance.SetBinding(VisualElement.IsVisibleProperty, "LocalExistingProofsOfPerformance");
                proofsOfPerformance.TextColor = (Color)FindResource("Garrilix_red");
                markers.Children.Add(proofsOfPerformance);
                
                Label documents = new Label { Text = "\uF1C5" };
                documents.FontFamily = (string)FindResource("FontAwesomeRegular");
                documents.FontSize = 10;
                documents.SetBinding(VisualElement.IsVisibleProperty, "LocalExistingDocus");
                documents.TextColor = (Color)FindResource("Garrilix_red");
                markers.Children.Add(documents);
                
                header.Children.Add(markers);
                root.Children.Add(header);
                
                Grid body = new Grid { BackgroundColor = Color.White };
                Grid.SetRow(body, 1);
                // The details column takes all width left over after the two Auto columns, which
                // fit the subtype icon and the 25-unit favourite button.
                body.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                body.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                body.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                
                StackLayout details = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };
                Grid.SetColumn(details, 0);
                
                Label name = new Label { FontSize = 14, TextColor = Color.Black, FontAttributes = FontAttributes.Bold };
                name.SetBinding(Label.TextProperty, "Name1");
                details.Children.Add(name);
                
                Label description = new Label { FontSize = 12, TextColor = Color.Black };
                description.SetBinding(Label.TextProperty, "OrderDescription");
                details.Children.Add(description);
                
                Label address = new Label { FontSize = 10, TextColor = Color.Black };
                address.SetBinding(Label.TextProperty, "AddressDeliveryTextLine");
                details.Children.Add(address);
                
                body.Children.Add(details);
                
                Label subTypeIcon = new Label();
                Grid.SetColumn(subTypeIcon, 1);
                subTypeIcon.SetBinding(Label.TextProperty, "SubTypeIcon");
                subTypeIcon.FontFamily = (string)FindResource("FontAwesomeRegular");
                subTypeIcon.VerticalOptions = LayoutOptions.Center;
                body.Children.Add(subTypeIcon);
                
                Button favorite = new Button { BackgroundColor = Color.Transparent, Text = "\uF005" };
                Grid.SetColumn(favorite, 2);
                favorite.FontFamily = (string)FindResource("FontAwesomeRegular");
                favorite.SetBinding(Button.TextColorProperty, "FavoriteIconColor");
                favorite.FontSize = 15;
                favorite.WidthRequest = 25d;
                favorite.Padding = new Thickness(0, 0);
                favorite.Margin = new Thickness(0, 0);
                favorite.VerticalOptions = LayoutOptions.Center;
                favorite.HorizontalOptions = LayoutOptions.End;
                // The command is read from the `BindingContext` of the element named "listView`",
                // not from the row item. If no parent scope holds that name, `FindReference`
                // throws and the row is not built.
                favorite.SetBinding(Button.CommandProperty, new Binding("BindingContext.ChangeOrderFavoriteStatusClicked", source: FindReference("listView")));
                // The "." path passes the row's own binding context as the command parameter, so
                // the command knows which order to change.
                favorite.SetBinding(Button.CommandParameterProperty, new Binding("."));
                body.Children.Add(favorite);
                
                root.Children.Add(body);
                
                // A `Frame` inside the 1-unit-high third row is used as the divider line, inset by
                // 10 units on each side.
                Frame separator = new Frame();
                Grid.SetRow(separator, 2);
                separator.BorderColor = (Color)FindResource("Garrilix_blue");
                separator.WidthRequest = 1d;
                separator.Margin = new Thickness(10, 0);
                separator.VerticalOptions = LayoutOptions.Center;
                separator.BackgroundColor = Color.White;
                root.Children.Add(separator);
                
                return root;
            }
            
            /// <summary>
            /// Returns the first match found in the `Resources` of a `VisualElement` in
            /// `parentValues`. Entries that are not `VisualElement`s are skipped. Only after that
            /// does it check the application resources. For example, a key defined both on a parent
            /// and on the application yields the parent's value. If neither has the key, it throws
            /// `KeyNotFoundException`.
            /// </summary>
            private object FindResource(string key) {
                foreach (object parent in parentValues) {
                    if (parent is VisualElement element && element.Resources.TryGetValue(key, out object value)) {
                        return value;
                    }
                }
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object appValue)) {
                    return appValue;
                }
                // Ends the lookup with an exception rather than a null, so the casts at the call
                // sites never receive null from this method.
                throw new KeyNotFoundException("StaticResource not found for key " + key);
            }
            
            /// <summary>
            /// Checks the name scope of each `BindableObject` in `parentValues`, in order, and
            /// returns the first non-null hit. Parents without a scope, and scopes that lack the
            /// name, are passed over. It throws `InvalidOperationException` when no scope knows the
            /// name.
            /// </summary>
            private object FindReference(string name) {
                foreach (object parent in parentValues) {
                    if (parent is BindableObject bindable && NameScope.GetNameScope(bindable) is INameScope scope) {
                        object value = scope.FindByName(name);
                        if (value != null) {
                            return value;
                        }
                    }
                }
                throw new InvalidOperationException("Can not find the object referenced by " + name);
            }
        }
    }
}
