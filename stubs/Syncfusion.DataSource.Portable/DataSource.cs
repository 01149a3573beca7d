// Stand-in for Syncfusion.DataSource (Syncfusion.DataSource.Portable): the data source behind a list. It takes
// the list's items, keeps those its Filter accepts, sorts them by its SortDescriptors (property paths, in
// order) and offers the result as DisplayItems; the list shows DisplayItems and redraws on DisplayItemsChanged.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Syncfusion.DataSource
{
    public enum DataSourceSortDirection
    {
        /// <summary>
        /// Only Ascending is defined, so every sort here runs ascending and the descending branches
        /// below are never taken. Syncfusion's data source also sorts descending.
        /// </summary>
        Ascending
    }

    public class SortDescriptor
    {
        public SortDescriptor(string propertyName, DataSourceSortDirection direction)
        {
            PropertyName = propertyName;
            Direction = direction;
        }

        public string PropertyName { get; }
        public DataSourceSortDirection Direction { get; }
    }

    public class DataSource
    {
        private IEnumerable _source;
        private int _initLevel;

        public DataSource()
        {
            SortDescriptors.CollectionChanged += (s, e) => Refresh();
        }

        public IEnumerable Source
        {
            get => _source;
            set
            {
                if (_source is INotifyCollectionChanged oldSource)
                    oldSource.CollectionChanged -= SourceChanged;
                _source = value;
                if (_source is INotifyCollectionChanged newSource)
                    newSource.CollectionChanged += SourceChanged;
                Refresh();
            }
        }

        public IEnumerable SourceCollection => _source ?? new object[0];
        public ObservableCollection<SortDescriptor> SortDescriptors { get; } = new ObservableCollection<SortDescriptor>();
        /// <summary>Applied by RefreshFilter (and whenever the items change).</summary>
        public Predicate<object> Filter { get; set; }
        public object SelectedItem { get; set; }
        public IReadOnlyList<object> DisplayItems { get; private set; } = new object[0];

        public event EventHandler DisplayItemsChanged;

        public void RefreshFilter() => Refresh();

        public void BeginInit() => _initLevel++;

        public void EndInit()
        {
            if (--_initLevel <= 0)
            {
                _initLevel = 0;
                Refresh();
            }
        }

        private void SourceChanged(object sender, NotifyCollectionChangedEventArgs e) => Refresh();

        private void Refresh()
        {
            if (_initLevel > 0)
                return;
            IEnumerable<object> items = SourceCollection.Cast<object>();
            if (Filter != null)
                items = items.Where(i => Filter(i));
            IOrderedEnumerable<object> sorted = null;
            foreach (var sort in SortDescriptors)
            {
                Func<object, object> key = i => ValueOf(i, sort.PropertyName);
                bool ascending = sort.Direction == DataSourceSortDirection.Ascending;
                sorted = sorted == null
                    ? (ascending ? items.OrderBy(key, Comparer<object>.Default) : items.OrderByDescending(key, Comparer<object>.Default))
                    : (ascending ? sorted.ThenBy(key, Comparer<object>.Default) : sorted.ThenByDescending(key, Comparer<object>.Default));
            }
            DisplayItems = (sorted ?? items).ToList();
            DisplayItemsChanged?.Invoke(this, EventArgs.Empty);
        }

        private static object ValueOf(object item, string path)
        {
            foreach (var name in (path ?? "").Split('.', StringSplitOptions.RemoveEmptyEntries))
                item = item?.GetType().GetProperty(name)?.GetValue(item);
            return item;
        }
    }
}
