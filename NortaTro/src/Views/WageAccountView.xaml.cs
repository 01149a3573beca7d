/*
 * Shows a wage account summary view or a month view in column 0, row 2 of mainGrid, starting with
 * the summary and choosing between them on each SwitchViewButton click.
 */
using System;
using NortaTro.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NortaTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WageAccountView : ContentView
    {
        /// <summary>
        /// Created on the first switch to the month layout and then reused.
        /// </summary>
        private WageAccountMonthView monthView;
        private WageAccountSummaryView summaryView;

        public WageAccountView(bool settingHideStaffMonthOverview)
        {
            InitializeComponent();
            SwitchViewButton.Clicked += SwitchViewButton_Clicked;
            ChangeWageAccountViewStackL.IsVisible = !settingHideStaffMonthOverview;

            summaryView = new WageAccountSummaryView();
            mainGrid.Children.Add(summaryView, 0, 2);
        }

        private void SwitchViewButton_Clicked(object sender, EventArgs e)
        {
            // Which view gets placed depends only on whether switchMonthButton is visible, and
            // this handler never changes that.
            if (switchMonthButton.IsVisible)
            {
                // Removing the other view first leaves one child in the cell, and the Contains
                // check skips views that are not in the grid.
                if (summaryView != null && mainGrid.Children.Contains(summaryView))
                {
                    mainGrid.Children.Remove(summaryView);
                }
                if (monthView == null)
                {
                    monthView = new WageAccountMonthView();
                }
                mainGrid.Children.Add(monthView, 0, 2);
            }
            else
            {
                if (monthView != null && mainGrid.Children.Contains(monthView))
                {
                    mainGrid.Children.Remove(monthView);
                }
                if (summaryView == null)
                {
                    summaryView = new WageAccountSummaryView();
                }
                mainGrid.Children.Add(summaryView, 0, 2);
            }
        }
    }
}
