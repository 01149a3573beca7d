/*
 * Builds the row template for a list of checklist fields, where each row holds one editor for
 * every field type and the ChecklistFieldModel's type flags choose which of them are visible.
 * Bindings without an explicit source resolve against the row's item, a ChecklistFieldModel.
 * Button commands resolve against the nearest ancestor whose binding context is an
 * EditProofOfPerformanceViewModel. Each button passes the row's field model itself as its command
 * parameter, so one shared screen command can act on whichever field was tapped.
 */
using NortaTro.Models;
using NortaTro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("ContentViews\\ProofOfPerformanceChecklistsView.xaml")]
    public partial class ProofOfPerformanceChecklistsView : ContentView
    {
        public ProofOfPerformanceChecklistsView()
        {
            // Loads the compiled XAML named in the XamlFilePath attribute; named elements from
            // that XAML exist only after this call.
            InitializeComponent();
        }

        /// <summary>
        /// Returns a template rather than a cell, so each row gets its own freshly built controls
        /// and bindings from the factory lambda.
        /// </summary>
        private static DataTemplate CreateFieldTemplate()
        {
            // The lambda runs once per realized row. The variables below are therefore per-row and
            // are never shared between cells.
            return new DataTemplate(() =>
            {
                var layout = new StackLayout();
                // The buttons' commands are the screen's, found on the page's binding context.
                var screen = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(EditProofOfPerformanceViewModel));

                // Text field
                var stringEntry = new Entry();
                // Every editor block is created for every row; only IsVisible differs. Types are
                // shown through visibility instead of by choosing a different template.
                stringEntry.SetBinding(IsVisibleProperty, nameof(ChecklistFieldModel.IsString));
                stringEntry.SetBinding(Entry.TextProperty, nameof(ChecklistFieldModel.InputString));
                // The "." path binds to the binding context itself, which here is the whole
                // ChecklistFieldModel rather than one of its properties.
                stringEntry.SetBinding(Entry.ReturnCommandParameterProperty, ".");
                layout.Children.Add(stringEntry);

                // E-mail field
                var mailLayout = new StackLayout();
                mailLayout.SetBinding(IsVisibleProperty, nameof(ChecklistFieldModel.IsMail));
                var invalidMailLabel = new Label { Text = "Invalid e-mail address", TextColor = Color.Red };
                // The warning label lives inside the mail block, so it can show only while IsMail
                // is true, and then only when IsInvalidEmail is also true.
                invalidMailLabel.SetBinding(IsVisibleProperty, nameof(ChecklistFieldModel.IsInvalidEmail));
                var mailEntry = new Entry { Keyboard = Keyboard.Email };
                mailEntry.SetBinding(Entry.TextProperty, nameof(ChecklistFieldModel.InputMail));
                mailLayout.Children.Add(invalidMailLabel);
                mailLayout.Children.Add(mailEntry);
                layout.Children.Add(mailLayout);

                // Date field
                var dateLayout = new StackLayout();
                dateLayout.SetBinding(IsVisibleProperty, nameof(ChecklistFieldModel.IsDate));
                var dateLabel = new Label();
                dateLabel.SetBinding(Label.TextProperty, nameof(ChecklistFieldModel.Name));
                var dateButton = new Button();
                dateButton.SetBinding(Button.TextProperty, nameof(ChecklistFieldModel.SelectDateButtonName));
                dateButton.SetBinding(Button.CommandParameterProperty, ".");
                // A plain property path would look for the command on the ChecklistFieldModel. The
                // screen source redirects it to the view model, which is found only once the cell
                // is attached under an element with that binding context.
                dateButton.SetBinding(Button.CommandProperty, new Binding(nameof(EditProofOfPerformanceViewModel.OpenCalendarButtonClickedCommand), source: screen));
                var clearDateButton = CreateClearButton();
                clearDateButton.SetBinding(Button.CommandParameterProperty, ".");
                // The clear button calls EvaluateIsEmptyCheckbox with the field model. Its own
                // trigger hides it whenever that model's IsDateEmpty is true.
                clearDateButton.SetBinding(Button.CommandProperty, new Binding(nameof(EditProofOfPerformanceViewModel.EvaluateIsEmptyCheckbox), source: screen));
                dateLayout.Children.Add(dateLabel);
                dateLayout.Children.Add(dateButton);
                dateLayout.Children.Add(clearDateButton);
                layout.Children.Add(dateLayout);

                // Date and time field
                var dateTimeLayout = new StackLayout();
                dateTimeLayout.SetBinding(IsVisibleProperty, nameof(ChecklistFieldModel.IsDateTime));
                var dateTimeLabel = new Label();
                dateTimeLabel.SetBinding(Label.TextProperty, nameof(ChecklistFieldModel.Name));
                var dateTimeDateButton = new Button();
                dateTimeDateButton.SetBinding(Button.TextProperty, nameof(ChecklistFieldModel.SelectDateButtonName));
                dateTimeDateButton.SetBinding(Button.CommandParameterProperty, ".");
                dateTimeDateButton.SetBinding(Button.CommandProperty, new Binding(nameof(EditProofOfPerformanceViewModel.OpenCalendarButtonClickedCommand), source: screen));
                var clearDateTimeButton = CreateClearButton();
                clearDateTimeButton.SetBinding(Button.CommandParameterProperty, ".");
                clearDateTimeButton.SetBinding(Button.CommandProperty, new Binding(nameof(EditProofOfPerformanceViewModel.EvaluateIsEmptyCheckbox), source: screen));
                var dateTimeTimeButton = new Button();
                dateTimeTimeButton.SetBinding(Button.TextProperty, nameof(ChecklistFieldModel.SelectTimeButtonName));
                dateTimeTimeButton.SetBinding(Button.CommandParameterProperty, ".");
                // The time button here reuses the same TimeButtonClicked command as the standalone
                // time field. The two differ only in the field model passed as the parameter.
                dateTimeTimeButton.SetBinding(Button.CommandProperty, new Binding(nameof(EditProofOfPerformanceViewModel.TimeButtonClicked), source: screen));
                dateTimeLayout.Children.Add(dateTimeLabel);
                dateTimeLayout.Children.Add(dateTimeDateButton);
                dateTimeLayout.Children.Add(clearDateTimeButton);
                dateTimeLayout.Children.Add(dateTimeTimeButton);
                layout.Children.Add(dateTimeLayout);

                // Time field
                var timeLayout = new StackLayout();
                timeLayout.SetBinding(IsVisibleProperty, nameof(ChecklistFieldModel.IsTime));
                var timeLabel = new Label();
                timeLabel.SetBinding(Label.TextProperty, nameof(ChecklistFieldModel.Name));
                var timeButton = new Button();
                timeButton.SetBinding(Button.TextProperty, nameof(ChecklistFieldModel.SelectTimeButtonName));
                timeButton.SetBinding(Button.CommandParameterProperty, ".");
                timeButton.SetBinding(Button.CommandProperty, new Binding(nameof(EditProofOfPerformanceViewModel.TimeButtonClicked), source: screen));
                timeLayout.Children.Add(timeLabel);
                timeLayout.Children.Add(timeButton);
                layout.Children.Add(timeLayout);

                // Password field
                var passwordEntry = new Entry { IsPassword = true };
                passwordEntry.SetBinding(IsVisibleProperty, nameof(ChecklistFieldModel.IsPassword));
                passwordEntry.SetBinding(Entry.TextProperty, nameof(ChecklistFieldModel.InputPassword));
                passwordEntry.SetBinding(Entry.ReturnCommandParameterProperty, ".");
                layout.Children.Add(passwordEntry);

                // Yes/no field
                var booleanLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                // A horizontal layout puts the field name and its switch side by side on one line.
                booleanLayout.SetBinding(IsVisibleProperty, nameof(ChecklistFieldModel.IsBoolean));
                var booleanLabel = new Label();
                booleanLabel.SetBinding(Label.TextProperty, nameof(ChecklistFieldModel.Name));
                var booleanSwitch = new Switch();
                booleanSwitch.SetBinding(Switch.IsToggledProperty, nameof(ChecklistFieldModel.InputBoolean));
                booleanLayout.Children.Add(booleanLabel);
                booleanLayout.Children.Add(booleanSwitch);
                layout.Children.Add(booleanLayout);

                // Whole number field
                var integerEntry = new Entry { Keyboard = Keyboard.Numeric };
                integerEntry.SetBinding(IsVisibleProperty, nameof(ChecklistFieldModel.IsInteger));
                // This editor writes into InputString, the same property the text field uses, but
                // it shows a numeric keyboard.
                integerEntry.SetBinding(Entry.TextProperty, nameof(ChecklistFieldModel.InputString));
                layout.Children.Add(integerEntry);

                // The layout holding every type block becomes the cell's single view.
                return new ViewCell { View = layout };
            });
        }

        /// <summary>
        /// Builds an "X" button used by both the date and the date-time blocks. Each caller sets
        /// its own command and parameter afterwards.
        /// </summary>
        private static Button CreateClearButton()
        {
            var button = new Button { Text = "X" };
            // The trigger's binding has no source, so it reads IsDateEmpty from the row's field
            // model.
            var emptyTrigger = new DataTrigger(typeof(Button))
            {
                Binding = new Binding(nameof(ChecklistFieldModel.IsDateEmpty)),
                Value = true
            };
            // When IsDateEmpty stops being true, the trigger's setter is undone and IsVisible
            // returns to its default of true. For example, a field with no date hides the button,
            // and picking a date shows it again.
            emptyTrigger.Setters.Add(new Setter { Property = IsVisibleProperty, Value = false });
            button.Triggers.Add(emptyTrigger);
            return button;
        }
    }
}
