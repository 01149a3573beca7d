// Stand-in for Syncfusion's on-demand data source (Syncfusion.DataSource.Portable): a collection that asks for
// items (DataFetchRequested, ItemCount at a time) when it is read while empty.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Syncfusion.DataSource
{
    public class DataFetchRequestedEventArgs : EventArgs
    {
        public DataFetchRequestedEventArgs(int itemCount) { ItemCount = itemCount; }
        public int ItemCount { get; }
    }

    public class EnumerableDataSource<T> : ObservableCollection<T>, IEnumerable<T>, IEnumerable
    {
        private const int FetchSize = 10;

        public event EventHandler<DataFetchRequestedEventArgs> DataFetchRequested;

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            if (Count == 0)
                DataFetchRequested?.Invoke(this, new DataFetchRequestedEventArgs(FetchSize));
            return GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => ((IEnumerable<T>)this).GetEnumerator();
    }
}

namespace Syncfusion.DataSource.Extensions
{
    /// <summary>
    /// The namespace is imported (DashboardView, ImageCompressionService) but nothing of it is used.
    /// </summary>
    public static class DataSourceExtensions
    {
    }
}
