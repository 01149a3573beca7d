/*
 * Date formatting helpers: one maps a date's weekday to a two-letter code, the other returns its
 * ISO 8601 week number from the invariant calendar; the two methods share no state.
 */
using System;
using System.Globalization;

namespace NortaTro.Helpers
{
    public static class DateHelper
    {
        public static string GetDayOfWeekShort(DateTime date)
        {
            string dayOfWeekFullName = string.Empty;

            // All seven DayOfWeek values have a case, so the initial value is overwritten for any
            // date.
            switch (date.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    dayOfWeekFullName = "MO";
                    break;
                case DayOfWeek.Tuesday:
                    dayOfWeekFullName = "DI";
                    break;
                case DayOfWeek.Wednesday:
                    dayOfWeekFullName = "MI";
                    break;
                case DayOfWeek.Thursday:
                    dayOfWeekFullName = "DO";
                    break;
                case DayOfWeek.Friday:
                    dayOfWeekFullName = "FR";
                    break;
                case DayOfWeek.Saturday:
                    dayOfWeekFullName = "SA";
                    break;
                case DayOfWeek.Sunday:
                    dayOfWeekFullName = "SO";
                    break;
            }

            return dayOfWeekFullName;
        }

        public static int GetIso8601WeekOfYear(DateTime time)
        {
            DayOfWeek day = CultureInfo.InvariantCulture.Calendar.GetDayOfWeek(time);
            // Moving Monday to Wednesday forward three days lands on Thursday to Saturday of the
            // same ISO week, which GetWeekOfYear with FirstFourDayWeek then numbers correctly; a
            // late-December Monday whose Thursday is in January thus reports week 1.
            if (day >= DayOfWeek.Monday && day <= DayOfWeek.Wednesday)
            {
                time = time.AddDays(3);
            }

            return CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(time, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
        }
    }
}
