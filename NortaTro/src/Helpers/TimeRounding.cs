using NortaTro.Converters;
using NortaTro.Services.Data;
using System;

namespace NortaTro.Helpers
{
    public static class TimeRounding
    {
        public static StringToBoolConverter String2boolConverter { get; private set; }

        public static int settingRoundingToMinutes { get; set; }

        public static int settingMinAmountRoundingDown { get; set; }

        /// <summary>
        /// Rounding of time from
        /// </summary>
        /// <value>The setting rounding time from.</value>
        public static bool settingRoundingTimeFrom { get; set; }

        /// <summary>
        /// Rounding of time to
        /// </summary>
        /// <value>The setting rounding time to.</value>
        public static bool settingRoundingTimeTo { get; set; }

        /// <summary>
		/// Checks rounding setting and rounds time if a nullable time value for origTime is given
		/// </summary>
		/// <returns>Rounded time.</returns>
		/// <param name="origTime">origTime: nullable Time value (from or to) that should be checked for rounding.</param>
		/// <param name="origin">Origin: Setting value, if origTime was rounded before</param>
		/// <param name="timeFrom">Time from: Only necessary to check if origTime = Time To</param>
		public static DateTime? CheckRounding(TimeSpan? origTime, RoundingOrigin origin, LogService logService, TimeSpan? timeFrom = null)
        {
            // Returns null when rounding is off for this origin, when the origin is unknown, or
            // when any exception is thrown (it is logged). Null means there is no rounded value.
            DateTime? result;

            try
            {
                String2boolConverter = new StringToBoolConverter();
                var roundingFlag = false;
                DateTime orgTime;

                // checks if a nullable time-object has a value and converts timespan into datetime if necessary. If no value is given, the current time is used.
                if (origTime.HasValue)
                {
                    var timespan = (TimeSpan)origTime;
                    // Ticks from a TimeSpan land on the minimum date. The result keeps that date,
                    // so callers should read only its time of day. With no time given, today's
                    // date is used.
                    orgTime = new DateTime(timespan.Ticks);
                }
                else
                {
                    orgTime = DateTime.Now;
                }

                // Check setting flag depending on given origin of time
                switch (origin)
                {
                    case RoundingOrigin.TimeFrom:
                        roundingFlag = settingRoundingTimeFrom;

                        break;

                    case RoundingOrigin.TimeTo:
                        roundingFlag = settingRoundingTimeTo;

                        break;

                    default:
                        return null;
                }

                // Round time if rounding-setting is active
                if (roundingFlag)
                {
                    var tempDateTime = new DateTime(orgTime.Year, orgTime.Month, orgTime.Day);
                    int tempMinutes;

                    // Math.Round rounds midpoints to even. With a 10-minute step, minute 5 gives
                    // 0.5, which becomes 0; minute 15 gives 1.5, which becomes 2, so 20.
                    tempMinutes = RoundMinutes(orgTime.Minute, settingRoundingToMinutes);

                    var tempHours = 0;

                    // Rounding up can reach 60, which carries into the hour. With a 15-minute
                    // step, 9:53 gives 53/15 = 3.53, which becomes 4, so 60 and then 10:00.
                    if (tempMinutes == 60)
                    {
                        tempHours = orgTime.Hour + 1;
                        tempMinutes = 0;
                    }
                    else
                    {
                        tempHours = orgTime.Hour;
                    }

                    if (origin == RoundingOrigin.TimeTo)
                    {
                        // The minimum duration applies only when both an explicit end time and a
                        // start time were passed.
                        if (origTime != null && timeFrom != null)
                        {
                            TimeSpan timeSpan = (TimeSpan.Parse($"{tempHours}:{tempMinutes}") - (TimeSpan)timeFrom);

                            // check if min.-value for time - From|To- has expired. If so, min. value from settings is taken.
                            if (timeSpan.TotalMinutes < settingMinAmountRoundingDown)
                            {
                                // Parsing the TimeSpan text gives today's date at that time. Only
                                // its hour and minute are used.
                                var timeFromParsed = DateTime.Parse(timeFrom.ToString());

                                var to = timeFromParsed.AddMinutes(settingMinAmountRoundingDown);
                                tempHours = to.Hour;
                                tempMinutes = to.Minute;
                            }
                        }
                    }

                    result = tempDateTime.AddHours(tempHours).AddMinutes(tempMinutes);
                }
                else
                {
                    result = null;
                }
            }
            catch (Exception ex)
            {
                logService.WriteLog(ex);
                result = null;
            }

            return result;
        }

        /// <summary>
		/// Method for rounding minutes on selected rounding in settings
		/// </summary>
		/// <returns>The minutes.</returns>
		/// <param name="minutesToRound">Minutes to round.</param>
		/// <param name="roundToMinutes">Round to minutes.</param>
		/// <param name="minimumRoundDown">Minimum round down.</param>
		public static int RoundMinutes(int minutesToRound, int roundToMinutes, int minimumRoundDown = 0)
        {
            // The default floor of 0 never applies to non-negative minutes. A step of 0 makes
            // Convert.ToInt32 throw, which CheckRounding catches and turns into null.
            if (minutesToRound < minimumRoundDown)
            {
                return minimumRoundDown;
            }

            return Convert.ToInt32(Math.Round((double)minutesToRound / roundToMinutes) * roundToMinutes);
        }
    }
}
