using System;
using CALRIRIX.Business.Positions.Core;
using Xunit;

namespace CALRIRIX.Business.Tests
{
    public class PoskeeperTimeServiceTests
    {
        [Fact]
        public void PoskeeperTextRoundTripsToTheSameUtcTime()
        {
            IPoskeeperTimeService service = new PoskeeperTimeService();
            var utc = new DateTime(2024, 7, 5, 13, 30, 0, DateTimeKind.Utc);

            string text = service.ToPoskeeperValue(utc);
            var shown = DateTime.ParseExact(text, service.DatetimeFormat, null);
            Assert.Contains((shown - utc).TotalHours, new[] { 0.0, 1.0 });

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
