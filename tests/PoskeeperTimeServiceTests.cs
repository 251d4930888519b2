/*
 * Checks that the time service writes a UTC instant as London local text in its own DatetimeFormat
 * and reads that text back to the same UTC instant. It also checks that a null time and text in
 * another format give empty results.
 */
using System;
using CALRIRIX.Business.Positions.Core;
using Xunit;

namespace CALRIRIX.Business.Tests
{
    public class PoskeeperTimeServiceTests
    {
        /// <summary>
        /// London time is an hour ahead in summer and equal to UTC in winter, whatever today's
        /// date.
        /// </summary>
        [Theory]
        [InlineData(7, 1.0)]
        [InlineData(1, 0.0)]
        public void PoskeeperTextIsLondonTimeAndRoundTripsToTheSameUtcTime(int month, double hoursAhead)
        {
            IPoskeeperTimeService service = new PoskeeperTimeService();
            // The time 13:30 UTC is far from midnight, so the shift never changes the date. July 5
            // is expected to show as 14:30 and January 5 as 13:30.
            var utc = new DateTime(2024, month, 5, 13, 30, 0, DateTimeKind.Utc);

            string text = service.ToPoskeeperValue(utc);
            // With a null provider, ParseExact uses the current culture and returns an
            // unspecified-kind time. Subtracting the UTC input from it gives the offset in hours.
            var shown = DateTime.ParseExact(text, service.DatetimeFormat, null);
            Assert.Equal(hoursAhead, (shown - utc).TotalHours);

            Assert.True(service.TryParseDate(text, null, out DateTime back));
            Assert.Equal(utc, back);
            Assert.Equal(DateTimeKind.Utc, back.Kind);
        }

        [Fact]
        public void BadTextAndNullTimeGiveEmptyResults()
        {
            IPoskeeperTimeService service = new PoskeeperTimeService();

            Assert.Equal(string.Empty, service.ToPoskeeperValue(null));
            Assert.False(service.TryParseDate("2024-07-05", null, out DateTime parsed));
            Assert.Equal(DateTime.MinValue, parsed);
        }
    }
}
