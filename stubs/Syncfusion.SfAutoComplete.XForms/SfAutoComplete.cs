// Stand-in for Syncfusion's SfAutoComplete (Syncfusion.SfAutoComplete.XForms): an entry (typed into by its
// x:Name) and, below it, a button per DataSource item whose DisplayMemberPath text matches the typed text
// (SuggestionMode; with ShowSuggestionsOnFocus an empty text matches all). Tapping a suggestion selects it:
// Text becomes its text and SelectionChanged reports it as Value. The entry's focus is the box's focus, so its
// Focused/Unfocused events come with the box as VisualElement.
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfAutoComplete.XForms
{
    public enum AutoCompleteMode { SuggestAppend }

    public enum SuggestionMode { StartsWith, Contains }

    public enum TextHighlightMode { MultipleOccurrence }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(object value) { Value = value; }
        public object Value { get; }
    }

    public class SfAutoComplete : ContentView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SfAutoComplete), "", BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfAutoComplete)b).Build());
        public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(SfAutoComplete),
            propertyChanged: (b, o, n) => ((SfAutoComplete)b).Build());

        private readonly Entry _entry = new Entry();
        private readonly StackLayout _suggestions = new StackLayout();

        public SfAutoComplete()
        {
            _entry.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
            _entry.Focused += (s, e) => SetValueFromRenderer(IsFocusedPropertyKey, true);
            _entry.Unfocused += (s, e) => SetValueFromRenderer(IsFocusedPropertyKey, false);
            Content = new StackLayout { Children = { _entry, _suggestions } };
        }

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public IEnumerable DataSource { get => (IEnumerable)GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }
        public string DisplayMemberPath { get; set; }
        public SuggestionMode SuggestionMode { get; set; }
        public bool ShowSuggestionsOnFocus { get; set; }
        /// <summary>
        /// AutoCompleteMode, TextHighlightMode, AllowSelectionOnKeyNavigation, EnableAutoSize and
        /// ShowClearButton are only stored in this stub; Syncfusion's control acts on them, for
        /// example appending the suggested text in SuggestAppend mode, highlighting the matched
        /// text and showing a clear button in the entry.
        /// </summary>
        public AutoCompleteMode AutoCompleteMode { get; set; }
        public TextHighlightMode TextHighlightMode { get; set; }
        public bool AllowSelectionOnKeyNavigation { get; set; }
        public bool EnableAutoSize { get; set; }
        public bool ShowClearButton { get; set; }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public void Clear() => Text = "";

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(StyleId))
                _entry.StyleId = StyleId;
        }

        private void Build()
        {
            _suggestions.Children.Clear();
            string text = Text ?? "";
            if (text.Length == 0 && !ShowSuggestionsOnFocus)
                return;
            foreach (var item in (DataSource ?? new object[0]).Cast<object>().Where(i => Matches(Display(i), text)))
                _suggestions.Children.Add(new Button { Text = Display(item), Command = new Command(() => Select(item)) });
        }

        private void Select(object item)
        {
            Text = Display(item);
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(item));
        }

        private bool Matches(string value, string text)
        {
            var comparison = SuggestionMode.ToString().EndsWith("CaseSensitive") ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            value ??= "";
            switch (SuggestionMode)
            {
                case SuggestionMode.Contains: return value.IndexOf(text, comparison) >= 0;
                default: return value.StartsWith(text, comparison);
            }
        }

        private string Display(object item) =>
            (string.IsNullOrEmpty(DisplayMemberPath) ? item : item?.GetType().GetProperty(DisplayMemberPath)?.GetValue(item))?.ToString();
    }
}
