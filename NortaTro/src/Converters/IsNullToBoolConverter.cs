using System;
using System.Globalization;
using Xamarin.Forms;

namespace NortaTro.Converters
{
    /// <summary>
    /// True when there is a value (e.g. a date), false for none.
    /// </summary>
    public class IsNullToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
