/*
 * Turns a DocuListModel into a left-only margin that grows with its Level, so bound rows indent by
 * depth; converting back is not supported.
 */
using System;
using System.Globalization;
using NortaTro.Models;
using Xamarin.Forms;

namespace NortaTro.Views
{
    /// <summary>
    /// Indents a documentation row by its depth below the main documentation.
    /// </summary>
    public class DocuMarginConverter : IValueConverter
    {
        private const double IndentPerLevel = 20;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Level 2 gives a left margin of 2 × 20 = 40; null or any non-DocuListModel value
            // gives 0.
            return new Thickness((value as DocuListModel)?.Level * IndentPerLevel ?? 0, 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
