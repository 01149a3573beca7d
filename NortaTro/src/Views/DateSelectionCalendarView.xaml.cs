/*
 * Limits which dates the calendar lets the user pick, chosen by the type of the binding context. A
 * MainViewModel gets a range running back from today by a configured number of days. A
 * WagesViewModel gets the same kind of range from a separate setting, with its existing staff-day
 * dates blacked out. Any other context widens the range by a century each way and clears
 * blackouts. Every path resets MinDate and MaxDate, but only the last path clears BlackoutDates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syncfusion.SfCalendar.XForms;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NortaTro.Enums;
using NortaTro.ViewModels;

namespace NortaTro.Views
{
	/// <summary>
	/// This represents the class objects for calendar view
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DateSelectionCalendarView : ContentView
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the Instance of DashBoardView Class.
        /// </summary>
        public DashboardView DateSelectionCalendarViewObjectDashboardView { get; set; }

        /// <summary>
        /// Gets or sets the Instance of WageAccountView Class.
        /// </summary>
        public WageAccountView DateSelectionCalendarViewObjectWageAccountView { get; set; }
        #endregion


        #region Public Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="T:NortaTro.Views.DateSelectionCalendarView"/> class.
        /// </summary>
        public DateSelectionCalendarView()
		{
			InitializeComponent();
		}

        protected override async void OnBindingContextChanged()
        {
            // The base call runs first so the new BindingContext has propagated before it is
            // inspected. The limits are applied only after the awaited setting lookups complete.
            base.OnBindingContextChanged();

            if (BindingContext is MainViewModel mainViewModel)
            {
                await RestrictCalendarDates(mainViewModel: mainViewModel);
            }
            else if (BindingContext is WagesViewModel wagesViewModel)
            {
                await RestrictCalendarDatesForEditing(wagesViewModel: wagesViewModel);
            }
            else
            {
                DismissCalendarDateRestriction();
            }
        }

        public async Task RestrictCalendarDates(MainViewModel mainViewModel)
        {
            var daysInPastValue = await mainViewModel._mobileProfileDataService
                .GetMobileSettingProfileSettingValue(SysMobileSettingEnum.DisplayDaysInPast);
            int displayDaysInPastInt = 0;

            // A null or empty setting leaves zero, so MinDate and MaxDate are both today and only
            // today is selectable. Non-numeric text makes Convert.ToInt32 throw.
            if (!string.IsNullOrEmpty(daysInPastValue))
            {
                displayDaysInPastInt = Convert.ToInt32(daysInPastValue);
            }

            // For example, a setting of "7" on 10 March gives MinDate 3 March, so eight days are
            // selectable including today.
            DateTime weekMinimumDate = DateTime.Today.AddDays(-displayDaysInPastInt);
            calendar.MinDate = weekMinimumDate;
            calendar.MaxDate = DateTime.Today;
        }

        public async Task RestrictCalendarDatesForEditing(WagesViewModel wagesViewModel)
        {
            var daysInPastValue = await wagesViewModel._mobileProfileDataService
                .GetMobileSettingProfileSettingValue(SysMobileSettingEnum.EditAmountDaysInPast);

            int daysInPastInt = 0;

            if (!string.IsNullOrEmpty(daysInPastValue))
            {
                daysInPastInt = Convert.ToInt32(daysInPastValue);
            }

            DateTime weekMinimumDate = DateTime.Today.AddDays(-daysInPastInt);
            calendar.MinDate = weekMinimumDate;
            calendar.MaxDate = DateTime.Today;

            // Dates already recorded as staff days for the current staff id become blackout dates,
            // making them unselectable within the editing range.
            var staffDayList = await wagesViewModel._staffDayDataService.GetStaffDaysAsync(App.garrilixStaffId, true, false);
            List<DateTime> staffDayListDates = staffDayList.Select(j => j.Date).ToList();
            calendar.BlackoutDates = staffDayListDates;
        }

        public void DismissCalendarDateRestriction()
        {
            // A hundred years either side of today leaves the range effectively unlimited.
            DateTime historyMinimumDate = DateTime.Today.AddYears(-100);
            DateTime historyMaximumDate = DateTime.Today.AddYears(100);

            calendar.MinDate = historyMinimumDate;
            calendar.MaxDate = historyMaximumDate;
            // Setting this to null removes any blackout dates left by the editing path.
            calendar.BlackoutDates = null;
        }
        #endregion
    }
}
