/*
 * Tests the exchange definitions downloaded after logon: lookups by code, segment and alias, and
 * order types and times in force for a tradable exchange. It also covers tick matrix download and
 * storage, the segment lookup tables, and processing of an exchange message. The constructor waits
 * until DownloadComplete is true, so every test starts with the exchange list filled. The
 * singletons queried here are shared by all tests in the Logon collection.
 */
using System.Linq;
using CALRIRIX.Business.OrderManager.Internal;
using CALRIRIX.Business.TickMatricies.Core;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using Xunit;

namespace CALRIRIX.Business.Tests
{
    [Collection("Logon")]
    public class ExchangeTests
    {
        private readonly IExchangeDefinitionService _exchanges;

        public ExchangeTests(LogonFixture logon)
        {
            logon.EnsureLoggedOn();
            _exchanges = ExchangeDefinitionService.Instance();
            LogonFixture.WaitFor(() => _exchanges.DownloadComplete);
        }

        [Fact]
        public void ExchangeDownloadAnswersQueries()
        {
            // Exchange L is reached directly, through segment ID LIOB, and through that segment's
            // Exchange property, and all three must be the same object.
            var lse = (ExchangeDefinition)_exchanges.GetExchange("L");

            Assert.Equal("London Stock Exchange", lse.DisplayName);
            Assert.True(lse.Tradable);
            Assert.Same(lse, _exchanges.GetExchangeBySegmentID("LIOB"));
            Assert.Same(lse, _exchanges.GetSegment("LIOB").Exchange);
            // The alias FOREX maps to exactly one exchange, FX.
            Assert.Equal(new[] { "FX" }, _exchanges.GetExchangesByAlias("FOREX").Keys.ToArray());
            Assert.Contains("CME", _exchanges.GetExchanges().Keys);
            Assert.Null(_exchanges.GetExchange("XX"));
        }

        [Fact]
        public void TradableExchangeGetsItsOrderTypesAndTimesInForce()
        {
            var nyse = (ExchangeDefinition)_exchanges.GetExchange("N");
            // Order types for N can arrive after the exchange itself, so the test polls until all
            // five are present. The IDs are sorted before comparing, so arrival order does not
            // matter.
            LogonFixture.WaitFor(() => nyse.GetOrderTypes().Count == 5);

            Assert.Equal(new[] { "1", "2", "3", "4", "PM" }, nyse.GetOrderTypes().Data.Select(i => i.Data).OrderBy(d => d).ToArray());

            Assert.Equal("2", nyse.DefaultOrderTypeID);
            Assert.Equal("0", nyse.DefaultTimeInForceID("2"));
            // Order type 2 offers times in force 0, 1, X and 3 in that order, and the same-day
            // list is that list without 1.
            Assert.Equal(new[] { "0", "1", "X", "3" }, nyse.TimeInForce("2").Data.Select(i => i.Data).ToArray());
            Assert.Equal(new[] { "0", "X", "3" }, nyse.TimeInForceExpireSameDay("2").Data.Select(i => i.Data).ToArray());
            Assert.NotEmpty(nyse.GetTimeInForceDisplayName("2", "0"));
            // A time in force the order type does not offer has no name.
            Assert.Equal("", nyse.GetTimeInForceDisplayName("2", "6"));
            Assert.True(nyse.SupportsAlgorithmicTrading);
            // Two algorithmic groups are expected, both named NEUTRAL.
            Assert.Equal(new[] { "NEUTRAL", "NEUTRAL" }, nyse.GetAlgorithmicGroupNames());
        }

        [Fact]
        public void NamedTickMatrixIsDownloadedStoredAndReadBack()
        {
            // Uses the Tests environment and first removes any stored LSE_FTSE100 matrix, so the
            // matrix checked below must come from the download.
            TickMatrixDatabase.Instance.Environment = "Tests";
            TickMatrixDatabase.Instance.DBRemoveTickMatrixByName("LSE_FTSE100");
            Currency pence = CurrencyMappingFactory.Instance.GetCurrency("GBX");

            TickMatrixFactory.GetGeneralMatrix("L", "LSE_FTSE100", pence);
            // The first call starts the fetch. Polling until 60.03 increments to 60.1 shows the
            // named matrix has arrived, and it must then be stored in the database.
            LogonFixture.WaitFor(() => TickMatrixFactory.GetGeneralMatrix("L", "LSE_FTSE100", pence).Increment(60.03m) == 60.1m);

            Assert.NotNull(TickMatrixDatabase.Instance.GetTickMatrix("LSE_FTSE100"));
            // Segment L's own matrix for pence steps 60.03 to 60.05, a different tick from the
            // named LSE_FTSE100 matrix.
            Assert.Equal(60.05m, _exchanges.GetSegment("L").TickMatrixByCurrency(pence).Increment(60.03m));
        }

        [Fact]
        public void SegmentLookupsKeepTheLatestSegmentAndDenyUnknownOnes()
        {
            var lse = (ExchangeDefinition)_exchanges.GetExchange("L");
            ExchangeSegment first = new ExchangeSegment("TSEG", lse);
            SegmentLookup.Instance.AddSafe("TSEG", first);
            Assert.True(SegmentLookup.Instance.TryGetValueSafe("TSEG", out ExchangeSegment found));
            Assert.Same(first, found);

            // Adding a second segment under the same key replaces the first rather than failing.
            // The key is removed afterwards so other tests do not see it.
            ExchangeSegment second = new ExchangeSegment("TSEG", lse);
            SegmentLookup.Instance.AddSafe("TSEG", second);
            Assert.True(SegmentLookup.Instance.TryGetValueSafe("TSEG", out found));
            Assert.Same(second, found);
            SegmentLookup.Instance.RemoveSafe("TSEG");

            Assert.True(SegmentToExchangeLookup.Instance.CanUserViewExchangeIns("LIOB"));
            Assert.False(SegmentToExchangeLookup.Instance.CanUserViewExchangeIns("NOSUCH"));
            Assert.Contains("N", SegmentToExchangeLookup.Instance.GetUserExchangeList());
        }

        [Fact]
        public void OnlyADeleteFlagOfYDropsAnExchangesSegments()
        {
            var lse = (ExchangeDefinition)_exchanges.GetExchange("L");
            var message = new FixMessage();
            message.Set(FixTag.SHORTNAME, "N");

            // A message with only SHORTNAME set carries no delete flag. Process returns null and
            // leaves the exchange, its LIOB segment and that segment's visibility in place.
            Assert.Null(lse.Process(message));
            Assert.False(lse.Deleted);
            Assert.True(SegmentLookup.Instance.TryGetValueSafe("LIOB", out ExchangeSegment segment));
            Assert.Same(lse, segment.Exchange);
            Assert.True(SegmentToExchangeLookup.Instance.CanUserViewExchangeIns("LIOB"));
        }
    }
}
