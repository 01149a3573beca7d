// Stand-in for Syncfusion's SfPicker (Syncfusion.SfPicker.XForms): a picker that shows its header,
// one tappable row (a Button) per item and its footer while open (always in Default mode). Tapping a
// row selects the item; the default footer's OK button closes the picker. Items that are lists are columns.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.SfPicker.XForms
{
    public enum PickerMode
    {
        Default,
        Dialog
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public object OldValue { get; set; }
        public object NewValue { get; set; }
    }

    public class SfPicker : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = Create(nameof(ItemsSource), typeof(object));
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfPicker), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfPicker)b).OnSelectionChanged(o, n));
        public static readonly BindableProperty DisplayMemberPathProperty = Create(nameof(DisplayMemberPath), typeof(string));
        public static readonly BindableProperty HeaderTextProperty = Create(nameof(HeaderText), typeof(string));
        public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfPicker), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfPicker)b).OnIsOpenChanged((bool)n));
        public static readonly BindableProperty PickerWidthProperty = Create(nameof(PickerWidth), typeof(double), -1d);
        public static readonly BindableProperty SelectionChangedCommandProperty = Create(nameof(SelectionChangedCommand), typeof(ICommand));
        public static readonly BindableProperty ClosedCommandProperty = Create(nameof(ClosedCommand), typeof(ICommand));

        private static BindableProperty Create(string name, Type type, object defaultValue = null) =>
            BindableProperty.Create(name, type, typeof(SfPicker), defaultValue, propertyChanged: (b, o, n) => ((SfPicker)b).Build());

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public string DisplayMemberPath { get => (string)GetValue(DisplayMemberPathProperty); set => SetValue(DisplayMemberPathProperty, value); }
        public string HeaderText { get => (string)GetValue(HeaderTextProperty); set => SetValue(HeaderTextProperty, value); }
        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
        public double PickerWidth { get => (double)GetValue(PickerWidthProperty); set => SetValue(PickerWidthProperty, value); }
        public ICommand SelectionChangedCommand { get => (ICommand)GetValue(SelectionChangedCommandProperty); set => SetValue(SelectionChangedCommandProperty, value); }
        public ICommand ClosedCommand { get => (ICommand)GetValue(ClosedCommandProperty); set => SetValue(ClosedCommandProperty, value); }

        public PickerMode PickerMode { get; set; }
        public bool ShowHeader { get; set; } = true;
        public bool ShowFooter { get; set; }
        public bool ShowColumnHeader { get; set; }
        public object ColumnHeaderText { get; set; }
        public bool EnableLooping { get; set; }
        public double HeaderHeight { get; set; }
        public View HeaderView { get; set; }
        public View FooterView { get; set; }
        public Color HeaderBackgroundColor { get; set; } = Color.Default;
        public Color HeaderTextColor { get; set; } = Color.Default;
        public Color SelectedItemTextColor { get; set; } = Color.Default;
        public Color SelectionBackgroundColor { get; set; } = Color.Default;

        public event EventHandler Opened;
        public event EventHandler Closed;
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        private void OnSelectionChanged(object oldValue, object newValue)
        {
            var args = new SelectionChangedEventArgs { OldValue = oldValue, NewValue = newValue };
            SelectionChanged?.Invoke(this, args);
            if (SelectionChangedCommand?.CanExecute(args) == true)
                SelectionChangedCommand.Execute(args);
            Build();
        }

        private void OnIsOpenChanged(bool isOpen)
        {
            Build();
            if (isOpen)
            {
                Opened?.Invoke(this, EventArgs.Empty);
                return;
            }
            Closed?.Invoke(this, EventArgs.Empty);
            if (ClosedCommand?.CanExecute(null) == true)
                ClosedCommand.Execute(null);
        }

        /// <summary>
        /// The shown content: nothing while a dialog picker is closed, else header, rows and footer.
        /// </summary>
        private void Build()
        {
            // A Dialog picker here shows inline in its own place once open. Syncfusion's picker
            // shows it as a pop-up over the page.
            if (PickerMode == PickerMode.Dialog && !IsOpen)
            {
                Content = null;
                return;
            }

            // Items are plain buttons in a StackLayout, so EnableLooping, HeaderHeight and
            // ShowColumnHeader have no effect. Syncfusion's picker scrolls its items as a wheel
            // that can loop.
            var panel = new StackLayout { BackgroundColor = Color.White, WidthRequest = PickerWidth };
            if (ShowHeader)
                panel.Children.Add(HeaderView ?? new Label { Text = HeaderText, TextColor = HeaderTextColor, BackgroundColor = HeaderBackgroundColor, Padding = 10 });

            var items = (ItemsSource as IEnumerable ?? new object[0]).Cast<object>().ToList();
            if (items.Count > 0 && items.All(i => i is IEnumerable && !(i is string)))
            {
                BuildColumns(panel, items);
                items = new List<object>();
            }
            foreach (var item in items)
            {
                bool selected = Equals(item, SelectedItem);
                var row = new Button
                {
                    Text = DisplayText(item),
                    TextColor = selected ? SelectedItemTextColor : Color.Default,
                    BackgroundColor = selected ? SelectionBackgroundColor : Color.Transparent
                };
                row.Clicked += (s, e) => SelectedItem = item;
                panel.Children.Add(row);
            }

            if (ShowFooter)
                panel.Children.Add(FooterView ?? new Button { Text = "OK", Command = new Command(() => IsOpen = false) });
            Content = panel;
        }

        /// <summary>
        /// A picker whose items are columns (e.g. hours and minutes): each column's header and values; its
        /// selection is the list of the chosen value per column. A value is also named by its column header,
        /// e.g. "Min. 30".
        /// </summary>
        private void BuildColumns(StackLayout panel, List<object> columns)
        {
            var headers = (ColumnHeaderText as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();
            for (int c = 0; c < columns.Count; c++)
            {
                int column = c;
                var values = ((IEnumerable)columns[c]).Cast<object>().ToList();
                // A column header shows whenever ColumnHeaderText gives one, whatever
                // ShowColumnHeader says. Syncfusion's picker shows column headers only when
                // ShowColumnHeader is true.
                string header = c < headers.Count ? headers[c]?.ToString() : null;
                if (header != null)
                    panel.Children.Add(new Label { Text = header });
                foreach (var value in values)
                {
                    var selected = (SelectedItem as IList)?.Count > column && Equals(((IList)SelectedItem)[column], value);
                    var row = new Button { Text = DisplayText(value), AutomationId = (header + " " + value).Trim(), BackgroundColor = selected ? SelectionBackgroundColor : Color.Transparent };
                    row.Clicked += (s, e) =>
                    {
                        var selection = new ObservableCollection<object>(columns.Select((col, i) => (SelectedItem as IList)?.Count > i ? ((IList)SelectedItem)[i] : ((IEnumerable)col).Cast<object>().FirstOrDefault()));
                        selection[column] = value;
                        SelectedItem = selection;
                    };
                    panel.Children.Add(row);
                }
            }
        }

        private string DisplayText(object item)
        {
            if (item == null || string.IsNullOrEmpty(DisplayMemberPath))
                return item?.ToString();
            return item.GetType().GetProperty(DisplayMemberPath)?.GetValue(item)?.ToString();
        }
    }
}
