// Stand-in for Syncfusion's SfCheckBox (Syncfusion.Buttons.XForms): a Xamarin.Forms CheckBox in the
// checked or unchecked colour with the Text beside it. A tap on the box or the text toggles IsChecked and
// runs Command; every change of IsChecked, by a tap or through a binding, raises StateChanged.
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class SfCheckBox : ToggleButton
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(SfCheckBox));

        private readonly CheckBox _box = new CheckBox { VerticalOptions = LayoutOptions.Center };
        private readonly Label _label = new Label { VerticalOptions = LayoutOptions.Center };
        private Color _checkedColor = Color.Default;
        private Color _uncheckedColor = Color.Default;

        public SfCheckBox()
        {
            _box.CheckedChanged += (s, e) =>
            {
                if (e.Value != IsChecked)
                    Toggle();
            };
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => Toggle();
            _label.GestureRecognizers.Add(tap);
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 4, Children = { _box, _label } };
        }

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public string Text { get => _label.Text; set => _label.Text = value; }
        public string FontFamily { get => _label.FontFamily; set => _label.FontFamily = value; }
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize { get => _label.FontSize; set => _label.FontSize = value; }
        public Color CheckedColor { get => _checkedColor; set { _checkedColor = value; UpdateBox(); } }
        public Color UncheckedColor { get => _uncheckedColor; set { _uncheckedColor = value; UpdateBox(); } }

        public event EventHandler StateChanged;

        /// <summary>
        /// A tap: the state flips and the command runs.
        /// </summary>
        private void Toggle()
        {
            IsChecked = !IsChecked;
            if (Command?.CanExecute(null) == true)
                Command.Execute(null);
        }

        protected override void OnIsCheckedChanged()
        {
            UpdateBox();
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateBox()
        {
            _box.IsChecked = IsChecked;
            _box.Color = IsChecked ? CheckedColor : UncheckedColor;
        }

        /// <summary>
        /// The name given in XAML also names the box, so the device can tap it by that name.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(StyleId))
                _box.StyleId = StyleId;
        }
    }
}
