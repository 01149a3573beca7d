// Stand-in for Syncfusion's SfBorder (Syncfusion.Core.XForms): a ContentView that keeps its content inside
// a border of BorderColor and BorderWidth with rounded corners (CornerRadius, given as a double).
using Xamarin.Forms;

namespace Syncfusion.XForms.Border
{
    public class SfBorder : ContentView
    {
        public Color BorderColor { get; set; } = Color.Default;
        public double BorderWidth { get; set; }
        public double CornerRadius { get; set; }
    }
}
