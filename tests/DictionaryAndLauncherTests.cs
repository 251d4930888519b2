/*
 * Exercises dictionary search filtering, price-row updates, the universal launcher's permission
 * checks and host commands, and parsing of dealing-rule and borrow-banner XML. All of it runs
 * against a logged-on session shared through the Logon collection fixture. The constructor ensures
 * logon and instrument definitions before each test. Get looks symbols up in those definitions and
 * fails the test when one is missing. Prices builds a level-one update for FTSE.DFB with a fixed
 * time and an open market status, so the row tests vary only the price fields.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using CALRIRIX.Business.Dictionary.Controllers;
using CALRIRIX.Business.Dictionary.DataModel;
using CALRIRIX.Business.InstrumentBannerInfo;
using CALRIRIX.Business.InstrumentDistanceRules;
using CALRIRIX.Business.InstrumentProviderService;
using CALRIRIX.Business.InstrumentStopDistanceRules;
using CALRIRIX.Business.Pricing.Common;
using CALRIRIX.Business.Pricing.L1;
using CALRIRIX.GeneralFunctionLibrary;
using Xunit;

namespace CALRIRIX.Business.Tests
{
    [Collection("Logon")]
    public class DictionaryAndLauncherTests
    {
        private readonly InstrumentDefinitionService _instruments;

        /// <summary>
        /// xUnit builds a new instance of this class for each test, so this runs before every test,
        /// while the LogonFixture instance is shared by the whole Logon collection.
        /// </summary>
        public DictionaryAndLauncherTests(LogonFixture logon)
        {
            logon.EnsureLoggedOn();
            _instruments = LogonFixture.EnsureInstruments();
        }

        private InstrumentDefinitionClass Get(string symbol)
        {
            // The symbol is passed as the assertion message, so a failed lookup reports which
            // instrument was missing.
            Assert.True(_instruments.GetInstrument(symbol, out InstrumentDefinitionClass instrument), symbol);
            return instrument;
        }

        private static PriceUpdateL1 Prices(double bid, double ask, double high, double low, double net)
        {
            var data = new PriceDataL1(null)
            {
                BestBid = bid, BestAsk = ask, TradeHigh = high, TradeLow = low, LastPriceNetChangeOnDay = net,
                UpdateTime = "10:15:00", MarketStatus = MarketStatus.Open
            };
            // The update carries FTSE.DFB, the same Symbol the rows in the price-row test are
            // built with.
            return new PriceUpdateL1("FTSE.DFB", data, null);
        }

        [Fact]
        public void DictionarySearchFillsTheSearchModel()
        {
            var controller = new SearchController();
            // Sets the search expression EUR for the Dictionary client. Results arrive
            // asynchronously, which is why the checks below poll with WaitFor instead of asserting
            // at once.
            SearchService.Instance.UpdateExpressionForClient("Dictionary", "EUR", 10);

            // No kind on: every kind, the share IBM.PA (in EUR) too.
            controller.UpdateActiveFilters("FX", false);
            LogonFixture.WaitFor(() => controller.Model.SearchResults.Any(r => r.Symbol == "IBM.PA"));

            // Turning FX on narrows the results to forex instruments, so the EUR share IBM.PA
            // drops out while EURUSD stays and reports IsForex.
            controller.UpdateActiveFilters("FX", true);
            LogonFixture.WaitFor(() => controller.Model.SearchResults.All(r => r.Symbol != "IBM.PA"));

            Assert.Equal(new[] { "FX" }, controller.Model.ActiveFilters.ToArray());
            Assert.True(controller.Model.SearchResults.Single(r => r.Symbol == "EURUSD").IsForex);
        }

        [Fact]
        public void PriceRowScalesItsPricesAndNotifiesOnlyRealChanges()
        {
            // ScaleVal 10 multiplies each incoming price: bid 100 becomes 1000, ask 101 becomes
            // 1010, high 105 becomes 1050 and low 99 becomes 990.
            var row = new OTCDERowObject { Symbol = "FTSE.DFB", IsOTC = true, ScaleVal = 10 };
            var changed = new List<string>();
            row.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            row.L1Update = Prices(100, 101, 105, 99, 2);
            Assert.Equal(new[] { 1000.0, 1010.0, 1050.0, 990.0 }, new[] { row.Bid, row.Ask, row.High, row.Low });
            Assert.Equal(OTCDERowObject.OTCDealState.Deal, row.OTCState);
            Assert.Contains("OTCState", changed);

            // The second update repeats every price and changes only the net change, from 2 to 1,
            // so Net must be the only property notified. TickColor reads Red afterwards.
            changed.Clear();
            row.L1Update = Prices(100, 101, 105, 99, 1);
            Assert.Equal(new[] { "Net" }, changed.ToArray());
            Assert.Equal(System.Drawing.Color.Red, row.TickColor);

            // The futures row gets its first update before the handler is attached, so only the
            // second, net-only update is recorded, and Low stays at 99 scaled by 10.
            var future = new FuturesDERowObject { Symbol = "FTSE.DFB", IsOTC = true, ScaleVal = 10 };
            future.L1Update = Prices(100, 101, 105, 99, 2);
            changed.Clear();
            future.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            future.L1Update = Prices(100, 101, 105, 99, 1);
            Assert.Equal(new[] { "Net" }, changed.ToArray());
            Assert.Equal(990.0, future.Low);
        }

        [Fact]
        public void LauncherChecksPermissionsAndReachesTheHost()
        {
            // L2Commands records the commands it is given. The static L2Application.Commands hook
            // is set for the launcher and reset to null after disposal, so later tests do not
            // inherit it.
            var commands = new L2Commands();
            L2Application.Commands = commands;
            using (var launcher = new UniversalLauncher())
            {
                // VOD passes both level-two and level-one checks, IBM.PA is allowed level one but
                // not level two, and an unknown symbol is denied.
                Assert.True(launcher.IsInstrumentAccessAllowedL2("VOD"));
                Assert.True(launcher.IsInstrumentAccessAllowedL1("IBM.PA"));
                Assert.False(launcher.IsInstrumentAccessAllowedL2("IBM.PA"));
                Assert.False(launcher.IsInstrumentAccessAllowedL1("NOSUCH"));

                // Launching VOD's level-two screen is the only launch recorded in Issued. Time and
                // sales goes out as a component request instead, which is checked below.
                Assert.True(launcher.LaunchL2Screen("VOD"));
                Assert.True(launcher.LaunchTimeAndSales("VOD"));
                Assert.False(launcher.LaunchTimeAndSales("NOSUCH"));
                // These launches return false: news for FTSE.DFB, and a trigger page whose symbols
                // are all empty or null.
                Assert.False(launcher.LaunchNewsFund("FTSE.DFB"));
                Assert.False(launcher.LaunchTriggerPage(new[] { "", null }, "Mine"));
            }
            L2Application.Commands = null;

            Assert.Equal("L2Screen VOD", string.Join(" ", commands.Issued.Select(c => c.Command + " " + c.Argument)));
            L2ComponentRequest last = L2Application.ComponentRequests.Last();
            Assert.Equal("TIMESALES", last.ComponentType);
            // The component XML carries the symbol VOD and its suffix L as separate elements.
            Assert.Equal("<PARAMS><SYMBOL>VOD</SYMBOL><SYMBOLSFX>L</SYMBOLSFX></PARAMS>", last.DocumentXml);
        }

        [Fact]
        public void DealingRuleGivesTheMinimumDealText()
        {
            // The rule XML may be a rules element wrapping dealing_rules. The
            // minTrailStopIncrement value surfaces as MinStepDistance.
            InstrumentDistanceRule rule = InstrumentDistanceRule_Factory.BuildInstrumentDistanceRule(
                "<rules><dealing_rules epic=\"FTSE.DFB\" minStopDistance=\"8\" minTrailStopIncrement=\"5\" minDealSize=\"0.5\" minDealSizeUnit=\"points\"/></rules>");
            Assert.Equal("5", rule.MinStepDistance);

            MinDistanceText text = new InstrumentDistanceRuleHandler(Get("FTSE.DFB"), null, rule, null).GetDistanceRuleText();

            // Text joins minDealSize and minDealSizeUnit as (Min: 0.5 points), and Quantity holds
            // the same size as a decimal.
            Assert.Equal("(Min: 0.5 points)", text.Text);
            Assert.Equal(0.5m, text.Quantity);
        }

        [Fact]
        public void DealingRuleTextReadsTheRuleAlikeInEveryCulture()
        {
            InstrumentDistanceRule rule = InstrumentDistanceRule_Factory.BuildInstrumentDistanceRule("<dealing_rules minDealSize=\"0.5\" minDealSizeUnit=\"points\"/>");
            CultureInfo before = Thread.CurrentThread.CurrentCulture;
            // German culture uses a comma as its decimal separator, so reading the attribute with
            // the current culture would not give one half. The test requires 0.5 regardless of
            // culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(0.5m, new InstrumentDistanceRuleHandler(Get("FTSE.DFB"), null, rule, null).GetDistanceRuleText().Quantity);
            }
            finally
            {
                // Restores the thread culture even when the assertion throws, so later tests on
                // this thread keep their culture.
                Thread.CurrentThread.CurrentCulture = before;
            }
        }

        [Fact]
        public void DealingRuleFallsBackToOneWithoutText()
        {
            InstrumentDistanceRule sized = InstrumentDistanceRule_Factory.BuildInstrumentDistanceRule("<dealing_rules minDealSize=\"0.5\"/>");
            InstrumentDistanceRule unsized = InstrumentDistanceRule_Factory.BuildInstrumentDistanceRule("<dealing_rules epic=\"FTSE.DFB\"/>");

            // VOD's rule has a size but no unit, and FTSE.DFB's rule has neither. Both fall back
            // to quantity 1 with empty text.
            MinDistanceText share = new InstrumentDistanceRuleHandler(Get("VOD"), null, sized, null).GetDistanceRuleText();
            MinDistanceText none = new InstrumentDistanceRuleHandler(Get("FTSE.DFB"), null, unsized, null).GetDistanceRuleText();

            Assert.Equal(new[] { 1m, 1m }, new[] { share.Quantity, none.Quantity });
            Assert.Equal(string.Empty, share.Text + none.Text);
            // A rules element without any dealing_rules child gives no rule at all.
            Assert.Null(InstrumentDistanceRule_Factory.BuildInstrumentDistanceRule("<rules/>"));
        }

        [Fact]
        public void BorrowBannerReadsTheUnborrowableStatus()
        {
            var info = InstrumentBannerInfoFactory.BuildInstrumentInstrumentBannerInfo(
                "<instrument><unborrowable_status epic=\"VOD\" unborrowable=\"F\" messageUniverse=\"Hard to borrow\"/></instrument>");

            Assert.Equal("VOD", info.Epic);
            // Flag F maps to the text Only Short Dailies, and messageUniverse becomes Banner. An
            // unrecognised flag such as X gives an empty string, and an instrument without
            // unborrowable_status gives null.
            Assert.Equal("Only Short Dailies", info.Unborrowable);
            Assert.Equal("Hard to borrow", info.Banner);
            Assert.Equal(string.Empty, InstrumentBannerInfoFactory.BuildInstrumentInstrumentBannerInfo("<unborrowable_status unborrowable=\"X\"/>").Unborrowable);
            Assert.Null(InstrumentBannerInfoFactory.BuildInstrumentInstrumentBannerInfo("<instrument/>"));
        }
    }
}
