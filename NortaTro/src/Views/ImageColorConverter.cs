using System;
using System.Globalization;
using Xamarin.Forms;

namespace NortaTro.Views
{
    /// <summary>
    /// The colour of a file's icon by its FileType: PDF (1) red, video (2) blue, others gray.
    /// </summary>
    public class ImageColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value as int?)
            {
                case 1: return Application.Current.Resources["Garrilix_red"];
                case 2: return Application.Current.Resources["Garrilix_blue"];
                default: return Application.Current.Resources["Garrilix_gray"];
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
