// Stand-in for Syncfusion's data grid columns and grid style (Syncfusion.SfDataGrid.XForms): a column shows the
// value at its MappingName (a property path) of each row, formatted with Format or NumberDecimalDigits.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfDataGrid.XForms
{
    public enum ColumnSizer { None, Auto, Star, SizeToHeader, LastColumnFill }

    public enum GridLinesVisibility { None, Horizontal }

    public abstract class GridColumn : BindableObject
    {
        public static readonly BindableProperty HeaderTextProperty = BindableProperty.Create(nameof(HeaderText), typeof(string), typeof(GridColumn),
            propertyChanged: (b, o, n) => ((GridColumn)b).Changed?.Invoke(b, EventArgs.Empty));
        public static readonly BindableProperty IsHiddenProperty = BindableProperty.Create(nameof(IsHidden), typeof(bool), typeof(GridColumn), false,
            propertyChanged: (b, o, n) => ((GridColumn)b).Changed?.Invoke(b, EventArgs.Empty));

        internal event EventHandler Changed;
        internal View HeaderView;

        public string HeaderText { get => (string)GetValue(HeaderTextProperty); set => SetValue(HeaderTextProperty, value); }
        public bool IsHidden { get => (bool)GetValue(IsHiddenProperty); set => SetValue(IsHiddenProperty, value); }
        public string MappingName { get; set; }
        public string Format { get; set; }
        public bool AllowSorting { get; set; }
        public bool AllowEditing { get; set; }
        /// <summary>
        /// ColumnSizer, HeaderTextAlignment and TextAlignment, like the text column's
        /// LineBreakMode, LoadUIView and RecordFont, are only stored, and this stub's grid reads
        /// none of them. Syncfusion's grid uses them to size and align its columns and lay out its
        /// cells.
        /// </summary>
        public ColumnSizer ColumnSizer { get; set; }
        public TextAlignment HeaderTextAlignment { get; set; }
        public TextAlignment TextAlignment { get; set; }
        /// <summary>The width the column's header got in the last layout.</summary>
        public double ActualWidth => HeaderView?.Width ?? 0;

        internal virtual string FormatValue(object value) =>
            value is IFormattable formattable && !string.IsNullOrEmpty(Format) ? formattable.ToString(Format, null) : value?.ToString();
    }

    public class GridTextColumn : GridColumn
    {
        public LineBreakMode LineBreakMode { get; set; }
        public bool LoadUIView { get; set; }
        public string RecordFont { get; set; }
    }

    public class GridNumericColumn : GridColumn
    {
        public int NumberDecimalDigits { get; set; } = 2;

        internal override string FormatValue(object value) =>
            string.IsNullOrEmpty(Format) && value is IFormattable number ? number.ToString("F" + NumberDecimalDigits, null) : base.FormatValue(value);
    }

    public class GridDateTimeColumn : GridColumn
    {
    }

    /// <summary>The grid's colours; a project subclass overrides them.</summary>
    public class DataGridStyle
    {
        public virtual Color GetHeaderBackgroundColor() => Color.LightGray;
        public virtual Color GetHeaderForegroundColor() => Color.Black;
        public virtual Color GetSelectionBackgroundColor() => Color.LightBlue;
        public virtual Color GetSelectionForegroundColor() => Color.Black;
        public virtual Color GetDataGridBackgroundColor() => Color.White;
        public virtual GridLinesVisibility GetGridLinesVisibility() => GridLinesVisibility.Horizontal;
    }
}
