using Syncfusion.SfDataGrid.XForms;

namespace NortaTro.Behaviors
{
    /// <summary>
    /// The app's look for its data grids (the XAML resource "StyleDataGrid"): DataGridStyle's defaults.
    /// </summary>
    public class StyleDataGrid : DataGridStyle
    {
    }
}
