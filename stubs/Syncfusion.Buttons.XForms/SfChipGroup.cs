// Stand-in for Syncfusion's SfChipGroup (Syncfusion.Buttons.XForms): one chip per item of ItemsSource in
// the ChipLayout (a wrapping FlexLayout unless one is given). A chip is a button with the item's
// DisplayMemberPath text and a close button "✕" that takes the item out of ItemsSource when that is a list; the
// chips follow the list's changes.
using System;
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class SfChipGroup : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfChipGroup),
            propertyChanged: (b, o, n) => ((SfChipGroup)b).OnItemsSourceChanged(o as INotifyCollectionChanged, n as INotifyCollectionChanged));
        public static readonly BindableProperty DisplayMemberPathProperty = Create(nameof(DisplayMemberPath), typeof(string), null);
        public static readonly BindableProperty ChipBackgroundColorProperty = Create(nameof(ChipBackgroundColor), typeof(Color), Color.Default);
        public static readonly BindableProperty ChipTextColorProperty = Create(nameof(ChipTextColor), typeof(Color), Color.Default);
        public static readonly BindableProperty ChipBorderColorProperty = Create(nameof(ChipBorderColor), typeof(Color), Color.Default);
        public static readonly BindableProperty ChipBorderWidthProperty = Create(nameof(ChipBorderWidth), typeof(double), 0d);
        public static readonly BindableProperty CloseButtonColorProperty = Create(nameof(CloseButtonColor), typeof(Color), Color.Default);
        public static readonly BindableProperty ChipLayoutProperty = Create(nameof(ChipLayout), typeof(Layout<View>), null);

        private static BindableProperty Create(string name, Type type, object defaultValue) =>
            BindableProperty.Create(name, type, typeof(SfChipGroup), defaultValue, propertyChanged: (b, o, n) => ((SfChipGroup)b).Build());

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public string DisplayMemberPath { get => (string)GetValue(DisplayMemberPathProperty); set => SetValue(DisplayMemberPathProperty, value); }
        public Color ChipBackgroundColor { get => (Color)GetValue(ChipBackgroundColorProperty); set => SetValue(ChipBackgroundColorProperty, value); }
        public Color ChipTextColor { get => (Color)GetValue(ChipTextColorProperty); set => SetValue(ChipTextColorProperty, value); }
        public Color ChipBorderColor { get => (Color)GetValue(ChipBorderColorProperty); set => SetValue(ChipBorderColorProperty, value); }
        public double ChipBorderWidth { get => (double)GetValue(ChipBorderWidthProperty); set => SetValue(ChipBorderWidthProperty, value); }
        public Color CloseButtonColor { get => (Color)GetValue(CloseButtonColorProperty); set => SetValue(CloseButtonColorProperty, value); }
        public Layout<View> ChipLayout { get => (Layout<View>)GetValue(ChipLayoutProperty); set => SetValue(ChipLayoutProperty, value); }

        private void OnItemsSourceChanged(INotifyCollectionChanged oldItems, INotifyCollectionChanged newItems)
        {
            if (oldItems != null)
                oldItems.CollectionChanged -= OnItemsChanged;
            if (newItems != null)
                newItems.CollectionChanged += OnItemsChanged;
            Build();
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => Build();

        private void Build()
        {
            var layout = ChipLayout ?? new FlexLayout { Wrap = FlexWrap.Wrap };
            layout.Children.Clear();
            foreach (var item in ItemsSource ?? new object[0])
            {
                var chip = new Button { Text = DisplayText(item), BackgroundColor = ChipBackgroundColor, TextColor = ChipTextColor, BorderColor = ChipBorderColor, BorderWidth = ChipBorderWidth };
                var close = new Button { Text = "✕", TextColor = CloseButtonColor, BackgroundColor = Color.Transparent };
                close.Clicked += (s, e) =>
                {
                    if (!(ItemsSource is IList { IsFixedSize: false, IsReadOnly: false } list))
                        return;
                    list.Remove(item);
                    if (!(list is INotifyCollectionChanged))
                        Build();
                };
                layout.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0, Children = { chip, close } });
            }
            Content = layout;
        }

        private string DisplayText(object item) => string.IsNullOrEmpty(DisplayMemberPath)
            ? item?.ToString()
            : item?.GetType().GetProperty(DisplayMemberPath)?.GetValue(item)?.ToString();
    }
}
