// Stand-in for Syncfusion's SfComboBox (Syncfusion.SfComboBox.XForms): an entry with Text (Watermark while
// empty; typing only in IsEditableMode) and a "▼" button that opens the drop-down list, one button per
// item of DataSource with its DisplayMemberPath text. Typing filters the list (the text anywhere in the
// item's text, any case). A tap selects the item and closes the list; with MultiSelectMode.Token it adds
// the item to the chosen ones, shown as tokens with a "✕" that takes them out, and SelectedItem is a new
// collection of the chosen items each time. Every change of SelectedItem raises SelectionChanged.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    public enum MultiSelectMode
    {
        None,
        Token
    }

    public enum TokensWrapMode
    {
        None,
        Wrap
    }

    public class SfComboBox : ContentView
    {
        public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(SfComboBox),
            propertyChanged: (b, o, n) => ((SfComboBox)b).OnDataSourceChanged(o as INotifyCollectionChanged, n as INotifyCollectionChanged));
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfComboBox), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfComboBox)b).OnSelectedItemChanged());

        private readonly Entry _entry = new Entry { IsReadOnly = true, HorizontalOptions = LayoutOptions.FillAndExpand };
        private readonly FlexLayout _tokens = new FlexLayout();
        private readonly StackLayout _dropDown = new StackLayout { IsVisible = false, Spacing = 0 };
        private TokenSettings _tokenSettings;
        private bool _selecting;

        public SfComboBox()
        {
            var open = new Button { Text = "▼" };
            open.Clicked += (s, e) =>
            {
                _dropDown.IsVisible = !_dropDown.IsVisible;
                BuildDropDown();
            };
            _entry.TextChanged += (s, e) =>
            {
                if (_selecting || !IsEditableMode)
                    return;
                _dropDown.IsVisible = true;
                BuildDropDown();
            };
            var box = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { _entry, open } };
            Content = new StackLayout { Spacing = 2, Children = { _tokens, box, _dropDown } };
        }

        public IEnumerable DataSource { get => (IEnumerable)GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public string DisplayMemberPath { get; set; }
        public string Text { get => _entry.Text; set => _entry.Text = value; }
        public string Watermark { get => _entry.Placeholder; set => _entry.Placeholder = value; }
        public bool IsEditableMode { get => !_entry.IsReadOnly; set => _entry.IsReadOnly = !value; }
        [TypeConverter(typeof(FontSizeConverter))]
        public double TextSize { get => _entry.FontSize; set => _entry.FontSize = value; }
        [TypeConverter(typeof(FontSizeConverter))]
        public double DropDownTextSize { get; set; } = -1;
        public MultiSelectMode MultiSelectMode { get; set; }
        public bool IsSelectedItemsVisibleInDropDown { get; set; } = true;
        public TokenSettings TokenSettings { get => _tokenSettings; set { _tokenSettings = value; BuildTokens(); } }

        public TokensWrapMode TokensWrapMode
        {
            get => _tokens.Wrap == FlexWrap.Wrap ? TokensWrapMode.Wrap : TokensWrapMode.None;
            set => _tokens.Wrap = value == TokensWrapMode.Wrap ? FlexWrap.Wrap : FlexWrap.NoWrap;
        }

        /// <summary>
        /// The stand-in grows with its tokens whether or not this is set.
        /// </summary>
        public bool EnableAutoSize { get; set; }

        public event EventHandler SelectionChanged;

        private bool TokenMode => MultiSelectMode == MultiSelectMode.Token;

        /// <summary>
        /// The chosen items in token mode.
        /// </summary>
        private List<object> Chosen => (SelectedItem as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();

        private void OnDataSourceChanged(INotifyCollectionChanged oldItems, INotifyCollectionChanged newItems)
        {
            if (oldItems != null)
                oldItems.CollectionChanged -= OnItemsChanged;
            if (newItems != null)
                newItems.CollectionChanged += OnItemsChanged;
            BuildDropDown();
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => BuildDropDown();

        /// <summary>
        /// A tap on an item: it becomes the selection, or in token mode it is added to (or, when already
        /// chosen, taken out of) the chosen items.
        /// </summary>
        private void Select(object item)
        {
            if (!TokenMode)
            {
                _dropDown.IsVisible = false;
                SelectedItem = item;
                return;
            }
            var chosen = new ObservableCollection<object>(Chosen);
            if (!chosen.Remove(item))
                chosen.Add(item);
            SelectedItem = chosen;
        }

        private void OnSelectedItemChanged()
        {
            _selecting = true;
            _entry.Text = TokenMode ? null : DisplayText(SelectedItem);
            _selecting = false;
            BuildTokens();
            BuildDropDown();
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void BuildTokens()
        {
            _tokens.Children.Clear();
            if (!TokenMode)
                return;
            var settings = TokenSettings ?? new TokenSettings();
            foreach (var item in Chosen)
            {
                var label = new Label { Text = DisplayText(item), TextColor = settings.TextColor, FontFamily = settings.FontFamily, VerticalOptions = LayoutOptions.Center };
                if (settings.FontSize > 0)
                    label.FontSize = settings.FontSize;
                var remove = new Button { Text = "✕", TextColor = settings.DeleteButtonColor, BackgroundColor = Color.Transparent };
                remove.Clicked += (s, e) => Select(item);
                _tokens.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, BackgroundColor = settings.BackgroundColor, Children = { label, remove } });
            }
        }

        /// <summary>
        /// The open list: the items whose text holds the typed text (all of them while the entry shows the
        /// selection), in token mode without the chosen ones unless IsSelectedItemsVisibleInDropDown.
        /// </summary>
        private void BuildDropDown()
        {
            _dropDown.Children.Clear();
            if (!_dropDown.IsVisible)
                return;
            var chosen = TokenMode ? Chosen : new List<object> { SelectedItem };
            string filter = IsEditableMode && _entry.Text != DisplayText(SelectedItem) ? _entry.Text : null;
            foreach (var item in DataSource ?? new object[0])
            {
                string text = DisplayText(item) ?? "";
                bool isChosen = chosen.Contains(item);
                if (TokenMode && isChosen && !IsSelectedItemsVisibleInDropDown)
                    continue;
                if (!string.IsNullOrEmpty(filter) && text.IndexOf(filter, StringComparison.OrdinalIgnoreCase) < 0)
                    continue;
                var row = new Button { Text = text, BackgroundColor = isChosen ? Color.LightGray : Color.Transparent };
                if (DropDownTextSize > 0)
                    row.FontSize = DropDownTextSize;
                row.Clicked += (s, e) => Select(item);
                _dropDown.Children.Add(row);
            }
        }

        private string DisplayText(object item) => string.IsNullOrEmpty(DisplayMemberPath)
            ? item?.ToString()
            : item?.GetType().GetProperty(DisplayMemberPath)?.GetValue(item)?.ToString();
    }
}
