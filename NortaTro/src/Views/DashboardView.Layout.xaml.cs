/*
 * Builds the whole dashboard in code rather than XAML, and binds every control by property name to
 * the inherited BindingContext. The names come from MainViewModel and WageModel through nameof, so
 * a rename there breaks the build, but each binding still resolves at run time against whatever
 * object is the context. InitializeComponent drives the build. It first calls
 * CreateDashboardContent, which assigns the three fields, then sets the list template, inserts the
 * day-button row and appends the appointment list. Most rows are gated by license flags.
 */
using Syncfusion.ListView.XForms;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NortaTro.Behaviors;
using NortaTro.Models;
using NortaTro.ViewModels;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardView : ContentView
    {
        /// <summary>
        /// Created without text or bindings in CreateDashboardContent and kept in a field, unlike
        /// the other labels.
        /// </summary>
        private Label WagesHeaderLabel;
        private SfDataGrid WagesDataGrid;
        /// <summary>
        /// Assigned in CreateDashboardContent; InitializeComponent sets its ItemTemplate
        /// afterwards, so that call must come first or the field is still null.
        /// </summary>
        private SfListView listView;

        /// <summary>
        /// The dashboard has no XAML: its content is the tree built in code below, with the day
        /// begin, pause and day end buttons and the appointments to book on; the bookings are
        /// listed with the app's wage template.
        /// </summary>
        private void InitializeComponent()
        {
            var content = (StackLayout)CreateDashboardContent();
            listView.ItemTemplate = (DataTemplate)Application.Current.Resources["WageTemplateSelector"];
            content.Children.Insert(2, CreateDayButtons());
            content.Children.Add(CreateAppointmentList());
            Content = new ScrollView { Content = content };
        }

        /// <summary>
        /// Each button binds its own IsVisible and IsEnabled, and the row around them adds a
        /// further visibility gate.
        /// </summary>
        private View CreateDayButtons()
        {
            var dayBeginButton = new Button { Text = "Tagesbeginn" };
            dayBeginButton.SetBinding(Button.CommandProperty, nameof(MainViewModel.DayBeginCommand));
            dayBeginButton.SetBinding(VisualElement.IsVisibleProperty, nameof(MainViewModel.BeginDayButtonIsVisible));
            dayBeginButton.SetBinding(VisualElement.IsEnabledProperty, nameof(MainViewModel.BeginDayButtonEnabled));

            var pauseButton = new Button();
            // Has no fixed text, so the label is whatever PauseButtonText currently holds.
            pauseButton.SetBinding(Button.TextProperty, nameof(MainViewModel.PauseButtonText));
            pauseButton.SetBinding(Button.CommandProperty, nameof(MainViewModel.PauseCommand));
            pauseButton.SetBinding(VisualElement.IsVisibleProperty, nameof(MainViewModel.PauseButtonIsVisible));
            pauseButton.SetBinding(VisualElement.IsEnabledProperty, nameof(MainViewModel.PauseButtonEnabled));

            var dayEndButton = new Button { Text = "Tagesende" };
            dayEndButton.SetBinding(Button.CommandProperty, nameof(MainViewModel.DayEndCommand));
            dayEndButton.SetBinding(VisualElement.IsVisibleProperty, nameof(MainViewModel.EndDayButtonIsVisible));
            dayEndButton.SetBinding(VisualElement.IsEnabledProperty, nameof(MainViewModel.EndDayButtonEnabled));

            var buttons = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { dayBeginButton, pauseButton, dayEndButton } };
            // A child is shown only when its parent is, so if ShowBeginEndButtonGrid is false,
            // none of the three buttons appear, whatever their own flags say.
            buttons.SetBinding(VisualElement.IsVisibleProperty, nameof(MainViewModel.ShowBeginEndButtonGrid));
            return buttons;
        }

        /// <summary>
        /// The appointments (as the calendar tab filters them); a tapped one is the one the next
        /// booking is made on.
        /// </summary>
        private View CreateAppointmentList()
        {
            var appointmentList = new SfListView { ItemTemplate = CreateAppointmentTemplate(), SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Single };
            appointmentList.SetBinding(SfListView.ItemsSourceProperty, nameof(MainViewModel.Appointments));
            appointmentList.SetBinding(SfListView.SelectedItemProperty, nameof(MainViewModel.SelectedAppointmentListItem));
            appointmentList.SetBinding(SfListView.TapCommandProperty, nameof(MainViewModel.SelectAppointmentForBookingCommand));

            var appointments = new StackLayout { Children = { new Label { Text = "Termine", FontSize = 14 }, appointmentList } };
            // Gated by LicenseAppointments alone, independent of the LicenseWage flag that hides
            // the calendar, team and wage rows.
            appointments.SetBinding(VisualElement.IsVisibleProperty, nameof(MainViewModel.LicenseAppointments));
            return appointments;
        }

        /// <summary>
        /// Returns a StackLayout whose children are, in order, the calendar row, the team row and
        /// the wages block. InitializeComponent's insert at index 2 relies on this order, placing
        /// the day buttons just before the wages.
        /// </summary>
        private View CreateDashboardContent()
        {
            // Calendar navigation
            var calendarLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            // The calendar, team and wage sections all use this same LicenseWage flag.
            calendarLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(MainViewModel.LicenseWage));

            // The ResourceDictionary indexer throws if the key is missing, and the cast requires
            // the entry to be a string.
            var goBackButton = new Button { Text = "\uf104", FontFamily = (string)Application.Current.Resources["FontAwesomeRegular"] };
            goBackButton.SetBinding(VisualElement.IsEnabledProperty, nameof(MainViewModel.GoBackCalendarSelectedDayButtonIsEnabled));
            goBackButton.SetBinding(Button.CommandProperty, nameof(MainViewModel.GoBackCalendarSelectedDayCommand));

            var selectDateButton = new Button();
            selectDateButton.SetBinding(Button.CommandProperty, nameof(MainViewModel.OpenCalendarButtonClickedCommand));
            selectDateButton.SetBinding(Button.TextProperty, nameof(MainViewModel.SelectDateButtonName));

            // Personal day hours
            var staffDayFrame = new Frame();
            // Sits inside the calendar row, so it shows only when both LicenseWage and
            // LicenseWagePersonal are true.
            staffDayFrame.SetBinding(VisualElement.IsVisibleProperty, nameof(MainViewModel.LicenseWagePersonal));

            var staffDayHoursLabel = new Label();
            staffDayHoursLabel.SetBinding(Label.TextProperty, nameof(MainViewModel.StaffDayHours));

            var staffDayTargetHoursLabel = new Label();
            staffDayTargetHoursLabel.SetBinding(Label.TextProperty, nameof(MainViewModel.StaffDayTargetHours));

            var staffDayDifferenceLabel = new Label();
            staffDayDifferenceLabel.SetBinding(Label.TextProperty, nameof(MainViewModel.StaffDayDifference));
            staffDayDifferenceLabel.SetBinding(Label.TextColorProperty, nameof(MainViewModel.StaffDayDifferenceColor));

            staffDayFrame.Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { staffDayHoursLabel, staffDayTargetHoursLabel, staffDayDifferenceLabel }
            };

            var offlineModeSwitch = new Switch();
            // Switch.IsToggled binds two-way by default, so flipping the switch writes
            // OfflineModeIsChecked back to the view model.
            offlineModeSwitch.SetBinding(Switch.IsToggledProperty, nameof(MainViewModel.OfflineModeIsChecked));

            var selectTodayButton = new Button { Text = "\uf340", FontFamily = (string)Application.Current.Resources["FontAwesomeRegular"] };
            selectTodayButton.SetBinding(VisualElement.IsEnabledProperty, nameof(MainViewModel.GoForthCalendarSelectedDayButtonIsEnabled));
            selectTodayButton.SetBinding(Button.CommandProperty, nameof(MainViewModel.CalendarSelectTodayClicked));

            var goForthButton = new Button { Text = "\uf105", FontFamily = (string)Application.Current.Resources["FontAwesomeRegular"] };
            goForthButton.SetBinding(VisualElement.IsEnabledProperty, nameof(MainViewModel.GoForthCalendarSelectedDayButtonIsEnabled));
            goForthButton.SetBinding(Button.CommandProperty, nameof(MainViewModel.GoForthCalendarSelectedDayCommand));

            calendarLayout.Children.Add(goBackButton);
            calendarLayout.Children.Add(selectDateButton);
            calendarLayout.Children.Add(staffDayFrame);
            calendarLayout.Children.Add(offlineModeSwitch);
            calendarLayout.Children.Add(selectTodayButton);
            calendarLayout.Children.Add(goForthButton);

            // Team selection
            var teamLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            teamLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(MainViewModel.LicenseWage));

            var teamLeaderCheckBox = new CheckBox();
            // CheckBox.IsChecked binds two-way by default, so ticking the box sets
            // TeamLeaderIsSelected directly, beside the row tap below.
            teamLeaderCheckBox.SetBinding(CheckBox.IsCheckedProperty, nameof(MainViewModel.TeamLeaderIsSelected));
            teamLeaderCheckBox.SetBinding(VisualElement.IsVisibleProperty, nameof(MainViewModel.TeamMemberButtonIsVisible));

            var teamLeaderTapGesture = new TapGestureRecognizer();
            teamLeaderTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, nameof(MainViewModel.TeamLeaderToggled));
            // The recognizer is on the whole row, so a tap anywhere on it runs TeamLeaderToggled.
            teamLayout.GestureRecognizers.Add(teamLeaderTapGesture);

            var teamMemberButton = new Button();
            // The path walks into SelectedTeamMember; while that is null the path cannot resolve
            // and the button keeps its default text.
            teamMemberButton.SetBinding(Button.TextProperty, nameof(MainViewModel.SelectedTeamMember) + "." + nameof(StaffModel.Name));
            teamMemberButton.SetBinding(VisualElement.IsVisibleProperty, nameof(MainViewModel.TeamMemberButtonIsVisible));
            teamMemberButton.SetBinding(Button.CommandProperty, nameof(MainViewModel.TeamMembersSelectionButtonClicked));

            teamLayout.Children.Add(teamLeaderCheckBox);
            teamLayout.Children.Add(teamMemberButton);

            // Wages
            var wagesLayout = new StackLayout();
            wagesLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(MainViewModel.LicenseWage));

            var wagesCountLabel = new Label();
            // Binds to the collection's Count, so the label follows additions and removals only if
            // the Wages collection raises a change notification for Count.
            wagesCountLabel.SetBinding(Label.TextProperty, nameof(MainViewModel.Wages) + ".Count");

            var staffDayProofedLabel = new Label();
            staffDayProofedLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(MainViewModel.StaffDayIsProofed));

            // Both its icon and its action come from the view model; nothing in this layout
            // switches the wage view itself.
            var changeWageViewButton = new ImageButton();
            changeWageViewButton.SetBinding(ImageButton.SourceProperty, nameof(MainViewModel.ChangeDashboardWageViewIcon));
            changeWageViewButton.SetBinding(ImageButton.CommandProperty, nameof(MainViewModel.ChangeDashboardWageViewCommand));

            WagesHeaderLabel = new Label();

            // Its text and its visibility come from two separate view-model properties.
            var wagesExtensionSymbolLabel = new Label();
            wagesExtensionSymbolLabel.SetBinding(Label.TextProperty, nameof(MainViewModel.WagesFrameExtensionSymbol));

            var wagesHeaderTapGesture = new TapGestureRecognizer();
            wagesHeaderTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, nameof(MainViewModel.WagesHeaderLabelTappedCommand));

            wagesExtensionSymbolLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(MainViewModel.WageFrameExtensionSymbolIsVisible));

            var wagesHeaderLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { wagesCountLabel, staffDayProofedLabel, changeWageViewButton, WagesHeaderLabel, wagesExtensionSymbolLabel }
            };
            // Attached to the whole header row, so tapping any of its labels runs
            // WagesHeaderLabelTappedCommand.
            wagesHeaderLayout.GestureRecognizers.Add(wagesHeaderTapGesture);

            // With AutoGenerateColumns off, only the columns added below appear, and AllowSorting
            // lets header taps sort them.
            WagesDataGrid = new SfDataGrid { AutoGenerateColumns = false, AllowSorting = true, GridStyle = new DashboardWageStyleDataGrid() };
            // The columns appear in array order, staff name first and info last. Each MappingName
            // must match a WageModel property, which nameof keeps in step.
            foreach (var mappingName in new[] { nameof(WageModel.StaffName), nameof(WageModel.TimeFromDisplay), nameof(WageModel.TimeToDisplay), nameof(WageModel.WageTypeName), nameof(WageModel.AmountString), nameof(WageModel.InfoString) })
                WagesDataGrid.Columns.Add(new GridTextColumn { MappingName = mappingName });
            // A header tap sorts the bookings by its column.
            var sortBehavior = new EventToCommandBehavior { EventName = "SortColumnsChanged" };
            sortBehavior.SetBinding(EventToCommandBehavior.CommandProperty, nameof(MainViewModel.SortWagesCommand));
            WagesDataGrid.Behaviors.Add(sortBehavior);
            // The grid and the list show the same bookings; one of them is visible.
            WagesDataGrid.SetBinding(VisualElement.IsVisibleProperty, nameof(MainViewModel.DashboardWageViewIsGrid));
            WagesDataGrid.SetBinding(SfDataGrid.ItemsSourceProperty, nameof(MainViewModel.Wages));
            // A tap on the grid and a tap on the list both run ShowWageDetailsCommand, so the
            // details open the same way whichever view shows.
            WagesDataGrid.SetBinding(SfDataGrid.GridTappedCommandProperty, nameof(MainViewModel.ShowWageDetailsCommand));

            listView = new SfListView();
            // Visibility depends on a different flag from the grid's. Showing exactly one view
            // depends on the view model keeping DashboardWageViewIsGrid and
            // DashboardWageViewIsList opposite.
            listView.SetBinding(VisualElement.IsVisibleProperty, nameof(MainViewModel.DashboardWageViewIsList));
            listView.SetBinding(SfListView.ItemsSourceProperty, nameof(MainViewModel.Wages));
            listView.SetBinding(SfListView.SelectedItemProperty, nameof(MainViewModel.SelectedWageListItem));
            listView.SetBinding(SfListView.TapCommandProperty, nameof(MainViewModel.ShowWageDetailsCommand));
            // Long press exists only on the list; the grid binds no command for adding team
            // members to a booking.
            listView.SetBinding(SfListView.LongPressCommandProperty, nameof(MainViewModel.ShowAddTeamMembersToWageCommand));

            var sortWagesButton = new Button();
            // Runs the same SortWagesCommand that the grid's column sort triggers through the
            // behavior.
            sortWagesButton.SetBinding(Button.CommandProperty, nameof(MainViewModel.SortWagesCommand));

            wagesLayout.Children.Add(wagesHeaderLayout);
            wagesLayout.Children.Add(WagesDataGrid);
            wagesLayout.Children.Add(listView);
            wagesLayout.Children.Add(sortWagesButton);

            // Wrapped in a single vertical StackLayout; InitializeComponent casts the result back
            // to StackLayout, so changing the container type here breaks that cast.
            return new StackLayout
            {
                Children = { calendarLayout, teamLayout, wagesLayout }
            };
        }
    }
}
