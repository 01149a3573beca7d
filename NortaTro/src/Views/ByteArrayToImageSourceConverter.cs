using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace NortaTro.Views
{
    /// <summary>
    /// Shows image bytes (a file's thumbnail) as an image; null without bytes.
    /// </summary>
    public class ByteArrayToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var bytes = value as byte[];
            return bytes == null || bytes.Length == 0 ? null : ImageSource.FromStream(() => new MemoryStream(bytes));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
