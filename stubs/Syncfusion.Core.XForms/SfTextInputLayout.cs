// Stand-in for Syncfusion's SfTextInputLayout (Syncfusion.Core.XForms): the hint above its input
// view, a show/hide button for a password entry when enabled, and the error text while HasError.
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
    [ContentProperty(nameof(InputView))]
    public class SfTextInputLayout : ContentView
    {
        public static readonly BindableProperty HintProperty = BindableProperty.Create(nameof(Hint), typeof(string), typeof(SfTextInputLayout));
        public static readonly BindableProperty ErrorTextProperty = BindableProperty.Create(nameof(ErrorText), typeof(string), typeof(SfTextInputLayout));
        public static readonly BindableProperty HasErrorProperty = BindableProperty.Create(nameof(HasError), typeof(bool), typeof(SfTextInputLayout), false);
        public static readonly BindableProperty EnablePasswordVisibilityToggleProperty = BindableProperty.Create(nameof(EnablePasswordVisibilityToggle), typeof(bool), typeof(SfTextInputLayout), false,
            propertyChanged: (b, o, n) => ((SfTextInputLayout)b).Build());
        public static readonly BindableProperty ContainerBackgroundColorProperty = BindableProperty.Create(nameof(ContainerBackgroundColor), typeof(Color), typeof(SfTextInputLayout), Color.Default);
        public static readonly BindableProperty InputViewPaddingProperty = BindableProperty.Create(nameof(InputViewPadding), typeof(Thickness), typeof(SfTextInputLayout), default(Thickness));

        private View _inputView;

        public string Hint { get => (string)GetValue(HintProperty); set => SetValue(HintProperty, value); }
        public string ErrorText { get => (string)GetValue(ErrorTextProperty); set => SetValue(ErrorTextProperty, value); }
        public bool HasError { get => (bool)GetValue(HasErrorProperty); set => SetValue(HasErrorProperty, value); }
        public bool EnablePasswordVisibilityToggle { get => (bool)GetValue(EnablePasswordVisibilityToggleProperty); set => SetValue(EnablePasswordVisibilityToggleProperty, value); }
        public Color ContainerBackgroundColor { get => (Color)GetValue(ContainerBackgroundColorProperty); set => SetValue(ContainerBackgroundColorProperty, value); }
        public Thickness InputViewPadding { get => (Thickness)GetValue(InputViewPaddingProperty); set => SetValue(InputViewPaddingProperty, value); }

        public View InputView
        {
            get => _inputView;
            set { _inputView = value; Build(); }
        }

        private void Build()
        {
            // The hint is a fixed small label above the input here; in Syncfusion's control the
            // hint floats, sitting inside the empty field and moving up when it gets focus or
            // text.
            var hint = new Label { FontSize = 12 };
            hint.SetBinding(Label.TextProperty, new Binding(nameof(Hint), source: this));
            var input = new ContentView { Content = _inputView };
            input.SetBinding(PaddingProperty, new Binding(nameof(InputViewPadding), source: this));
            var error = new Label { FontSize = 12, TextColor = Color.Red };
            error.SetBinding(Label.TextProperty, new Binding(nameof(ErrorText), source: this));
            error.SetBinding(IsVisibleProperty, new Binding(nameof(HasError), source: this));

            var panel = new StackLayout { Spacing = 2, Children = { hint, input } };
            panel.SetBinding(BackgroundColorProperty, new Binding(nameof(ContainerBackgroundColor), source: this));
            if (EnablePasswordVisibilityToggle && _inputView is Entry entry)
            {
                // The show/hide control here is a text button reading "anzeigen" or "verbergen"
                // below the field; Syncfusion's control shows an eye icon inside the field
                // instead.
                var toggle = new Button { Text = "anzeigen" };
                toggle.Clicked += (s, e) =>
                {
                    entry.IsPassword = !entry.IsPassword;
                    toggle.Text = entry.IsPassword ? "anzeigen" : "verbergen";
                };
                panel.Children.Add(toggle);
            }
            panel.Children.Add(error);
            Content = panel;
        }
    }
}
