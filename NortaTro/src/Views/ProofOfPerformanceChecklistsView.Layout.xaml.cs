/*
 * Builds the view in code: a checklist list, a dimmed text-editor overlay and a dialog time
 * picker, all bound to view-model properties.
 */
using NortaTro.Behaviors;
using NortaTro.Helpers;
using NortaTro.ViewModels;
using Syncfusion.ListView.XForms;
using Syncfusion.SfPicker.XForms;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    public partial class ProofOfPerformanceChecklistsView : ContentView
    {
        /// <summary>
        /// All three parts share the root grid's single cell, so each later child draws over the
        /// earlier ones.
        /// </summary>
        private void InitializeComponent()
        {
            var inputLayoutStyle = new Style(typeof(SfTextInputLayout));
            inputLayoutStyle.Setters.Add(new Setter { Property = SfTextInputLayout.InputViewPaddingProperty, Value = new Thickness(2) });
            inputLayoutStyle.Setters.Add(new Setter { Property = SfTextInputLayout.ContainerBackgroundColorProperty, Value = Color.Transparent });
            inputLayoutStyle.Setters.Add(new Setter { Property = SfTextInputLayout.HintProperty, Value = new Binding("Name") });
            inputLayoutStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            Resources.Add(inputLayoutStyle);

            var dataGridResources = new ResourceDictionary();
            dataGridResources.Add("StyleDataGrid", new StyleDataGrid());
            Resources.Add(dataGridResources);

            var rootGrid = new Grid { BackgroundColor = Color.White };

            // Checklists
            var listGrid = new Grid { Padding = new Thickness(10, 10) };
            listView = new SfListView
            {
                StyleId = "listView",
                FocusBorderThickness = new Thickness(0),
                AutoFitMode = AutoFitMode.DynamicHeight,
                IsScrollBarVisible = false,
                ItemSpacing = new Thickness(2),
                ItemTemplate = CreateChecklistTemplate()
            };
            listView.SetBinding(SfListView.ItemsSourceProperty, new Binding("Checklists"));
            listView.SetBinding(SfListView.SelectedItemProperty, new Binding("SelectedChecklistItem", BindingMode.TwoWay));
            NameScope.GetNameScope(this)?.RegisterName("listView", listView);
            listGrid.Children.Add(listView);
            rootGrid.Children.Add(listGrid);

            // Text editor overlay
            var textEditorGrid = new Grid();
            textEditorGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("TextEditorViewIsOpen"));
            var dimGrid = new Grid { Opacity = 0.5, BackgroundColor = Color.Black };
            var closeTap = new TapGestureRecognizer();
            closeTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("CloseTextEditorCommand"));
            dimGrid.GestureRecognizers.Add(closeTap);
            textEditorGrid.Children.Add(dimGrid);
            textEditorGrid.Children.Add(new TextEditorView
            {
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 20, 0, 0),
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White
            });
            rootGrid.Children.Add(textEditorGrid);

            // Time picker
            var timePicker = new TimeSelectionPicker
            {
                PickerMode = PickerMode.Dialog,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            timePicker.SetBinding(SfPicker.SelectedItemProperty, new Binding("PickerTime", BindingMode.TwoWay));
            timePicker.SelectedItemTextColor = (Color)Application.Current.Resources["Garrilix_red"];
            timePicker.SetBinding(SfPicker.IsOpenProperty, new Binding("TimePickerIsOpen", BindingMode.TwoWay));
            timePicker.PickerWidth = 200;
            timePicker.HeaderHeight = 80;
            var closedBehavior = new EventToCommandBehavior();
            closedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "Closed");
            closedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("TimeSelectionPickerClosedCommand"));
            timePicker.Behaviors.Add(closedBehavior);

            var headerGrid = new Grid();
            var headerContent = new Grid
            {
                BackgroundColor = (Color)Application.Current.Resources["Garrilix_blue"],
                Margin = new Thickness(10, 5),
                Padding = new Thickness(3, 3),
                VerticalOptions = LayoutOptions.Center
            };
            headerContent.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            headerContent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            var headerLabel = new Label
            {
                Text = "Zeit wählen",
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label))
            };
            Grid.SetRow(headerLabel, 0);
            headerContent.Children.Add(headerLabel);

            var nowGrid = new Grid();
            Grid.SetRow(nowGrid, 1);
            nowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            nowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            nowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            var nowButton = new Button
            {
                Text = "Jetzt",
                TextColor = Color.White,
                BorderColor = Color.White,
                Padding = new Thickness(10, 2),
                HeightRequest = 30
            };
            Grid.SetColumn(nowButton, 1);
            var nowBehavior = new EventToCommandBehavior();
            nowBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "Clicked");
            nowBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("SetTimeNowButtonClicked"));
            nowButton.Behaviors.Add(nowBehavior);
            nowGrid.Children.Add(nowButton);
            headerContent.Children.Add(nowGrid);
            headerGrid.Children.Add(headerContent);
            timePicker.HeaderView = headerGrid;

            var footerGrid = new Grid
            {
                Margin = new Thickness(0, 0),
                Padding = new Thickness(3, 3)
            };
            var confirmButton = new Button
            {
                Text = "\uF00C",
                FontFamily = (string)Application.Current.Resources["FontAwesomeRegular"],
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.White
            };
            confirmButton.SetBinding(Button.CommandProperty, new Binding("TimeSelectionPickerClosedCommand"));
            footerGrid.Children.Add(confirmButton);
            timePicker.FooterView = footerGrid;
            rootGrid.Children.Add(timePicker);

            Content = rootGrid;
        }
    }
}
