// Stand-in for Syncfusion's TokenSettings (Syncfusion.SfComboBox.XForms): how SfComboBox draws a token,
// the chosen item in MultiSelectMode.Token, and the "✕" that takes it out.
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    public class TokenSettings
    {
        public Color BackgroundColor { get; set; } = Color.Default;
        public Color TextColor { get; set; } = Color.Default;
        public string FontFamily { get; set; }
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize { get; set; } = -1;
        public Color DeleteButtonColor { get; set; } = Color.Default;
    }
}
