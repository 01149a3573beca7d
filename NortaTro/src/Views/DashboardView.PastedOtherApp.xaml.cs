/*
 * Loads the dashboard's compiled XAML, then gives the schedule and the today switcher the same
 * eight-day span and time interval of 2.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfListView.XForms;

using NortaTro.Constants;
using NortaTro.Managers;
using NortaTro.Models;
using NortaTro.Views.Popups;
using Syncfusion.SfBusyIndicator.XForms;
using NortaTro.General;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardView : ContentView
    {
        #region Constructor

        public DashboardView()
        {
            try
            {
                // Must come first, because Schedule and TodaySwitcherView are created by this XAML
                // load.
                InitializeComponent();

                this.Schedule.ScheduleView.DaysInView = 8;
                this.Schedule.ScheduleView.TimeInterval = 2;
                // Uses the same values as the Schedule above, so both views span matching days.
                this.TodaySwitcherView.DaysInView = 8;
                this.TodaySwitcherView.TimeInterval = 2;

            }
            catch (Exception ex)
            {
            }
        }
        #endregion //Constructor

        #region Properties


        #endregion //Properties
    }
}
