/*
 * Swaps the content host between a list scheduler and a calendar, using the list header's
 * visibility to track which one is showing. Entering calendar mode immediately runs the
 * week-layout handler. That handler asks the calendar to switch its layout, picks a button glyph
 * from the returned week count, and stores the count both in app properties and in a static field
 * on App.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppointmentsView : ContentView
    {
        /// <summary>
        /// Created once in the constructor and reused each time list mode returns, so it is not
        /// rebuilt on switching.
        /// </summary>
        private SchedulerView appointmentsListView;
        /// <summary>
        /// Created lazily, and both handlers null-check it.
        /// </summary>
        private CalendarView calendarView;
        /// <summary>
        /// Passed to SwitchCalendarView, then cleared, so only the first call passes true.
        /// </summary>
        private bool initCalendarView = true;

        public AppointmentsView()
        {
            InitializeComponent();

            appointmentsListView = new SchedulerView();

            contentView.Content = appointmentsListView;

            AppointmentsCalendarHeaderLabel.IsVisible = false;
            SwitchAppointmentsViewButton.Text = "\uF073";
            SwitchCalendarViewButton.IsVisible = false;
        }

        private void SwitchAppointmentsViewButton_Clicked(object sender, EventArgs e)
        {
            // A visible list header means list mode, so this branch moves to the calendar.
            if (AppointmentsListHeaderLabel.IsVisible)
            {
                AppointmentsListHeaderLabel.IsVisible = false;
                AppointmentsCalendarHeaderLabel.IsVisible = true;
                SwitchCalendarViewButton.IsVisible = true;
                if (calendarView == null)
                {
                    calendarView = new CalendarView();
                }
                contentView.Content = calendarView;
                SwitchAppointmentsViewButton.Text = "\uF737";
            }
            else
            {
                AppointmentsListHeaderLabel.IsVisible = true;
                AppointmentsCalendarHeaderLabel.IsVisible = false;
                SwitchCalendarViewButton.IsVisible = false;
                contentView.Content = appointmentsListView;
                SwitchAppointmentsViewButton.Text = "\uF073";
            }
            // True only just after entering calendar mode, so each entry also runs the layout
            // handler once.
            if (SwitchCalendarViewButton.IsVisible)
            {
                SwitchCalendarViewButton_Clicked(SwitchAppointmentsViewButton, EventArgs.Empty);
            }
        }

        private async void SwitchCalendarViewButton_Clicked(object sender, EventArgs e)
        {
            if (calendarView == null)
            {
                calendarView = new CalendarView();
            }

            var numberOfWeeks = calendarView.SwitchCalendarView(initCalendarView);
            initCalendarView = false;

            // A count of 1 gets one glyph; any other count, such as 4, gets the other.
            if (numberOfWeeks == 1)
            {
                SwitchCalendarViewButton.Text = "\uF424";
            }
            else
            {
                SwitchCalendarViewButton.Text = "\uF422";
            }
            // Saved as a string to persisted properties, then mirrored in the static App field.
            await App.SetProperties("selected_Calendar_Number_Of_Weeks", numberOfWeeks.ToString());

            App.selectedCalendarNumberOfWeeks = numberOfWeeks.ToString();
        }
    }
}
