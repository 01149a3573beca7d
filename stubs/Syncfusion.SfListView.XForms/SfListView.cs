// Stand-in for Syncfusion's SfListView (Syncfusion.SfListView.XForms): a vertical stack of rows, one per item of
// its DataSource's DisplayItems (ItemsSource, filtered and sorted), each built from ItemTemplate (or a selector,
// or SelectedItemTemplate for a selected item) with the item as BindingContext, followed by RightSwipeTemplate's
// actions when swiping is allowed. Tapping a row raises ItemTapped and TapCommand and then selects it as
// SelectionMode says (SelectionChanged follows); holding it (a long press, a secondary
// click) raises ItemHolding, HoldCommand and LongPressCommand.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public class SfListView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = Create(nameof(ItemsSource), typeof(IEnumerable), null,
            (l, o, n) => l.DataSource.Source = (IEnumerable)n);
        public static readonly BindableProperty ItemTemplateProperty = Create(nameof(ItemTemplate), typeof(DataTemplate));
        public static readonly BindableProperty SelectedItemTemplateProperty = Create(nameof(SelectedItemTemplate), typeof(DataTemplate));
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfListView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfListView)b).OnSelectedItemChanged(n));
        public static readonly BindableProperty SelectionModeProperty = Create(nameof(SelectionMode), typeof(SelectionMode), SelectionMode.Single);
        public static readonly BindableProperty SelectionGestureProperty = Create(nameof(SelectionGesture), typeof(TouchGesture), TouchGesture.Tap);
        public static readonly BindableProperty AutoFitModeProperty = Create(nameof(AutoFitMode), typeof(AutoFitMode), AutoFitMode.None);
        public static readonly BindableProperty ItemSpacingProperty = Create(nameof(ItemSpacing), typeof(Thickness), default(Thickness));
        public static readonly BindableProperty SelectionBackgroundColorProperty = Create(nameof(SelectionBackgroundColor), typeof(Color), Color.LightGray);
        public static readonly BindableProperty TapCommandProperty = Create(nameof(TapCommand), typeof(ICommand));
        public static readonly BindableProperty HoldCommandProperty = Create(nameof(HoldCommand), typeof(ICommand));
        public static readonly BindableProperty LongPressCommandProperty = Create(nameof(LongPressCommand), typeof(ICommand));

        private static BindableProperty Create(string name, Type type, object defaultValue = null, Action<SfListView, object, object> changed = null) =>
            BindableProperty.Create(name, type, typeof(SfListView), defaultValue,
                propertyChanged: (b, o, n) => { changed?.Invoke((SfListView)b, o, n); ((SfListView)b).Build(); });

        private DataTemplate _headerTemplate, _rightSwipeTemplate;

        public SfListView()
        {
            DataSource.DisplayItemsChanged += (s, e) => Build();
            SelectedItems.CollectionChanged += (s, e) => Build();
        }

        public Syncfusion.DataSource.DataSource DataSource { get; } = new Syncfusion.DataSource.DataSource();
        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public DataTemplate SelectedItemTemplate { get => (DataTemplate)GetValue(SelectedItemTemplateProperty); set => SetValue(SelectedItemTemplateProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        /// <summary>The device has one kind of tap: every row tap is the selection gesture.</summary>
        public TouchGesture SelectionGesture { get => (TouchGesture)GetValue(SelectionGestureProperty); set => SetValue(SelectionGestureProperty, value); }
        public AutoFitMode AutoFitMode { get => (AutoFitMode)GetValue(AutoFitModeProperty); set => SetValue(AutoFitModeProperty, value); }
        public Thickness ItemSpacing { get => (Thickness)GetValue(ItemSpacingProperty); set => SetValue(ItemSpacingProperty, value); }
        public Color SelectionBackgroundColor { get => (Color)GetValue(SelectionBackgroundColorProperty); set => SetValue(SelectionBackgroundColorProperty, value); }
        /// <summary>Executed with the ItemTappedEventArgs of a row tap.</summary>
        public ICommand TapCommand { get => (ICommand)GetValue(TapCommandProperty); set => SetValue(TapCommandProperty, value); }
        /// <summary>Executed with the ItemHoldingEventArgs of a long press on a row (the device's hold).</summary>
        public ICommand HoldCommand { get => (ICommand)GetValue(HoldCommandProperty); set => SetValue(HoldCommandProperty, value); }
        public ICommand LongPressCommand { get => (ICommand)GetValue(LongPressCommandProperty); set => SetValue(LongPressCommandProperty, value); }

        /// <summary>Shown above the rows with the list's BindingContext.</summary>
        public DataTemplate HeaderTemplate { get => _headerTemplate; set { _headerTemplate = value; Build(); } }
        public DataTemplate RightSwipeTemplate { get => _rightSwipeTemplate; set { _rightSwipeTemplate = value; Build(); } }
        public bool AllowSwiping { get; set; }
        public View ScrollDownHelpIcon { get; set; }
        public Thickness FocusBorderThickness { get; set; }
        public bool IsScrollBarVisible { get; set; } = true;
        public bool IsScrollingEnabled { get; set; } = true;
        /// <summary>
        /// ItemSize is stored but never read, so each row takes its content's height. Syncfusion's
        /// list view gives rows ItemSize's height unless AutoFitMode fits them.
        /// </summary>
        public double ItemSize { get; set; }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        /// <summary>A long press on a row (the device's hold).</summary>
        public event EventHandler<ItemHoldingEventArgs> ItemHolding;
        public event EventHandler<ItemSelectionChangedEventArgs> SelectionChanged;

        private void Build()
        {
            // Rows go into a plain StackLayout with no scroll view, so this stub never scrolls and
            // ignores IsScrollBarVisible and IsScrollingEnabled. Syncfusion's list view scrolls
            // its rows itself.
            var panel = new StackLayout { Spacing = 0 };
            if (HeaderTemplate?.CreateContent() is View header)
                panel.Children.Add(header);
            foreach (var item in DataSource.DisplayItems)
                panel.Children.Add(CreateRow(item));
            Content = panel;
        }

        private View CreateRow(object item)
        {
            bool selected = SelectedItems.Contains(item);
            var row = new StackLayout
            {
                Spacing = 0,
                Padding = ItemSpacing,
                BindingContext = item,
                BackgroundColor = selected ? SelectionBackgroundColor : Color.Transparent
            };
            row.Children.Add(ViewOf(selected && SelectedItemTemplate != null ? SelectedItemTemplate : ItemTemplate, item) ?? new Label { Text = item?.ToString() });
            // With AllowSwiping, the swipe actions sit under every row at all times. Syncfusion's
            // list view reveals RightSwipeTemplate only when a row is swiped.
            if (AllowSwiping && ViewOf(RightSwipeTemplate, item) is View actions)
                row.Children.Add(actions);
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => OnRowTapped(item);
            row.GestureRecognizers.Add(tap);
            // Only a secondary mouse click counts as holding here, so a long touch press raises
            // nothing. Syncfusion's list view raises ItemHolding on a long press.
            var hold = new ClickGestureRecognizer { Buttons = ButtonsMask.Secondary };
            hold.Clicked += (s, e) => OnRowHeld(item);
            row.GestureRecognizers.Add(hold);
            return row;
        }

        private View ViewOf(DataTemplate template, object item)
        {
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, this);
            var content = template?.CreateContent();
            return content is ViewCell cell ? cell.View : content as View;
        }

        private void OnRowHeld(object item)
        {
            var args = new ItemHoldingEventArgs(item);
            ItemHolding?.Invoke(this, args);
            foreach (var command in new[] { HoldCommand, LongPressCommand })
                if (command?.CanExecute(args) == true)
                    command.Execute(args);
        }

        private void OnRowTapped(object item)
        {
            var args = new ItemTappedEventArgs(item);
            ItemTapped?.Invoke(this, args);
            if (TapCommand?.CanExecute(args) == true)
                TapCommand.Execute(args);
            // Selection here changes without raising any SelectionChanging, so it cannot be
            // cancelled. Syncfusion's list view raises SelectionChanging first and lets it cancel
            // the change.
            if (SelectionMode == SelectionMode.None)
                return;

            bool deselect = SelectedItems.Contains(item) && SelectionMode != SelectionMode.Single;
            if (deselect)
            {
                SelectedItems.Remove(item);
                SelectedItem = SelectedItems.LastOrDefault();
            }
            else
            {
                SelectedItem = item;
            }
            SelectionChanged?.Invoke(this, new ItemSelectionChangedEventArgs());
        }

        /// <summary>
        /// A single selection holds just the selected item; a multiple selection adds it.
        /// </summary>
        private void OnSelectedItemChanged(object item)
        {
            if (SelectionMode != SelectionMode.Multiple)
            {
                if (SelectedItems.Count == 1 && Equals(SelectedItems[0], item))
                    return;
                SelectedItems.Clear();
            }
            if (item != null && !SelectedItems.Contains(item))
                SelectedItems.Add(item);
        }
    }
}
