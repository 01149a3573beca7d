// Stand-in for Syncfusion's calendar month view settings (Syncfusion.SfCalendar.XForms): the colours and fonts
// a project XAML file (CalendarMonthViewSettings) sets; the stand-in's day buttons use the selection colours.
using Xamarin.Forms;

namespace Syncfusion.SfCalendar.XForms
{
    public class MonthViewSettings : BindableObject
    {
        public Color CurrentMonthBackgroundColor { get; set; }
        public Color CurrentMonthTextColor { get; set; }
        public Color PreviousMonthBackgroundColor { get; set; }
        public Color PreviousMonthTextColor { get; set; }
        public Color DateSelectionColor { get; set; }
        public Color SelectedDayTextColor { get; set; }
        public string DayHeaderFormat { get; set; }
        public double DayFontSize { get; set; }
        public double DayHeaderFontSize { get; set; }
        public Color DayHeaderBackgroundColor { get; set; }
        public Color DayHeaderTextColor { get; set; }
        public double SelectionRadius { get; set; }
        public Color TodaySelectionTextColor { get; set; }
        public Color TodaySelectionBackgroundColor { get; set; }
        public Color HeaderBackgroundColor { get; set; }
        public double HeaderFontSize { get; set; }
        public Color HeaderTextColor { get; set; }
        public Color WeekEndTextColor { get; set; }
        public Color WeekEndBackgroundColor { get; set; }
        public Color TodayBorderColor { get; set; }
        public Color TodayTextColor { get; set; }
    }
}

namespace Syncfusion.SfCalendar.XForms.Internals
{
    /// <summary>
    /// SchedulerView imports this namespace; nothing of it is used.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}
