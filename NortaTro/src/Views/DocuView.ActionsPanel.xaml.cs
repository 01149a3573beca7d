/*
 * Builds the document actions panel in code instead of XAML: a scroll view wrapping a 9-row,
 * 3-column grid in which each action row pairs a glyph button with a text label. Both controls of
 * a row bind to the same command path and pass SelectedDocu.Id as the parameter, so pressing the
 * glyph or tapping the text runs the same command. Buttons fire through an EventToCommandBehavior
 * on Clicked, and labels fire through a TapGestureRecognizer. The mail and delete rows show or
 * hide through the MailButtonIsVisible and SettingDeleteDocus bindings, and the last row holds a
 * visibility checkbox bound two-way to SelectedDocu.Visible.
 */
using Xamarin.Forms;
using NortaTro.Models;
using NortaTro.Helpers;
using NortaTro.ViewModels;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.Buttons;

namespace NortaTro.Views
{
    [XamlFilePath("Views\\DocuView.xaml")]
    public partial class DocuView : ContentPage
    {
        /// <summary>
        /// The page's own resources are checked first, then the application's. The property is
        /// re-read on every access, so each button created looks the font up again.
        /// </summary>
        private string FontAwesomeRegular =>
            (string)(Resources.TryGetValue("FontAwesomeRegular", out var font) ? font : Application.Current.Resources["FontAwesomeRegular"]);

        /// <summary>
        /// Each call builds a fresh control tree and a new StateChanged subscription, and returns
        /// the ScrollView as an object.
        /// </summary>
        private object LoadDocuActionsTemplate()
        {
            var scrollView = new ScrollView();

            var grid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(5)
            };
            Grid.SetRow(grid, 2);

            // Row 0 is a 1-unit strip that holds the separator line. Rows 1 to 8 size to their
            // content, giving the 9 rows that the activity indicator later spans.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            for (int row = 1; row < 9; row++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            // The columns are a 10-unit left margin, a 40-unit column for glyph buttons and the
            // checkbox, and a star column that takes the rest of the width for labels.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var separator = new BoxView { BackgroundColor = Color.LightGray };
            Grid.SetRow(separator, 0);
            Grid.SetColumn(separator, 1);
            grid.Children.Add(separator);

            grid.Children.Add(CreateActionButton(1, "\uF56F", "CreateSubDocuCommand"));
            grid.Children.Add(CreateActionLabel(1, "Neuen untergeordneten Eintrag erstellen", "CreateSubDocuCommand"));

            grid.Children.Add(CreateActionButton(2, "\uF044", "EditDocuCommand"));
            grid.Children.Add(CreateActionLabel(2, "Bearbeiten", "EditDocuCommand"));

            grid.Children.Add(CreateActionButton(3, "\uF1C1", "PdfReportCommand"));
            grid.Children.Add(CreateActionLabel(3, "Dokumentation anzeigen", "PdfReportCommand"));

            grid.Children.Add(CreateActionButton(4, "\uF32A", "CreateActivityCommand"));
            grid.Children.Add(CreateActionLabel(4, "Aktivität in Garrilix erstellen", "CreateActivityCommand"));

            var mailButton = CreateActionButton(5, "\uF0E0", "EmailToProjectMemberCommand");
            // The same visibility path is bound on the label below, so the glyph and its text
            // always appear or disappear together.
            mailButton.SetBinding(VisualElement.IsVisibleProperty, "MailButtonIsVisible");
            grid.Children.Add(mailButton);
            var mailLabel = CreateActionLabel(5, "Senden an Email Empfänger", "EmailToProjectMemberCommand");
            mailLabel.Opacity = 87;
            mailLabel.SetBinding(VisualElement.IsVisibleProperty, "MailButtonIsVisible");
            grid.Children.Add(mailLabel);

            grid.Children.Add(CreateActionButton(6, "\uF87C", "AddMediaFileCommand"));
            var mediaLabel = new Label
            {
                TextColor = new Color(0, 0, 0, 1),
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Opacity = 87
            };
            Grid.SetRow(mediaLabel, 6);
            Grid.SetColumn(mediaLabel, 2);
            // The text comes only from this binding. For example, a DocuFileCount of 3 shows
            // "Bilder, Videos, Dateien (3)".
            mediaLabel.SetBinding(Label.TextProperty, "SelectedDocu.DocuFileCount", stringFormat: "Bilder, Videos, Dateien ({0})");
            AddTapCommand(mediaLabel, "AddMediaFileCommand");
            grid.Children.Add(mediaLabel);

            var deleteButton = CreateActionButton(7, "\uF2ED", "DeleteDocuCommand");
            // Deletion is offered only while SettingDeleteDocus is true. The label below uses the
            // same binding.
            deleteButton.SetBinding(VisualElement.IsVisibleProperty, "SettingDeleteDocus");
            grid.Children.Add(deleteButton);
            var deleteLabel = CreateActionLabel(7, "Löschen (inkl. aller untergeordneter Einträge)", "DeleteDocuCommand");
            deleteLabel.Opacity = 87;
            deleteLabel.SetBinding(VisualElement.IsVisibleProperty, "SettingDeleteDocus");
            grid.Children.Add(deleteLabel);

            var visibleCheckBox = new SfCheckBox
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 40
            };
            Grid.SetRow(visibleCheckBox, 8);
            Grid.SetColumn(visibleCheckBox, 1);
            // The handler runs alongside the two-way binding, which already writes the new check
            // state back to SelectedDocu.Visible.
            visibleCheckBox.StateChanged += VisibleCheckboxStateChanged;
            visibleCheckBox.SetBinding(SfCheckBox.IsCheckedProperty, "SelectedDocu.Visible", BindingMode.TwoWay);
            grid.Children.Add(visibleCheckBox);

            var visibleLabel = new Label
            {
                Text = "Sichtbar ",
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            Grid.SetRow(visibleLabel, 8);
            Grid.SetColumn(visibleLabel, 2);
            grid.Children.Add(visibleLabel);

            var activityIndicator = new ActivityIndicator();
            // Spanning all 9 rows and 3 columns, and being added last, lets the indicator sit over
            // the whole panel.
            Grid.SetRowSpan(activityIndicator, 9);
            Grid.SetColumnSpan(activityIndicator, 3);
            grid.Children.Add(activityIndicator);

            scrollView.Content = grid;
            return scrollView;
        }

        /// <summary>
        /// Places a glyph button in column 1 of the given row. Its behavior binds Command to
        /// commandPath and CommandParameter to SelectedDocu.Id, so the command receives whatever id
        /// is current at click time.
        /// </summary>
        private Button CreateActionButton(int row, string glyph, string commandPath)
        {
            var button = new Button
            {
                Text = glyph,
                FontFamily = FontAwesomeRegular,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                HeightRequest = 40
            };
            Grid.SetRow(button, row);
            Grid.SetColumn(button, 1);

            var behavior = new EventToCommandBehavior();
            behavior.SetValue(EventToCommandBehavior.EventNameProperty, "Clicked");
            behavior.SetBinding(EventToCommandBehavior.CommandProperty, commandPath);
            behavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, "SelectedDocu.Id");
            button.Behaviors.Add(behavior);

            return button;
        }

        /// <summary>
        /// Places the label in column 2 of the same row and wires it to the same command, making
        /// the text an equal tap target to the glyph beside it.
        /// </summary>
        private Label CreateActionLabel(int row, string text, string commandPath)
        {
            var label = new Label
            {
                Text = text,
                TextColor = new Color(0, 0, 0, 1),
                FontSize = 14,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(label, row);
            Grid.SetColumn(label, 2);
            AddTapCommand(label, commandPath);
            return label;
        }

        /// <summary>
        /// The recognizer's command and parameter are bindings rather than fixed values, so they
        /// follow later changes of the view's binding context and of SelectedDocu.
        /// </summary>
        private static void AddTapCommand(View view, string commandPath)
        {
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "SelectedDocu.Id");
            view.GestureRecognizers.Add(tap);
        }

    }
}
