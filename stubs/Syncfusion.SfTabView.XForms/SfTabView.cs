// Stand-in for Syncfusion's SfTabView (Syncfusion.SfTabView.XForms): a header row with a button per visible
// tab (and the centre button view in its middle) above or below the tabs' contents, which are the tab view's
// own children (their Parent is the tab view), only the selected one shown. Tapping a tab button selects it; every change of SelectedIndex
// raises SelectionChanged. TabHeight 0 hides the header.
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.TabView
{
    [ContentProperty(nameof(Items))]
    public class SfTabView : StackLayout
    {
        public static readonly BindableProperty ItemsProperty = BindableProperty.Create(nameof(Items), typeof(TabItemCollection), typeof(SfTabView), null,
            defaultValueCreator: b => ((SfTabView)b).Watch(null, new TabItemCollection(), false),
            propertyChanged: (b, o, n) => ((SfTabView)b).Watch((TabItemCollection)o, (TabItemCollection)n, true));
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfTabView), 0, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfTabView)b).OnSelectedIndexChanged((int)n));
        /// <summary>
        /// VisibleHeaderCount is never read here, so every visible tab gets a header button, unlike
        /// Syncfusion's tab view, which shows only that many headers at once.
        /// </summary>
        public static readonly BindableProperty VisibleHeaderCountProperty = BindableProperty.Create(nameof(VisibleHeaderCount), typeof(int), typeof(SfTabView), -1);

        private readonly StackLayout _header = new StackLayout { Orientation = StackOrientation.Horizontal };
        private double _tabHeight = 48;
        private View _centerButtonView;

        public SfTabView()
        {
            Spacing = 0;
        }

        public TabItemCollection Items { get => (TabItemCollection)GetValue(ItemsProperty); set => SetValue(ItemsProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public int VisibleHeaderCount { get => (int)GetValue(VisibleHeaderCountProperty); set => SetValue(VisibleHeaderCountProperty, value); }
        /// <summary>
        /// Only whether TabHeight is above zero matters here (Build hides the header at 0); the
        /// header's height is not set from it, unlike Syncfusion's tab view, where it is the
        /// header's height.
        /// </summary>
        public double TabHeight { get => _tabHeight; set { _tabHeight = value; Build(); } }
        public View CenterButtonView { get => _centerButtonView; set { _centerButtonView = value; Build(); } }
        public TabDisplayMode DisplayMode { get; set; }
        public TabHeaderPosition TabHeaderPosition { get; set; }
        public OverflowMode OverflowMode { get; set; }
        /// <summary>
        /// EnableSwiping is stored but no swipe is handled here, unlike Syncfusion's tab view,
        /// which moves between tabs on a swipe while it is true.
        /// </summary>
        public bool EnableSwiping { get; set; }
        public bool IsScrollButtonEnabled { get; set; }
        public Color ScrollButtonForegroundColor { get; set; }
        public SelectionIndicatorSettings SelectionIndicatorSettings { get; set; }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var item in Items ?? new TabItemCollection())
                SetInheritedBindingContext(item, BindingContext);
        }

        private TabItemCollection Watch(TabItemCollection oldItems, TabItemCollection newItems, bool build)
        {
            if (oldItems != null)
                oldItems.CollectionChanged -= ItemsChanged;
            if (newItems != null)
                newItems.CollectionChanged += ItemsChanged;
            if (build)
                ItemsChanged(null, null);
            return newItems;
        }

        private void ItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var item in (e?.NewItems ?? (System.Collections.IList)Items ?? new SfTabItem[0]).Cast<SfTabItem>())
            {
                item.Parent = this;
                SetInheritedBindingContext(item, BindingContext);
                item.PropertyChanged -= ItemChanged;
                item.PropertyChanged += ItemChanged;
            }
            Build();
        }

        private void ItemChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SfTabItem.Content) || e.PropertyName == nameof(SfTabItem.Title) || e.PropertyName == IsVisibleProperty.PropertyName)
                Build();
        }

        private void OnSelectedIndexChanged(int index)
        {
            Build();
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(index));
        }

        private void Build()
        {
            var items = (TabItemCollection)GetValue(ItemsProperty) ?? new TabItemCollection();
            _header.Children.Clear();
            var buttons = items.Where(i => i.IsVisible).Select(item => (View)new Button
            {
                Text = item.Title,
                TextColor = item.TitleFontColor,
                FontSize = item.TitleFontSize,
                BorderColor = items.IndexOf(item) == SelectedIndex ? item.SelectionColor : Color.Transparent,
                Command = new Command(() => SelectedIndex = items.IndexOf(item))
            }).ToList();
            if (OverflowMode == OverflowMode.CenterButton && CenterButtonView != null)
                buttons.Insert(buttons.Count / 2, CenterButtonView);
            foreach (var view in buttons)
                _header.Children.Add(view);
            _header.IsVisible = TabHeight > 0;

            // Every tab's content stays the tab view's child, shown only while its tab is selected, so its
            // bindings keep their context.
            var contents = items.Select(i => i.Content).ToList();
            foreach (var child in Children.ToList())
                if (child != _header && !contents.Contains(child))
                    Children.Remove(child);
            for (int i = 0; i < contents.Count; i++)
                if (contents[i] != null)
                {
                    contents[i].IsVisible = i == SelectedIndex;
                    if (!Children.Contains(contents[i]))
                        Children.Add(contents[i]);
                }
            if (!Children.Contains(_header))
                Children.Insert(TabHeaderPosition == TabHeaderPosition.Top ? 0 : Children.Count, _header);
        }
    }
}
