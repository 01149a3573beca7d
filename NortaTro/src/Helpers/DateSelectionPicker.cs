/*
 * Three-column day, month and year picker limited to the dates from settingEditAmountDaysInPast
 * days ago through today. The constructor fills the Day, Month and Year collections from that
 * range, nests them in Date as the picker's ItemsSource, and hooks the selection and close events.
 * When the selected month or year changes, UpdateDays replaces the day column with every day of
 * the new month and reselects, clamping the day if needed. Months maps each displayed month
 * abbreviation back to an invariant month name so the month number can be parsed.
 */
using Syncfusion.SfPicker.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace NortaTro.Helpers
{
    public class DateSelectionPicker : SfPicker
    {
        private int _clientId;
        private int _garrilixStaffId;
        /// <summary>
        /// Read by the constructor, so it must be set before a picker is created; 0 yields only
        /// today, and a negative value leaves every column empty.
        /// </summary>
        public static int settingEditAmountDaysInPast;
        /// <summary>
        /// Key is the first three letters of the current-culture month name shown in the picker;
        /// value is the invariant full month name, which UpdateDays parses with the format MMMM.
        /// </summary>
        internal Dictionary<string, string> Months { get; set; }
        public ObservableCollection<string> Headers { get; set; }

        /// <summary>
        /// Holds the columns in the order day, month, year; UpdateDays relies on Count == 3 and on
        /// the day column sitting at index 0.
        /// </summary>
        public ObservableCollection<object> Date { get; set; }
        internal ObservableCollection<object> Day { get; set; }
        internal ObservableCollection<object> Month { get; set; }
        internal ObservableCollection<object> Year { get; set; }


        public DateSelectionPicker()
        {
   
            _garrilixStaffId = App.garrilixStaffId;
            _clientId = App.clientId;
          
            
            Months = new Dictionary<string, string>();
            Date = new ObservableCollection<object>();
            Day = new ObservableCollection<object>();
            Month = new ObservableCollection<object>();
            Year = new ObservableCollection<object>();

            PopulateDateCollection();

            ItemsSource = Date;

            // Both handlers are removed again when the picker closes, so day rebuilding stops
            // after the first close.
            this.SelectionChanged += DateSelectionPickerSelectionChanged;
            this.Closed += DateSelectionPicker_Closed;

            Headers = new ObservableCollection<string>();
            Headers.Add("Tag");
            Headers.Add("Monat");
            Headers.Add("Jahr");

            HeaderText = "Datum wählen";
            ColumnHeaderText = Headers;
            ShowFooter = true;
            ShowHeader = true;
            ShowColumnHeader = true;
        }

        private void DateSelectionPicker_Closed(object sender, EventArgs e)
        {
            this.SelectionChanged -= DateSelectionPickerSelectionChanged;
            this.Closed -= DateSelectionPicker_Closed;
        }

        private void DateSelectionPickerSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
             UpdateDays(Date, e);      
        }

        public void UpdateDays(ObservableCollection<object> Date, SelectionChangedEventArgs e)
        {
            // Runs on the UI thread because it replaces a column and sets SelectedItem.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (Date.Count == 3)
                {
                    bool rebindDays = false;

                    // Rebuilding needs both an old and a new three-entry selection; the first
                    // selection, with OldValue null, never triggers it.
                    if (e.OldValue != null && e.NewValue != null)
                    {
                        if ((e.OldValue as ObservableCollection<object>).Count == 3 &&
                            (e.NewValue as ObservableCollection<object>).Count == 3)
                        {
                            // Index 1 is compared as the month and index 2 as the year; changing
                            // only the day never rebuilds the list.
                            if (!object.Equals((e.OldValue as System.Collections.IList)[1], (e.NewValue as System.Collections.IList)[1]))
                            {
                                rebindDays = true;
                            }

                            if (!object.Equals((e.OldValue as System.Collections.IList)[2], (e.NewValue as System.Collections.IList)[2]))
                            {
                                rebindDays = true;
                            }
                        }
                    }

                    if (rebindDays)
                    {
                        ObservableCollection<object> dayOfMonth = new ObservableCollection<object>();
                        // The displayed abbreviation goes through Months to an invariant full name
                        // so ParseExact can recover the month number, e.g. the entry for March
                        // gives 3.
                        int monthNumber = DateTime.ParseExact(Months[(e.NewValue as System.Collections.IList)[1] as
                            string], "MMMM", System.Globalization.CultureInfo.InvariantCulture).Month;
                        int yearNumber = int.Parse((e.NewValue as System.Collections.IList)[2] as string);
                        // Lists the whole month, 01 up to DaysInMonth, zero-padded like the
                        // initial Day entries, not only the days inside the range.
                        for (int i = 1; i <= DateTime.DaysInMonth(yearNumber, monthNumber); i++)
                        {
                            if (i < 10)
                            {
                                dayOfMonth.Add("0" + i.ToString());
                            }
                            else
                            {
                                dayOfMonth.Add(i.ToString());
                            }
                        }

                        ObservableCollection<object> currentDate = new ObservableCollection<object>();
                        foreach (var item in e.NewValue as System.Collections.IList)
                        {
                            currentDate.Add(item);
                        }
                        if (dayOfMonth.Count > 0)
                        {
                            // Delete & Insert
                            Date.RemoveAt(0);
                            Date.Insert(0, dayOfMonth);
                        }
                        // If the previous day no longer exists, e.g. 31 after switching to a
                        // 30-day month, the last entry of the new list (30) is selected instead.
                        if ((Date[0] as System.Collections.IList).Contains(currentDate[0]))
                        {
                            SelectedItem = currentDate;
                        }
                        else
                        {
                            currentDate[0] = (Date[0] as System.Collections.IList)[(Date[0] as System.Collections.IList).Count - 1];
                            SelectedItem = currentDate;
                        }

                    }
                }
            });
        }

        private void PopulateDateCollection()
        {
            DateTime startTime;
            DateTime now = System.DateTime.Today;
            // With settingEditAmountDaysInPast = 40 the range runs from 40 days ago through today
            // inclusive, 41 dates.
            startTime = now.AddDays(-settingEditAmountDaysInPast);
            List<DateTime> dateRange = GetDatesBetween(startTime, now);
            var yearsInRange = dateRange.Select(x => x.Year).Distinct().ToList();
            var monthsInRange = dateRange.Select(x => x.Month).Distinct().ToList();
            // Distinct keeps first-appearance order, so a range starting on the 20th lists days 20
            // upward, then 01 up to 19.
            var daysInRange = dateRange.Select(x => x.Day).Distinct().ToList();
            for (int i = 0; i < yearsInRange.Count; i++)
            {
                var year = yearsInRange[i];
                Year.Add(year.ToString());
            }

            for (int i = 0; i < monthsInRange.Count; i++)
            {
                var month = monthsInRange[i];
                // The same abbreviation is the display text and the Months key, so the two must
                // stay in step.
                Month.Add(CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month).Substring(0, 3));
                Months[CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month).Substring(0, 3)] = CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(month);
            }

            for (int i = 0; i < daysInRange.Count; i++)
            {
                var day = daysInRange[i];
                if (day < 10)
                {
                    Day.Add("0" + day.ToString());
                }
                else
                {
                    Day.Add(day.ToString());
                }
            }

            // This order sets the column order that Headers and the UpdateDays indices assume.
            Date.Add(Day);
            Date.Add(Month);
            Date.Add(Year);
        }

        private List<DateTime> GetDatesBetween(DateTime startDate, DateTime endDate)
        {
            List<DateTime> allDates = new List<DateTime>();
            // Includes both ends; a start after the end gives an empty list.
            for (DateTime date = startDate; date <= endDate; date = date.AddDays(1))
                allDates.Add(date);
            return allDates;
        }
    }
}
