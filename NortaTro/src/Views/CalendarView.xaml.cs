/*
 * Sizes a calendar and a list that share a grid, switching the calendar between one-week and
 * six-week views, resizing its row to match and returning the new week count.
 */
using NortaTro.Behaviors;
using NortaTro.Views;
using Syncfusion.SfCalendar.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalendarView : ContentView
    {
        /// <summary>
        /// Zero means not yet loaded; the first SwitchCalendarView call fills it from the saved app
        /// setting, or 1 if that doesn't parse.
        /// </summary>
        public int numberOfWeeks = 0;
        public CalendarView()
        {
            InitializeComponent();
        }

        public int SwitchCalendarView(bool init)
        {
            if (numberOfWeeks == 0)
            {
                if (!int.TryParse(App.selectedCalendarNumberOfWeeks, out numberOfWeeks))
                {
                    numberOfWeeks = 1;
                }
            }
            // With init, 1 and 6 are flipped first so the toggle below restores them: a saved 6
            // goes to 1, then back to 6. Without init the count toggles, and any value other than
            // 1 becomes 1.
            if (numberOfWeeks == 6 & init)
            {
                numberOfWeeks = 1;
            }
            else if (numberOfWeeks == 1 & init)
            {
                numberOfWeeks = 6;
            }

            if (numberOfWeeks == 1)
            {
                numberOfWeeks = 6;
                calendarRow.Height = new GridLength(2, GridUnitType.Star);
            }
            else
            {
                numberOfWeeks = 1;
                calendarRow.Height = new GridLength(0.4, GridUnitType.Star);
            }
            calendar.NumberOfWeeksInView = numberOfWeeks;
            listRow.Height = GridLength.Star;
            return numberOfWeeks;
        }
    }
}
