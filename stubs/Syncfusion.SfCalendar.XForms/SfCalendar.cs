// Stand-in for Syncfusion's SfCalendar (Syncfusion.SfCalendar.XForms): a header with the month and buttons to the
// previous and next month (or week), a row of day buttons ("dd.MM.") per week (NumberOfWeeksInView: 6 shows the
// month, fewer the weeks from the selected day's week), days outside MinDate..MaxDate or in BlackoutDates
// inactive. Tapping a day selects it (SelectionChanged, SelectionChangedCommand). With ShowInlineEvents the
// selected day's items of DataSource (those whose StartTime falls on it, shown by Subject) follow, and tapping
// one raises InlineItemTapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.SfCalendar.XForms
{
    public enum InlineViewMode { Agenda }

    public enum NavigationDirection { Horizontal }

    /// <summary>
    /// Carries no data in this stub, while Syncfusion's SelectionChangedEventArgs report the dates
    /// that the selection added and removed.
    /// </summary>
    public class SelectionChangedEventArgs : EventArgs
    {
    }

    public class InlineItemTappedEventArgs : EventArgs
    {
        public InlineItemTappedEventArgs(object inlineEvent) { InlineEvent = inlineEvent; }
        public object InlineEvent { get; }
    }

    public class SfCalendar : ContentView
    {
        public static readonly BindableProperty SelectedDateProperty = BindableProperty.Create(nameof(SelectedDate), typeof(DateTime?), typeof(SfCalendar), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfCalendar)b).OnSelectedDateChanged((DateTime?)n));
        public static readonly BindableProperty BlackoutDatesProperty = BindableProperty.Create(nameof(BlackoutDates), typeof(IList<DateTime>), typeof(SfCalendar),
            propertyChanged: (b, o, n) => ((SfCalendar)b).Build());
        public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(SfCalendar),
            propertyChanged: (b, o, n) => ((SfCalendar)b).Build());
        public static readonly BindableProperty SelectionChangedCommandProperty = BindableProperty.Create(nameof(SelectionChangedCommand), typeof(ICommand), typeof(SfCalendar));

        private DateTime _shown = DateTime.Today;
        private DateTime _minDate = DateTime.MinValue, _maxDate = DateTime.MaxValue;
        private int _numberOfWeeksInView = 6;

        public SfCalendar()
        {
            Build();
        }

        public DateTime? SelectedDate { get => (DateTime?)GetValue(SelectedDateProperty); set => SetValue(SelectedDateProperty, value); }
        public IList<DateTime> BlackoutDates { get => (IList<DateTime>)GetValue(BlackoutDatesProperty); set => SetValue(BlackoutDatesProperty, value); }
        public IEnumerable DataSource { get => (IEnumerable)GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }
        public ICommand SelectionChangedCommand { get => (ICommand)GetValue(SelectionChangedCommandProperty); set => SetValue(SelectionChangedCommandProperty, value); }
        public DateTime MinDate { get => _minDate; set { _minDate = value; Build(); } }
        public DateTime MaxDate { get => _maxDate; set { _maxDate = value; Build(); } }
        public int NumberOfWeeksInView { get => _numberOfWeeksInView; set { _numberOfWeeksInView = value; Build(); } }
        public MonthViewSettings MonthViewSettings { get; set; } = new MonthViewSettings();
        public bool ShowInlineEvents { get; set; }
        public InlineViewMode InlineViewMode { get; set; }
        /// <summary>
        /// AgendaViewHeight, MaximumEventIndicatorCount, NavigationDirection and EnableSwiping are
        /// only stored here, and Build never reads them. Syncfusion's calendar uses them for the
        /// agenda's height, the event indicators per day and swiping between months.
        /// </summary>
        public double AgendaViewHeight { get; set; }
        public int MaximumEventIndicatorCount { get; set; }
        public NavigationDirection NavigationDirection { get; set; }
        public bool EnableSwiping { get; set; }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
        public event EventHandler<InlineItemTappedEventArgs> InlineItemTapped;

        private void OnSelectedDateChanged(DateTime? date)
        {
            if (date != null)
                _shown = date.Value.Date;
            Build();
        }

        private void Select(DateTime date)
        {
            SelectedDate = date;
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
            if (SelectionChangedCommand?.CanExecute(date) == true)
                SelectionChangedCommand.Execute(date);
        }

        private void Build()
        {
            bool month = NumberOfWeeksInView >= 6;
            var first = month ? new DateTime(_shown.Year, _shown.Month, 1) : _shown;
            first = first.AddDays(-(((int)first.DayOfWeek + 6) % 7));
            var panel = new StackLayout
            {
                Children =
                {
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Button { Text = "◀", Command = new Command(() => Move(-1)) },
                            new Label { Text = _shown.ToString(month ? "MMMM yyyy" : "'KW' dd.MM.yyyy", CultureInfo.CurrentCulture), VerticalTextAlignment = TextAlignment.Center },
                            new Button { Text = "▶", Command = new Command(() => Move(1)) }
                        }
                    }
                }
            };
            int weeks = month ? 6 : Math.Max(1, NumberOfWeeksInView);
            for (int w = 0; w < weeks; w++)
            {
                var row = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 2 };
                for (int d = 0; d < 7; d++)
                {
                    var date = first.AddDays(w * 7 + d);
                    bool selected = SelectedDate?.Date == date;
                    row.Children.Add(new Button
                    {
                        Text = date.ToString("dd.MM."),
                        IsEnabled = date >= MinDate.Date && date <= MaxDate.Date && BlackoutDates?.Any(b => b.Date == date) != true,
                        BackgroundColor = selected ? MonthViewSettings?.DateSelectionColor ?? Color.Default : Color.Default,
                        TextColor = selected ? MonthViewSettings?.SelectedDayTextColor ?? Color.Default : Color.Default,
                        Command = new Command(() => Select(date))
                    });
                }
                panel.Children.Add(row);
            }
            if (SelectedDate != null)
                panel.Children.Add(new Label { Text = "Ausgewählt: " + SelectedDate.Value.ToString("dd.MM.yyyy") });
            if (ShowInlineEvents && SelectedDate != null)
            {
                foreach (var item in (DataSource ?? new object[0]).Cast<object>().Where(i => (Value(i, "StartTime") as DateTime?)?.Date == SelectedDate.Value.Date))
                {
                    var label = new Label { Text = Value(item, "Subject")?.ToString() ?? item.ToString() };
                    var tap = new TapGestureRecognizer();
                    tap.Tapped += (s, e) => InlineItemTapped?.Invoke(this, new InlineItemTappedEventArgs(item));
                    label.GestureRecognizers.Add(tap);
                    panel.Children.Add(label);
                }
            }
            Content = panel;
        }

        private void Move(int direction)
        {
            _shown = NumberOfWeeksInView >= 6 ? _shown.AddMonths(direction) : _shown.AddDays(7 * direction * NumberOfWeeksInView);
            Build();
        }

        private static object Value(object item, string name) => item?.GetType().GetProperty(name)?.GetValue(item);
    }
}
