// Stand-in for Telerik's list view (Telerik.XamarinForms.DataControls): one row per item of ItemsSource built from
// ItemTemplate (a ListViewTemplateCell's View, or a view) with the item as BindingContext; tapping a row raises ItemTapped. Pull to refresh is a
// button above the rows: it raises RefreshRequested and stays away until EndRefresh.
using System;
using System.Collections;
using System.Collections.Specialized;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;

namespace Telerik.XamarinForms.DataControls
{
    public class RadListView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RadListView),
            propertyChanged: (b, o, n) => ((RadListView)b).OnItemsSourceChanged(o, n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(RadListView),
            propertyChanged: (b, o, n) => ((RadListView)b).Build());

        private bool _refreshing;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        public event EventHandler<PullToRefreshRequestedEventArgs> RefreshRequested;
        public event EventHandler<ItemTapEventArgs> ItemTapped;

        public void EndRefresh(bool shouldAnimateEnd)
        {
            _refreshing = false;
            Build();
        }

        private void OnItemsSourceChanged(object oldSource, object newSource)
        {
            if (oldSource is INotifyCollectionChanged oldItems)
                oldItems.CollectionChanged -= ItemsChanged;
            if (newSource is INotifyCollectionChanged newItems)
                newItems.CollectionChanged += ItemsChanged;
            Build();
        }

        private void ItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => Build();

        private void Build()
        {
            var panel = new StackLayout();
            if (RefreshRequested != null && !_refreshing)
                panel.Children.Add(new Button { Text = "Aktualisieren", Command = new Command(Refresh) });
            foreach (var item in ItemsSource ?? new object[0])
            {
                var content = (ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate)?.CreateContent();
                var view = (content as ViewCell)?.View ?? content as View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                var tap = new TapGestureRecognizer();
                tap.Tapped += (s, e) => ItemTapped?.Invoke(this, new ItemTapEventArgs(item));
                view.GestureRecognizers.Add(tap);
                panel.Children.Add(view);
            }
            Content = panel;
        }

        private void Refresh()
        {
            _refreshing = true;
            Build();
            RefreshRequested?.Invoke(this, new PullToRefreshRequestedEventArgs());
        }
    }
}

namespace Telerik.XamarinForms.DataControls.ListView
{
    /// <summary>A row of a RadListView: its View.</summary>
    public class ListViewTemplateCell : ViewCell
    {
    }

    public class PullToRefreshRequestedEventArgs : EventArgs
    {
    }

    /// <summary>A tapped row: its item.</summary>
    public class ItemTapEventArgs : EventArgs
    {
        public ItemTapEventArgs(object item) { Item = item; }
        public object Item { get; }
    }
}

namespace Telerik.XamarinForms.DataControls.ListView.PullToRefresh
{
    /// <summary>DocuView imports this namespace; nothing of it is used.</summary>
    public static class NamespaceMarker
    {
    }
}

namespace Telerik.XamarinForms.DataControls.ExpanderView
{
    /// <summary>MainView imports this namespace; nothing of it is used.</summary>
    public static class NamespaceMarker
    {
    }
}
