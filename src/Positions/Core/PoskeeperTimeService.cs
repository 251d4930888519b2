/*
 * Converts between UTC DateTime values and London wall-clock strings in the "dd/MM/yy HH:mm"
 * format. British Summer Time is worked out for each year as running from the last Sunday of March
 * to the last Sunday of October, and inside that period London time is UTC plus one hour.
 * ToPoskeeperValue formats a UTC value as London time, and TryParseDate parses a London string
 * with the en-GB culture and returns UTC.
 */
using System;
using System.Globalization;

namespace CALRIRIX.Business.Positions.Core
{
    internal class PoskeeperTimeService : IPoskeeperTimeService
    {
        private const string DATETIME_FORMAT = "dd/MM/yy HH:mm";

        /// <summary>
        /// Stepping back from the 31st to the nearest Sunday gives the month's last Sunday. For
        /// example, if the 31st is a Tuesday it steps back two days to the 29th, and then adds one
        /// hour to reach 01:00 UTC. Both bounds are converted to machine local time because the
        /// callers also test a local-time value, which keeps both sides on the same clock.
        /// </summary>
        private static DaylightTime BSTDaylightTimes(int year)
        {
            var bstStart = new DateTime(year, 3, 31, 0, 0, 0, DateTimeKind.Utc);  
            while (bstStart.DayOfWeek != DayOfWeek.Sunday)
            {
                bstStart = bstStart.AddDays(-1);
            }
            bstStart = bstStart.AddHours(1);
 
            var bstEnd = new DateTime(year, 10, 31, 0, 0, 0, DateTimeKind.Utc);  
            while (bstEnd.DayOfWeek != DayOfWeek.Sunday)
            {
                bstEnd = bstEnd.AddDays(-1);
            }
            bstEnd = bstEnd.AddHours(1);
            

            var daylightTimes = new DaylightTime(bstStart.ToLocalTime(), bstEnd.ToLocalTime(), TimeSpan.FromHours(1));
            return daylightTimes;
        }

        public string DatetimeFormat
        {
            get
            {
                return DATETIME_FORMAT;
            }
        }

        private static DateTime LondonTimeToUtc(DateTime londonTime)
        {
            // The offset is chosen from the value being converted, read as standard time.
            var dst = BSTDaylightTimes(londonTime.Year);

            DateTime utcTime;
            // Inside BST one hour is subtracted, so a summer London value of 14:30 becomes 13:30
            // UTC. Outside BST the value is unchanged.
            if (TimeZone.IsDaylightSavingTime(DateTime.SpecifyKind(londonTime, DateTimeKind.Utc).ToLocalTime(), dst))
            {
                utcTime = londonTime.AddHours(-1);
            }
            else
            {
                utcTime = londonTime;
            }

            // The result is marked Utc so that later conversions treat it as UTC.
            utcTime = DateTime.SpecifyKind(utcTime, DateTimeKind.Utc);
            return utcTime;
        }

        /// <summary>
        /// Adds one hour inside BST, so 13:30 UTC in summer becomes 14:30. The result is marked
        /// Unspecified because it is a wall-clock value, not UTC.
        /// </summary>
        private static DateTime UtcToLondonTime(DateTime utcTime)
        {
            var dst = BSTDaylightTimes(utcTime.Year);

            DateTime londonTime;
            if (TimeZone.IsDaylightSavingTime(DateTime.SpecifyKind(utcTime, DateTimeKind.Utc).ToLocalTime(), dst))
            {
                londonTime = utcTime.AddHours(1);
            }
            else
            {
                londonTime = utcTime;
            }

            londonTime = DateTime.SpecifyKind(londonTime, DateTimeKind.Unspecified);
            return londonTime;
        }

        /// <summary>
        /// A null input gives an empty string rather than a formatted value.
        /// </summary>
        public string ToPoskeeperValue(DateTime? utcTime)
        {
            if (utcTime != null)
            {
                var london = UtcToLondonTime(utcTime.Value);
                var poskeeper = london.ToString(DATETIME_FORMAT);
                return poskeeper;
            }

            return string.Empty;
        }

        /// <summary>
        /// A null format falls back to the default format. Parsing is exact with the en-GB culture
        /// and no styles. On failure the method returns false and sets utcTime to
        /// DateTime.MinValue.
        /// </summary>
        public bool TryParseDate(string s, string format, out DateTime utcTime)
        {
            format = format ?? DATETIME_FORMAT;
            DateTime londonTime;
            IFormatProvider culture = CultureInfo.GetCultureInfo("en-GB");
            var isSuccess = DateTime.TryParseExact(s, format, culture, DateTimeStyles.None, out londonTime);

            if (isSuccess)
            {
                utcTime = LondonTimeToUtc(londonTime);
                return true;
            }
            
            utcTime = DateTime.MinValue;

            return false;
        }
    }
}
