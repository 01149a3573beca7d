// Stand-in for Syncfusion's SfNumericTextBox (Syncfusion.SfNumericTextBox.XForms): an entry (typed into by its
// x:Name or Watermark) whose text is parsed in the current culture into Value (a double rounded to
// MaximumNumberDecimalDigits; empty text is null with AllowNull, else 0) when typing completes or the entry
// loses focus; text that is no number puts the current value back. Completed follows the parse; the entry's
// focus is the box's focus (Focused/Unfocused).
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Syncfusion.SfNumericTextBox.XForms
{
    public class SfNumericTextBox : ContentView
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(object), typeof(SfNumericTextBox), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfNumericTextBox)b).ShowValue());
        public static readonly BindableProperty AllowNullProperty = BindableProperty.Create(nameof(AllowNull), typeof(bool), typeof(SfNumericTextBox), false);
        public static readonly BindableProperty MaximumNumberDecimalDigitsProperty = BindableProperty.Create(nameof(MaximumNumberDecimalDigits), typeof(int), typeof(SfNumericTextBox), 2,
            propertyChanged: (b, o, n) => ((SfNumericTextBox)b).ShowValue());
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(SfNumericTextBox), 14d,
            propertyChanged: (b, o, n) => ((SfNumericTextBox)b)._entry.FontSize = (double)n);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfNumericTextBox), Color.Default,
            propertyChanged: (b, o, n) => ((SfNumericTextBox)b)._entry.TextColor = (Color)n);

        private readonly Entry _entry = new Entry { Keyboard = Keyboard.Numeric };

        public SfNumericTextBox()
        {
            _entry.Completed += (s, e) =>
            {
                Parse();
                Completed?.Invoke(this, EventArgs.Empty);
            };
            _entry.Focused += (s, e) => SetValueFromRenderer(IsFocusedPropertyKey, true);
            _entry.Unfocused += (s, e) =>
            {
                Parse();
                SetValueFromRenderer(IsFocusedPropertyKey, false);
            };
            Content = _entry;
            ShowValue();
        }

        public object Value { get => GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public bool AllowNull { get => (bool)GetValue(AllowNullProperty); set => SetValue(AllowNullProperty, value); }
        public int MaximumNumberDecimalDigits { get => (int)GetValue(MaximumNumberDecimalDigitsProperty); set => SetValue(MaximumNumberDecimalDigitsProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public string Watermark { get => _entry.Placeholder; set => _entry.Placeholder = value; }

        public event EventHandler Completed;

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(StyleId))
                _entry.StyleId = StyleId;
        }

        /// <summary>
        /// Parsing keeps no Minimum or Maximum bound and no ValueChanged event follows.
        /// Syncfusion's numeric text box has both.
        /// </summary>
        private void Parse()
        {
            var text = _entry.Text?.Trim();
            if (string.IsNullOrEmpty(text))
                Value = AllowNull ? null : (object)0d;
            else if (double.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out double number))
                Value = Math.Round(number, Math.Max(0, MaximumNumberDecimalDigits));
            ShowValue();
        }

        private void ShowValue()
        {
            _entry.Text = Value == null ? "" : Convert.ToDouble(Value, CultureInfo.CurrentCulture).ToString("0." + new string('#', Math.Max(0, MaximumNumberDecimalDigits)), CultureInfo.CurrentCulture);
        }
    }
}
