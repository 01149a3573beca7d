/*
 * Fixed color scheme for a Syncfusion data grid: each override returns a constant, giving white
 * header and body backgrounds, black text and no grid lines.
 */
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;

namespace NortaTro.Behaviors
{
    public class DashboardWageStyleDataGrid : DataGridStyle
    {
        public DashboardWageStyleDataGrid()
        {
        }
        public override Color GetHeaderBackgroundColor()
        {
            return Color.White;
        }
        public override Color GetHeaderForegroundColor()
        {
            return Color.Black;
        }
        public override GridLinesVisibility GetGridLinesVisibility()
        {
            // Removes the lines between cells.
            return Syncfusion.SfDataGrid.XForms.GridLinesVisibility.None;
        }
       public override Color GetSelectionBackgroundColor()
        {
            // Selected rows get this fixed hex background; their text stays black through the
            // selection foreground override.
            return Color.FromHex("e1f1fa");
        }
        public override Color GetDataGridBackgroundColor()
        {
            return Color.White;
        }
        public override Color GetSelectionForegroundColor()
        {
            return Color.Black;
        }
    }

}
