/*
 * Whenever a column of the dashboard's data grid is resized, every column's current width is saved
 * in grid order as one semicolon-joined string on App and persisted through App.SetProperties.
 */
using NortaTro.Models;
using Syncfusion.DataSource.Extensions;
using System;
using System.Linq;
using Xamarin.Forms;

namespace NortaTro.Views
{
    public partial class DashboardView : ContentView
    {
        public DashboardView()
        {
            InitializeComponent();
        }

        private async void SfDataGrid_ColumnResizing(object sender, Syncfusion.SfDataGrid.XForms.GridResizingEventArgs e)
        {
            double[] wagesDataGridColumnWidthsList = (sender as Syncfusion.SfDataGrid.XForms.SfDataGrid).Columns.Select(i => i.ActualWidth).ToArray();

            // For example, widths 120 and 80.5 become "120;80.5".
            App.wagesDataGridColumnWidths = string.Join(";", wagesDataGridColumnWidthsList);
            await App.SetProperties(nameof(App.wagesDataGridColumnWidths), App.wagesDataGridColumnWidths);
        }
    }
}
