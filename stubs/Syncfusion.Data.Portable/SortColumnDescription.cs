// Stand-in for Syncfusion.Data (Syncfusion.Data.Portable): the column and direction of a data grid's sort,
// as its SortColumnsChanged event reports them.
namespace Syncfusion.Data
{
    public enum ListSortDirection
    {
        Ascending,
        Descending
    }

    public class SortColumnDescription
    {
        public string ColumnName { get; set; }
        public ListSortDirection SortDirection { get; set; }
    }
}
