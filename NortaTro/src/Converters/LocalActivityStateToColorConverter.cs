using System;
using System.Globalization;
using NortaTro.Enums;
using Xamarin.Forms;

namespace NortaTro.Converters
{
    /// <summary>
    /// Colours a document's activity state: red when it has to be sent again, green when it is up to date.
    /// </summary>
    public class LocalActivityStateToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is LocalActivityState state && state == LocalActivityState.Expired ? Color.Red : Color.Green;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
