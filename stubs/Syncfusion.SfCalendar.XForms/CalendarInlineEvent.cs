// Stand-in for Syncfusion's calendar events (Syncfusion.SfCalendar.XForms): an event shown on its day of an
// SfCalendar whose DataSource holds it.
using System;
using System.Collections.ObjectModel;

namespace Syncfusion.SfCalendar.XForms
{
    public class CalendarInlineEvent
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string Subject { get; set; }
        public bool IsAllDay { get; set; }
    }

    public class CalendarEventCollection : ObservableCollection<CalendarInlineEvent>
    {
    }
}
