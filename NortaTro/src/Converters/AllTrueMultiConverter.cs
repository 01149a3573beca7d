/*
 * A one-way multi-binding converter that folds several bound values into one bool.
 */
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace NortaTro.Converters
{
    /// <summary>
    /// True when every bound value is true.
    /// </summary>
    public class AllTrueMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A null array gives false and an empty one gives true; a value that is unbound or not
            // a bool counts as false.
            return values != null && values.All(i => i is bool b && b);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
