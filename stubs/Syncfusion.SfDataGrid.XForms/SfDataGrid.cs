// Stand-in for Syncfusion's SfDataGrid (Syncfusion.SfDataGrid.XForms): a header row (a button per sortable column: a
// tap sorts by it and raises SortColumnsChanged, a second tap reverses) and one row per item (its visible columns'
// values joined by " | "). A row tap runs GridTappedCommand and selects the row as SelectionMode says
// (SelectionChanged); a second tap on the same row is the double tap (GridDoubleTapped, where handled). With
// AutoGenerateColumns and no columns, every public property of the items is a column. A row shows its item's changes
// (INotifyPropertyChanged).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Syncfusion.Data;
using Xamarin.Forms;

namespace Syncfusion.SfDataGrid.XForms
{
    public enum SelectionMode { None, Single, SingleDeselect, Multiple }

    public enum NavigationMode { Row }

    public enum EditTapAction { OnTap }

    public class GridTappedEventArgs : EventArgs
    {
        public GridTappedEventArgs(object rowData) { RowData = rowData; }
        public object RowData { get; }
    }

    public class GridDoubleTappedEventArgs : GridTappedEventArgs
    {
        public GridDoubleTappedEventArgs(object rowData) : base(rowData) { }
    }

    /// <summary>
    /// Carries no data in this stub, while Syncfusion's selection args report the rows that were
    /// added and removed.
    /// </summary>
    public class GridSelectionChangedEventArgs : EventArgs
    {
    }

    /// <summary>A column being resized; the device has no such gesture.</summary>
    public class GridResizingEventArgs : EventArgs
    {
    }

    public class DataGridSortColumnsChangedEventArgs : EventArgs
    {
        public IList<SortColumnDescription> AddedItems { get; } = new List<SortColumnDescription>();
    }

    public class SfDataGrid : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(SfDataGrid),
            propertyChanged: (b, o, n) => ((SfDataGrid)b).OnItemsSourceChanged(o, n));
        public static readonly BindableProperty GridTappedCommandProperty = BindableProperty.Create(nameof(GridTappedCommand), typeof(ICommand), typeof(SfDataGrid));

        private SortColumnDescription _sort;
        private object _lastTapped;
        private DataGridStyle _gridStyle = new DataGridStyle();
        private readonly List<System.ComponentModel.INotifyPropertyChanged> _shownItems = new List<System.ComponentModel.INotifyPropertyChanged>();

        public SfDataGrid()
        {
            Columns.CollectionChanged += (s, e) =>
            {
                foreach (var column in Columns)
                {
                    column.BindingContext = BindingContext;
                    column.Changed -= ColumnChanged;
                    column.Changed += ColumnChanged;
                }
                Build();
            };
            SelectedItems.CollectionChanged += (s, e) => Build();
        }

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public ICommand GridTappedCommand { get => (ICommand)GetValue(GridTappedCommandProperty); set => SetValue(GridTappedCommandProperty, value); }
        public ObservableCollection<GridColumn> Columns { get; } = new ObservableCollection<GridColumn>();
        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();
        public DataGridStyle GridStyle { get => _gridStyle; set { _gridStyle = value ?? new DataGridStyle(); Build(); } }
        public SelectionMode SelectionMode { get; set; }
        public bool AllowSorting { get; set; }
        public bool AutoGenerateColumns { get; set; } = true;
        /// <summary>
        /// NavigationMode and the properties from ColumnSizer down to ShowRowHeader are only
        /// stored, and Build reads none of them. So editing, dragging, resizing, swiping, frozen
        /// columns, row height and the row header, which Syncfusion's grid takes from them, have no
        /// effect in this stub.
        /// </summary>
        public NavigationMode NavigationMode { get; set; }
        public ColumnSizer ColumnSizer { get; set; }
        public EditTapAction EditTapAction { get; set; }
        public bool AllowDiagonalScrolling { get; set; }
        public bool AllowDraggingColumn { get; set; }
        public bool AllowDraggingRow { get; set; }
        public bool AllowEditing { get; set; }
        public bool AllowResizingColumn { get; set; }
        public bool AllowSwiping { get; set; }
        public int FrozenColumnsCount { get; set; }
        public double RowHeight { get; set; }
        public bool ShowRowHeader { get; set; }

        public event EventHandler<GridSelectionChangedEventArgs> SelectionChanged;
        public event EventHandler<GridDoubleTappedEventArgs> GridDoubleTapped;
        public event EventHandler<DataGridSortColumnsChangedEventArgs> SortColumnsChanged;

        public void SelectAll()
        {
            foreach (var item in Rows().Where(i => !SelectedItems.Contains(i)))
                SelectedItems.Add(item);
        }

        public void ClearSelection() => SelectedItems.Clear();

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var column in Columns)
                column.BindingContext = BindingContext;
        }

        private void ColumnChanged(object sender, EventArgs e) => Build();

        private void OnItemsSourceChanged(object oldSource, object newSource)
        {
            if (oldSource is System.Collections.Specialized.INotifyCollectionChanged oldItems)
                oldItems.CollectionChanged -= ItemsChanged;
            if (newSource is System.Collections.Specialized.INotifyCollectionChanged newItems)
                newItems.CollectionChanged += ItemsChanged;
            Build();
        }

        private void ItemsChanged(object sender, EventArgs e) => Build();

        private void ItemChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) => Build();

        private List<object> Rows()
        {
            var rows = (ItemsSource as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();
            var column = _sort == null ? null : ShownColumns(rows).FirstOrDefault(c => c.MappingName == _sort.ColumnName);
            if (column == null)
                return rows;
            Func<object, object> key = r => ValueOf(r, column.MappingName);
            return (_sort.SortDirection == ListSortDirection.Ascending ? rows.OrderBy(key, Comparer<object>.Default) : rows.OrderByDescending(key, Comparer<object>.Default)).ToList();
        }

        private List<GridColumn> ShownColumns(List<object> rows)
        {
            if (Columns.Count > 0 || !AutoGenerateColumns || rows.Count == 0)
                return Columns.Where(c => !c.IsHidden).ToList();
            return rows[0].GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0)
                .Select(p => (GridColumn)new GridTextColumn { MappingName = p.Name, HeaderText = p.Name, AllowSorting = AllowSorting }).ToList();
        }

        private void Build()
        {
            var rows = Rows();
            _shownItems.ForEach(i => i.PropertyChanged -= ItemChanged);
            _shownItems.Clear();
            _shownItems.AddRange(rows.OfType<System.ComponentModel.INotifyPropertyChanged>());
            _shownItems.ForEach(i => i.PropertyChanged += ItemChanged);
            var columns = ShownColumns(rows);
            var header = new StackLayout { Orientation = StackOrientation.Horizontal, BackgroundColor = GridStyle.GetHeaderBackgroundColor() };
            foreach (var column in columns)
            {
                string text = column.HeaderText ?? column.MappingName;
                if (_sort?.ColumnName == column.MappingName)
                    text += _sort.SortDirection == ListSortDirection.Ascending ? " ▲" : " ▼";
                column.HeaderView = AllowSorting || column.AllowSorting
                    ? new Button { Text = text, TextColor = GridStyle.GetHeaderForegroundColor(), Command = new Command(() => SortBy(column)) }
                    : (View)new Label { Text = text, TextColor = GridStyle.GetHeaderForegroundColor() };
                header.Children.Add(column.HeaderView);
            }
            var panel = new StackLayout { Spacing = 0, BackgroundColor = GridStyle.GetDataGridBackgroundColor(), Children = { header } };
            foreach (var item in rows)
            {
                bool selected = SelectedItems.Contains(item);
                var row = new Label
                {
                    Text = string.Join(" | ", columns.Select(c => c.FormatValue(ValueOf(item, c.MappingName)))),
                    BackgroundColor = selected ? GridStyle.GetSelectionBackgroundColor() : Color.Transparent,
                    TextColor = selected ? GridStyle.GetSelectionForegroundColor() : Color.Default
                };
                var tap = new TapGestureRecognizer();
                tap.Tapped += (s, e) => OnRowTapped(item);
                row.GestureRecognizers.Add(tap);
                panel.Children.Add(row);
            }
            Content = panel;
        }

        private void SortBy(GridColumn column)
        {
            var direction = _sort?.ColumnName == column.MappingName && _sort.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            _sort = new SortColumnDescription { ColumnName = column.MappingName, SortDirection = direction };
            var args = new DataGridSortColumnsChangedEventArgs();
            args.AddedItems.Add(_sort);
            Build();
            SortColumnsChanged?.Invoke(this, args);
        }

        private void OnRowTapped(object item)
        {
            // A second tap on the same row counts as the double tap however long after the first
            // it comes, and only while GridDoubleTapped has a handler. Syncfusion's grid raises
            // GridDoubleTapped only for a real double tap.
            bool second = GridDoubleTapped != null && Equals(_lastTapped, item);
            _lastTapped = second ? null : item;
            var args = new GridTappedEventArgs(item);
            if (GridTappedCommand?.CanExecute(args) == true)
                GridTappedCommand.Execute(args);
            if (second)
            {
                GridDoubleTapped(this, new GridDoubleTappedEventArgs(item));
                return;
            }
            if (SelectionMode == SelectionMode.None || (SelectionMode == SelectionMode.Single && SelectedItems.Contains(item)))
                return;
            if (!SelectedItems.Remove(item))
            {
                if (SelectionMode != SelectionMode.Multiple)
                    SelectedItems.Clear();
                SelectedItems.Add(item);
            }
            SelectionChanged?.Invoke(this, new GridSelectionChangedEventArgs());
        }

        private static object ValueOf(object item, string path)
        {
            foreach (var name in (path ?? "").Split('.', StringSplitOptions.RemoveEmptyEntries))
                item = item?.GetType().GetProperty(name)?.GetValue(item);
            return item;
        }
    }
}
