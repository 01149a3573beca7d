using System;
using System.Globalization;
using Xamarin.Forms;

namespace NortaTro.Converters
{
    /// <summary>
    /// True for a count (or id) above zero, false for zero or none.
    /// </summary>
    public class CountToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int count && count > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
