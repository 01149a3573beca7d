/*
 * Sorts the appointment list by a fixed set of ascending keys whenever this handler runs,
 * replacing any earlier sort keys. Its signature fits an event handler.
 */
using Syncfusion.SfCalendar.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NortaTro.Helpers;
using Syncfusion.ListView.XForms;
using Syncfusion.SfCalendar.XForms.Internals;
using NortaTro.Models;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SchedulerView : Xamarin.Forms.ContentView
    {
        #region Datadisplaing OrderBy
        void avGproOrderBy(object sender, System.EventArgs e)
        {
            // Clearing first stops repeated runs from stacking duplicate descriptors.
            listAppointments.DataSource.SortDescriptors.Clear();
            // Descriptor order sets priority: items compare by Statekey first, and each later key
            // only breaks ties. For example, two items with equal Statekey and OrderName1 fall
            // back to StartTime.
            listAppointments.DataSource.SortDescriptors.Add(new Syncfusion.DataSource.SortDescriptor("Statekey", Syncfusion.DataSource.DataSourceSortDirection.Ascending));
            listAppointments.DataSource.SortDescriptors.Add(new Syncfusion.DataSource.SortDescriptor("OrderName1", Syncfusion.DataSource.DataSourceSortDirection.Ascending));
            listAppointments.DataSource.SortDescriptors.Add(new Syncfusion.DataSource.SortDescriptor("StartTime", Syncfusion.DataSource.DataSourceSortDirection.Ascending));
            listAppointments.DataSource.SortDescriptors.Add(new Syncfusion.DataSource.SortDescriptor("EndTime", Syncfusion.DataSource.DataSourceSortDirection.Ascending));
            listAppointments.DataSource.SortDescriptors.Add(new Syncfusion.DataSource.SortDescriptor("Subject", Syncfusion.DataSource.DataSourceSortDirection.Ascending));
            // Runs once, after all five descriptors are in place.
            listAppointments.DataSource.RefreshFilter();
        }
        #endregion Datadisplaing OrderBy
    }
}
