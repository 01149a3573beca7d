/*
 * Builds a two-column Syncfusion picker of hour and minute strings. The constructor fills Hours
 * and Minutes and nests both collections inside Time, hours first. Time then becomes the
 * ItemsSource, so column 0 holds hours and column 1 minutes, matching the "Std." and "Min."
 * headers. Each column starts with an empty-string entry, followed by zero-padded values.
 */
using System.Collections.ObjectModel;
using Syncfusion.SfPicker.XForms;

using System.ComponentModel;
using Xamarin.Forms;

namespace NortaTro.Helpers
{
    public class TimeSelectionPicker : SfPicker, INotifyPropertyChanged
    {
        private ObservableCollection<object> _time;
        private ObservableCollection<object> _minutes;
        private ObservableCollection<object> _hours;

        public ObservableCollection<string> Headers { get; set; }

        /// <summary>
        /// Each setter raises PropertyChanged only when a different collection reference is
        /// assigned.
        /// </summary>
        public ObservableCollection<object> Time
        {
            get { return _time; }
            set
            {
                if (_time != value)
                {
                    _time = value;
                    OnPropertyChanged("Time");
                }
            }
        }

        public ObservableCollection<object> Minutes
        {
            get { return _minutes; }
            set
            {
                if (_minutes != value)
                {
                    _minutes = value;
                    OnPropertyChanged("Minutes");
                }
            }
        }

        public ObservableCollection<object> Hours
        {
            get { return _hours; }
            set
            {
                if (_hours != value)
                {
                    _hours = value;
                    OnPropertyChanged("Hours");
                }
            }
        }

        public TimeSelectionPicker()
		{
			Time = new ObservableCollection<object>();
			Minutes = new ObservableCollection<object>();
			Hours = new ObservableCollection<object>();
			PopulateTimeCollection();

			ItemsSource = Time;
			Headers = new ObservableCollection<string>();
			Headers.Add("Std.");
			Headers.Add("Min.");
			ColumnHeaderText = Headers;
			ShowFooter = false;
			ShowHeader = true;
			ShowColumnHeader = true;

			if (Device.RuntimePlatform != "WPF")
			{
				// Needs the "Garrilix_blue" entry in the application resources, otherwise the
				// lookup throws.
				HeaderBackgroundColor = (Color)Application.Current.Resources["Garrilix_blue"];
			}

			HeaderHeight = 80;
			EnableLooping = true;
			// This later assignment replaces the earlier ShowFooter value, so the footer ends up
			// shown.
			ShowFooter = true;
		}

        public void PopulateTimeCollection()
		{
			Minutes = PopulateMinutes();
			Hours = PopulateHours();

			// Time is never cleared, so calling this again appends a second pair of columns, while
			// Hours and Minutes are replaced with new collections.
			Time.Add(Hours);
			Time.Add(Minutes);
		}

		/// <summary>
		/// With minutesInterval 5 the list is "", 00, 05 … 55, which is 13 entries. The default of
		/// 1 gives "" plus 00 to 59, 61 entries. The interval must be positive for the loop to end.
		/// </summary>
		public ObservableCollection<object> PopulateMinutes(int minutesInterval = 1)
		{
			ObservableCollection<object> _minutes = new ObservableCollection<object>();
			_minutes.Add("");
			for (int i = 0; i < 60; i += minutesInterval)
			{
				// should look like 00,05,10,15
				if (i < 10)
				{
					_minutes.Add("0" + i.ToString());
				}
				else
				{
					_minutes.Add(i.ToString());
				}
			}

			return _minutes;
		}

		public ObservableCollection<object> PopulateHours()
		{
			ObservableCollection<object> _hours = new ObservableCollection<object>();
			_hours.Add("");
			// Produces "" followed by 00 to 23, which is 25 entries.
			for (int i = 0; i < 24; i++)
			{
				// should look like 00,01,02,... 09,10,...
				if (i < 10)
				{
					_hours.Add("0" + i.ToString());
				}
				else
				{
					_hours.Add(i.ToString());
				}
			}

			return _hours;
		}
	}
}
