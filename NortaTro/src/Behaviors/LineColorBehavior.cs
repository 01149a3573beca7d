using Xamarin.Forms;

namespace NortaTro.Behaviors
{
    /// <summary>
    /// Colour of the underline of an input (attached property), read by the platform's rendering
    /// of the input.
    /// </summary>
    public static class LineColorBehavior
    {
        public static readonly BindableProperty LineColorProperty =
            BindableProperty.CreateAttached("LineColor", typeof(Color), typeof(LineColorBehavior), Color.Default);
    }
}
