using System;
using System.Globalization;
using Xamarin.Forms;

namespace NortaTro.Converters
{
    /// <summary>
    /// True for an amount other than zero (e.g. a proofed amount), false for zero or none.
    /// </summary>
    public class DecimalToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is decimal amount && amount != 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
