using System;
using System.Globalization;
using Xamarin.Forms;

namespace NortaTro.Converters
{
    /// <summary>
    /// The lock glyph for a booking with a proofed amount, nothing otherwise.
    /// </summary>
    public class AmountProofedToLockIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is decimal amount && amount != 0 ? "\uf30d" : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
