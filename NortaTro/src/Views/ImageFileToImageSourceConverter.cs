using System;
using System.Globalization;
using Xamarin.Forms;

namespace NortaTro.Views
{
    /// <summary>
    /// Shows the image file at a path; null without a path.
    /// </summary>
    public class ImageFileToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrEmpty(value as string) ? null : ImageSource.FromFile((string)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
