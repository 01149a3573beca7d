// Stand-in for Syncfusion's SfButton (Syncfusion.Buttons.XForms): a Xamarin.Forms Button (Text, Command,
// Clicked, TextColor, BorderWidth …) whose corner radius is given as a double, as the rich-text editor's
// round toolbar buttons set it (half their height).
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class SfButton : Button
    {
        /// <summary>
        /// The corner radius, drawn rounded to whole units: 15.5 gives 16.
        /// </summary>
        public new double CornerRadius
        {
            get => base.CornerRadius;
            set => base.CornerRadius = (int)Math.Round(value, MidpointRounding.AwayFromZero);
        }
    }
}
