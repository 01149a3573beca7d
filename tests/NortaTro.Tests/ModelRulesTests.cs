/*
 * Unit checks on static model-layer helpers: minute rounding and the settings-driven rounding
 * built on it, ISO week numbers, the mapping from a report's base document type to its print type,
 * and the licence-based type filter for recently used items. Several tests set static fields on
 * TimeRounding and App before calling the code under test, so results depend on that shared state.
 * The "app" collection groups these tests with others of the same name, and xUnit runs them one
 * after another.
 */
using System;
using NortaTro.Enums;
using NortaTro.Helpers;
using NortaTro.Models;
using Xunit;

namespace NortaTro.Tests
{
    /// <summary>
    /// Rules of the model layer that bookings, day views and reports rest on.
    /// </summary>
    [Collection("app")]
    public class ModelRulesTests
    {
        /// <summary>
        /// Each row is minutes, step and expected value. 7 is nearer 0 than 15. 5 lies exactly
        /// between 0 and 10, and the expected 0 is the even multiple. 53 rounds to 60, so the
        /// result is not capped at 59 and callers must carry it into the hour.
        /// </summary>
        [Theory]
        [InlineData(7, 15, 0)]    // to the nearest step
        [InlineData(5, 10, 0)]    // midpoint rounds to even
        [InlineData(53, 15, 60)]  // may reach the next hour
        public void RoundMinutes_RoundsToTheStep(int minutes, int step, int expected)
        {
            Assert.Equal(expected, TimeRounding.RoundMinutes(minutes, step));
        }

        [Fact]
        public void CheckRounding_RoundsOnlyTheOriginThatIsSwitchedOn_AndCarriesIntoTheHour()
        {
            // Every setting CheckRounding reads is set here because these are static fields shared
            // with the other tests in the collection, and a value left by an earlier test would
            // change the result.
            TimeRounding.settingRoundingToMinutes = 15;
            TimeRounding.settingRoundingTimeFrom = true;
            TimeRounding.settingRoundingTimeTo = false;
            TimeRounding.settingMinAmountRoundingDown = 0;

            // 9:53 rounds up to 60 minutes, which the result carries as 10:00 rather than an
            // impossible 9:60.
            var from = TimeRounding.CheckRounding(new TimeSpan(9, 53, 0), RoundingOrigin.TimeFrom, null);
            Assert.Equal(new TimeSpan(10, 0, 0), from.Value.TimeOfDay);

            // With TimeTo switched off, and for the wage-type origin, the method returns null, so
            // no rounded value is offered.
            Assert.Null(TimeRounding.CheckRounding(new TimeSpan(9, 53, 0), RoundingOrigin.TimeTo, null));
            Assert.Null(TimeRounding.CheckRounding(new TimeSpan(9, 53, 0), RoundingOrigin.FromWageTypeSettings, null));
        }

        [Fact]
        public void CheckRounding_TimeToKeepsTheMinimumDurationAfterTimeFrom()
        {
            // settingRoundingTimeFrom is not set here because only the TimeTo origin is exercised.
            TimeRounding.settingRoundingToMinutes = 15;
            TimeRounding.settingRoundingTimeTo = true;
            TimeRounding.settingMinAmountRoundingDown = 30;

            // 8:05 would round down to 8:00, only 0 minutes after 8:00; the minimum moves it to 8:30.
            var to = TimeRounding.CheckRounding(new TimeSpan(8, 5, 0), RoundingOrigin.TimeTo, null, new TimeSpan(8, 0, 0));
            Assert.Equal(new TimeSpan(8, 30, 0), to.Value.TimeOfDay);

            // Without a start time the minimum does not apply.
            to = TimeRounding.CheckRounding(new TimeSpan(8, 5, 0), RoundingOrigin.TimeTo, null);
            Assert.Equal(new TimeSpan(8, 0, 0), to.Value.TimeOfDay);
        }

        /// <summary>
        /// 2018-12-31 starts the week whose Thursday is 2019-01-03, so it is week 1 of 2019.
        /// 2021-01-03 ends the week whose Thursday is 2020-12-31, so it falls in week 53 of 2020.
        /// </summary>
        [Theory]
        [InlineData("2018-12-31", 1)]  // a Monday in ISO week 1 of the next year
        [InlineData("2021-01-03", 53)] // a Sunday still in week 53 of the year before
        public void Iso8601Week(string date, int week)
        {
            Assert.Equal(week, DateHelper.GetIso8601WeekOfYear(DateTime.Parse(date)));
        }

        [Theory]
        [InlineData(BaseDocumentType.DeliveryNote, PrintDocumentType.DeliveryNote)]
        [InlineData(BaseDocumentType.OutgoingEmail, PrintDocumentType.Email)]
        [InlineData(BaseDocumentType.Documentation, PrintDocumentType.Documentation)]
        public void ReportModel_DocumentTypeFollowsTheBaseDocumentType(BaseDocumentType baseType, PrintDocumentType printType)
        {
            // Only BaseDocumentType is set, so DocumentType must follow from that property alone.
            var report = new ReportModel { BaseDocumentType = baseType };
            Assert.Equal(printType, report.DocumentType);
        }

        [Fact]
        public void RecentlyUsedTypeFilter_OffersOnlyLicensedModules_AndDropsAllForASingleOne()
        {
            // Licence flags are strings: "True" counts as licensed, while "False", null and an
            // empty string all leave a module out.
            App.LicenseWage = "False";
            App.LicenseDocumentation = "True";
            App.LicenseDeliveryNote = "False";
            App.LicenseProofOfPerformance = "True";
            App.LicenseAppointments = null;
            App.LicenseOrderPartialGroups = "";

            var filters = FilterItem.InitializeRecentlyUsedItemsTypeFilterCollection();
            // With two modules licensed, the list holds ids 0, 4, 6 and 3 in that order. The
            // leading 0 is the entry that vanishes once only one module is licensed, as the second
            // half shows.
            Assert.Equal(new[] { 0, 4, 6, 3 }, System.Linq.Enumerable.Select(filters, f => f.Id));

            App.LicenseDocumentation = "False";
            filters = FilterItem.InitializeRecentlyUsedItemsTypeFilterCollection();
            // With documentation off, only proof of performance stays licensed, and the list
            // shrinks to that single entry.
            Assert.Equal((int)RecentlyUsedItemType.ProofOfPerformance, Assert.Single(filters).Id);
        }
    }
}
