// Stand-in for Syncfusion's SfBadgeView (Syncfusion.SfBadgeView.XForms): its content; the badge (a dot in
// BadgeSettings' colour) is drawing only and shows no text.
using Xamarin.Forms;

namespace Syncfusion.XForms.BadgeView
{
    public enum BadgeIcon { Dot }

    public enum BadgePosition { TopLeft }

    public enum BadgeType { None }

    public class BadgeSetting : BindableObject
    {
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(BadgeSetting), Color.Default);

        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public BadgeIcon BadgeIcon { get; set; }
        public BadgePosition BadgePosition { get; set; }
        public BadgeType BadgeType { get; set; }
        public Point Offset { get; set; }
    }

    public class SfBadgeView : ContentView
    {
        private BadgeSetting _badgeSettings;

        public BadgeSetting BadgeSettings
        {
            get => _badgeSettings;
            set
            {
                _badgeSettings = value;
                if (value != null)
                    SetInheritedBindingContext(value, BindingContext);
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (_badgeSettings != null)
                SetInheritedBindingContext(_badgeSettings, BindingContext);
        }
    }
}

namespace Syncfusion.SfBadgeView.XForms
{
    /// <summary>
    /// SchedulerView imports this namespace (the assembly's name); the badge view lives in Syncfusion.XForms.BadgeView.
    /// </summary>
    public static class NamespaceMarker
    {
    }
}
