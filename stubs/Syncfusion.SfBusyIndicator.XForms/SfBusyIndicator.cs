// Stand-in for Syncfusion's SfBusyIndicator (Syncfusion.SfBusyIndicator.XForms): while IsBusy it shows its
// Title with "…" (no animation); otherwise nothing.
using Xamarin.Forms;

namespace Syncfusion.SfBusyIndicator.XForms
{
    public enum AnimationTypes { Print, Cupertino, LinearMaterial }

    public class SfBusyIndicator : ContentView
    {
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(SfBusyIndicator), false,
            propertyChanged: (b, o, n) => ((SfBusyIndicator)b).Show());
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(SfBusyIndicator),
            propertyChanged: (b, o, n) => ((SfBusyIndicator)b).Show());

        private readonly Label _label = new Label { IsVisible = false };

        public SfBusyIndicator()
        {
            Content = _label;
        }

        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public Color TextColor { get => _label.TextColor; set => _label.TextColor = value; }
        /// <summary>
        /// AnimationType, ViewBoxWidth and ViewBoxHeight are only stored here; Syncfusion's control
        /// draws the chosen animation at that size.
        /// </summary>
        public AnimationTypes AnimationType { get; set; }
        public double ViewBoxWidth { get; set; }
        public double ViewBoxHeight { get; set; }

        private void Show()
        {
            _label.Text = (Title ?? "") + " …";
            _label.IsVisible = IsBusy;
        }
    }
}
