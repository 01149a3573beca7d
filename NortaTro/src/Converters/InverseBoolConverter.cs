using System;
using System.Globalization;
using Xamarin.Forms;

namespace NortaTro.Converters
{
    /// <summary>
    /// Negates a bool, e.g. to show a label while a button is hidden.
    /// </summary>
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
