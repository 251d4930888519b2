/*
 * Exercises the position layer against the stub servers that the shared logon fixture runs. Lists
 * are bound to an account through the singleton PositionsController, and the fixture's position
 * store is pushed to, deleted from or restarted. Each test then waits for the bound list, or the
 * entries it holds, to catch up. Orders from L2OrderManager and SplitOrderManager are checked by
 * the FIX text they build and then placed, and the store's answer shows up in the list. Every test
 * that binds a list unsubscribes it in finally, and most tests that push a deal take it away
 * again, so ABC12 keeps its two seed deals DIAAAAVODDFB01 and DIAAAAFTSDFB02 for the next test.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using CALRIRIX.Business.Positions;
using CALRIRIX.Business.Positions.Autoroll;
using CALRIRIX.Business.Positions.Binding;
using CALRIRIX.Business.Positions.Core;
using CALRIRIX.Business.Positions.Portfolio;
using CALRIRIX.Business.Positions.Repository;
using CALRIRIX.Business.Positions.Session;
using CALRIRIX.Business.Positions.Status;
using CALRIRIX.Business.Positions.Updates;
using CALRIRIX.Business.Positions.XMLBinding;
using CALRIRIX.Business.BetSplits;
using CALRIRIX.Business.OrderManager;
using CALRIRIX.Business.ScaleFactor;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using Xunit;

namespace CALRIRIX.Business.Tests
{
    /// <summary>
    /// Sharing the "Logon" collection makes xUnit run these tests one at a time with the other
    /// classes in that collection. This matters because the controller, the order managers and the
    /// stub servers are process-wide, and one test's pushes would throw off another's counts.
    /// </summary>
    [Collection("Logon")]
    public class PositionTests
    {
        /// <summary>
        /// Gives the test hooks into the stub servers (Positions, Prices, Instruments) through
        /// which pushes, deletes, restarts and price ticks go.
        /// </summary>
        private readonly LogonFixture _logon;
        /// <summary>
        /// One controller serves every test, and a list bound to it stays bound across tests until
        /// it is unsubscribed, hence the finally blocks.
        /// </summary>
        private readonly PositionsController _controller = PositionsController.Instance;

        /// <summary>
        /// Runs before every test, because xUnit builds a new instance of the class for each test.
        /// </summary>
        public PositionTests(LogonFixture logon)
        {
            _logon = logon;
            logon.EnsureLoggedOn();
            LogonFixture.EnsureInstruments();
        }

        /// <summary>
        /// What a grid row of the host wraps a position in.
        /// </summary>
        private sealed class Row : IPositionAdapter
        {
            /// <summary>
            /// The row holds the entry itself, so a test reaches the typed position through
            /// BaseElement and casts it. The key and the change notifications pass straight through
            /// to the entry.
            /// </summary>
            public Row(PosKeeperEntry entry) { BaseElement = entry; }
            public PosKeeperEntry BaseElement { get; }
            public string PrimaryKey => BaseElement.PrimaryKey;
            /// <summary>
            /// Handlers are attached to the entry directly, so a change the store makes to the
            /// entry reaches whoever subscribed through the row.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged
            {
                add { BaseElement.PropertyChanged += value; }
                remove { BaseElement.PropertyChanged -= value; }
            }
        }

        /// <summary>
        /// The factory the list calls to wrap each entry it takes in; it makes a new Row on every
        /// call.
        /// </summary>
        private sealed class Rows : IPositionAdapterFactory<Row>
        {
            public Row GetAdapter(PosKeeperEntry entry) => new Row(entry);
        }

        /// <summary>
        /// An empty list that asks for every change type the mask can name.
        /// </summary>
        private static AdaptedPositionList<Row> NewList() => new AdaptedPositionList<Row>(new Rows(), ListChangedTypeMask.All, null);

        /// <summary>
        /// Sorted deal keys, so the assertions hold whatever order the download or the live changes
        /// put the rows in.
        /// </summary>
        private static string[] Deals(AdaptedPositionList<Row> list) => list.ToList().Select(r => r.PrimaryKey).OrderBy(k => k).ToArray();

        [Fact]
        public void BindingDownloadsTheAccountsPositionsAndOrders()
        {
            var open = NewList();
            var working = NewList();
            try
            {
                // Both lists bind to the same account. The download arrives asynchronously, so the
                // counts are waited for rather than read at once.
                _controller.BindToOpenPositions(open, "ABC12");
                _controller.BindToWorkingOrders(working, "ABC12");
                LogonFixture.WaitFor(() => open.Count == 2 && working.Count == 1);

                Assert.Equal(new[] { "DIAAAAFTSDFB02", "DIAAAAVODDFB01" }, Deals(open));
                // The row is found by its key and its entry is cast, because the list holds rows
                // while the fields live on OpenPositionDefinition.
                var vod = (OpenPositionDefinition)open.ToList().Single(r => r.PrimaryKey == "DIAAAAVODDFB01").BaseElement;
                Assert.Equal("VOD.DFB", vod.EPIC);
                Assert.Equal("ABC12", vod.Account);
                Assert.Equal("GBP", vod.BaseCurrencyName);
                // Stop and limit come back as the text the store holds, with two decimals, not as
                // numbers.
                Assert.Equal("68.00", vod.StopPrice);
                Assert.Equal("76.00", vod.LimitPrice);
                // The working-order list holds ABC12's one working order, which the factory types
                // as a WorkingOrderDefinition.
                Assert.IsType<WorkingOrderDefinition>(working[0].BaseElement);
                Assert.Equal("8200.0", ((WorkingOrderDefinition)working[0].BaseElement).Price);
                // The stored price reads alike where the decimal separator is a comma.
                CultureInfo before = Thread.CurrentThread.CurrentCulture;
                // In de-DE the point is the group separator, so a parse that followed the current
                // culture would read "8200.0" as 82000; the assertion needs 8200.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                try
                {
                    Assert.Equal(8200m, ((WorkingOrderDefinition)working[0].BaseElement).PriceDecimal);
                }
                finally
                {
                    // Restored in finally so that a failed assertion does not leave the test
                    // thread in German culture for the tests that follow.
                    Thread.CurrentThread.CurrentCulture = before;
                }
                // Waits for the controller to report Streaming once both downloads are in.
                LogonFixture.WaitFor(() => _controller.Status == PositionControllerStatus.Streaming);
            }
            finally
            {
                // Unsubscribing ends each list's session, so the singleton controller holds no
                // list from this test.
                _controller.Unsubscribe(open);
                _controller.Unsubscribe(working);
            }
        }

        [Fact]
        public void LiveChangesAddAndRemovePositions()
        {
            var open = NewList();
            var removed = new List<string>();
            // Collects the keys the list reports as removed, to check that a delete is reported
            // once and only for its own deal.
            open.OnAdaptedItemRemoved += row => removed.Add(row.PrimaryKey);
            try
            {
                _controller.BindToOpenPositions(open, "CFD34");
                // CFD34 starts with two positions. Streaming is awaited as well, so the push below
                // arrives as a live change and not as part of the download.
                LogonFixture.WaitFor(() => open.Count == 2 && _controller.Status == PositionControllerStatus.Streaming);

                // A deal key not yet held, so the list grows to 3.
                _logon.Positions.Push("CFD34", "<Op A10=\"DIAAAATSCO0099\" A11=\"14-Dec-26\" A8=\"09:00\" A13=\"+\" A17=\"TSCO\" A20=\"1\" A27=\"298.00\" A28=\"200\" A29=\"GBX\" A43=\"1\" A57=\"S\" />");
                LogonFixture.WaitFor(() => open.Count == 3);
                // The same key with only A28 changed, from 200 to 150. The entry already held is
                // updated in place, so Quantity changes on the object taken below while the count
                // stays at 3.
                _logon.Positions.Push("CFD34", "<Op A10=\"DIAAAATSCO0099\" A11=\"14-Dec-26\" A8=\"09:00\" A13=\"+\" A17=\"TSCO\" A20=\"1\" A27=\"298.00\" A28=\"150\" A29=\"GBX\" A43=\"1\" A57=\"S\" />");
                var tsco = (OpenPositionDefinition)open.ToList().Single(r => r.PrimaryKey == "DIAAAATSCO0099").BaseElement;
                LogonFixture.WaitFor(() => tsco.Quantity == "150");
                Assert.Equal(3, open.Count);

                // Delete returns whether the store held the deal. The row then leaves the list and
                // the removal event fires once, for that key.
                Assert.True(_logon.Positions.Delete("CFD34", "DIAAAATSCO0099"));
                LogonFixture.WaitFor(() => open.Count == 2);
                Assert.Equal(new[] { "DIAAAATSCO0099" }, removed);
            }
            finally
            {
                _controller.Unsubscribe(open);
            }
        }

        [Fact]
        public void PositionsArePricedFromLevel1WithTheSignOfTheirDirection()
        {
            var open = NewList();
            try
            {
                _controller.BindToOpenPositions(open, "ABC12");
                LogonFixture.WaitFor(() => open.Count == 2);
                var positions = open.ToList().Select(r => (OpenPositionDefinition)r.BaseElement).ToList();
                var longVod = positions.Single(p => p.EPIC == "VOD.DFB");
                var shortFtse = positions.Single(p => p.EPIC == "FTSE.DFB");
                // decimal.MaxValue marks a profit not yet worked out, so both positions must have
                // been priced from the level-1 feed before any values are compared.
                LogonFixture.WaitFor(() => longVod.ProfitLoss != decimal.MaxValue && shortFtse.ProfitLoss != decimal.MaxValue);

                // A long is valued at the bid, a short at the ask; the feed has VOD.DFB above its
                // open level of 70.10 and FTSE.DFB below the 8300 it was sold at, so both gain.
                Assert.True(longVod.Bid < longVod.Ask);
                // The side's price is multiplied by ScaleFactor before any profit is taken from
                // it.
                Assert.Equal(longVod.Bid * longVod.ScaleFactor, longVod.CurrentPrice);
                Assert.Equal(shortFtse.Ask * shortFtse.ScaleFactor, shortFtse.CurrentPrice);
                // Profit is the move in the position's favour times its size. The long opened 10
                // at 70.10, so a current price of 70.30 gives (70.30 - 70.10) x 10 = 2.00. The
                // short sold 2 at 8300, so 8290 gives (8300 - 8290) x 2 = 20.
                Assert.Equal((longVod.CurrentPrice - 70.10m) * 10, longVod.ProfitLoss);
                Assert.Equal((8300.0m - shortFtse.CurrentPrice) * 2, shortFtse.ProfitLoss);
                Assert.True(longVod.ProfitLoss > 0 && shortFtse.ProfitLoss > 0);
                // VOD.DFB's base currency is GBP, as the binding test shows, so the base-currency
                // figure equals the profit itself.
                Assert.Equal(longVod.ProfitLoss, longVod.BaseCurrencyProfitLoss);
            }
            finally
            {
                _controller.Unsubscribe(open);
            }
        }

        [Fact]
        public void DepositsComeFromTheTieredMarginsOrTheRiskToTheStop()
        {
            var open = NewList();
            try
            {
                _controller.BindToOpenPositions(open, "ABC12");
                LogonFixture.WaitFor(() => open.Count == 2);
                // 3 FTSE.DFB bought at 8300 with a guaranteed stop (transaction type 3) at 8250.
                _logon.Positions.Push("ABC12", "<Op A10=\"DIAAAAFTSDFB09\" A11=\"14-Dec-26\" A8=\"09:00\" A13=\"+\" A17=\"FTSE.DFB\" A20=\"1\" A27=\"8300.0\" A28=\"3\" A29=\"GBP\" A42=\"8250.0\" A43=\"3\" A57=\"A\" />");
                LogonFixture.WaitFor(() => open.Count == 3);
                // Keyed by deal, so each of the three positions can be picked out.
                var positions = open.ToList().ToDictionary(r => r.PrimaryKey, r => (OpenPositionDefinition)r.BaseElement);
                var vod = positions["DIAAAAVODDFB01"];
                var ftse = positions["DIAAAAFTSDFB02"];
                var guaranteed = positions["DIAAAAFTSDFB09"];

                // A deposit is worked out when a price moves once the account's margins are in.
                LogonFixture.WaitFor(() =>
                {
                    // Ticking inside the condition keeps prices moving until every deposit has
                    // left decimal.MaxValue, however late the margins land.
                    _logon.Prices.Feed.Tick();
                    return positions.Values.All(p => p.Deposit != decimal.MaxValue);
                });

                // FTSE.DFB has one band of 400 points a contract: 2 x 400.
                Assert.Equal(800m, ftse.Deposit);
                // A guaranteed stop risks no more than the distance to it: 3 x 50.
                Assert.Equal(150m, guaranteed.Deposit);
                // VOD.DFB's stop is not guaranteed: the risk to it (10 x 2.10) plus a slippage of 10%
                // of the price, under its tiered deposit (5 at 10% and 5 at 20% of the price).
                LogonFixture.WaitFor(() => vod.Deposit == 21m + 10 * vod.CurrentPrice * 0.10m);
                // Ten times price times 0.10 is exactly the price, so the deposit is 21 + price.
                // At a price of 70 that is 91, against a tiered deposit of 5 x 7 + 5 x 14 = 105.
                Assert.Equal(21m + vod.CurrentPrice, vod.Deposit);
                // The tiered deposit is 0.5 + 1.0 = 1.5 times the price, so this checks that the
                // smaller, stop-based figure is the one taken.
                Assert.True(vod.Deposit < 1.5m * vod.CurrentPrice);
            }
            finally
            {
                _controller.Unsubscribe(open);
                // Removes the guaranteed-stop deal so that ABC12 goes back to its two deals.
                _logon.Positions.Delete("ABC12", "DIAAAAFTSDFB09");
            }
        }

        [Fact]
        public void AnAccountNotTheUsersEndsTheSessionInError()
        {
            var open = NewList();
            try
            {
                // XYZ90 is not one of the logged-on user's accounts, so the session goes to Error
                // and nothing reaches the list.
                _controller.BindToOpenPositions(open, "XYZ90");
                LogonFixture.WaitFor(() => _controller.Status == PositionControllerStatus.Error);
                Assert.Empty(open);
            }
            finally
            {
                _controller.Unsubscribe(open);
            }
            // The session in error goes with its last list.
            Assert.NotEqual(PositionControllerStatus.Error, _controller.Status);
        }

        [Fact]
        public void ARestartOfThePositionKeeperReloadsEverySession()
        {
            var open = NewList();
            int resets = 0, removed = 0;
            open.OnAdaptedItemRemoved += row => removed++;
            // OnPosKeeperReset is assigned, not added to, so it is cleared in finally to keep
            // later tests from counting into this local.
            _controller.OnPosKeeperReset = (sender, e) => resets++;
            try
            {
                _controller.BindToOpenPositions(open, "SHR56");
                // Both bindings fill the same list. SHR56 yields one row in all, a
                // PortfolioDefinition.
                _controller.BindToPhysicalHoldings(open, "SHR56");
                LogonFixture.WaitFor(() => open.Count == 1 && _controller.Status == PositionControllerStatus.Streaming);

                // Restarting the stub position keeper makes the controller report one reset and
                // remove the row it held before the account loads again.
                _logon.Positions.Restart();
                LogonFixture.WaitFor(() => resets == 1 && removed == 1);
                // The list fills back to one row and the controller streams again, with no new
                // binding from the test.
                LogonFixture.WaitFor(() => open.Count == 1 && _controller.Status == PositionControllerStatus.Streaming);
                Assert.IsType<PortfolioDefinition>(open[0].BaseElement);
            }
            finally
            {
                _controller.OnPosKeeperReset = null;
                _controller.Unsubscribe(open);
            }
        }

        [Fact]
        public void AClosedPositionLeavesTheStoreOnceFilled()
        {
            var open = NewList();
            try
            {
                // Pushed before binding, so the TSCO deal arrives with the download and the list
                // starts at 3.
                _logon.Positions.Push("ABC12", "<Op A10=\"DIAAAATSCO0010\" A11=\"14-Dec-26\" A8=\"09:00\" A13=\"+\" A17=\"TSCO\" A20=\"1\" A27=\"298.00\" A28=\"200\" A29=\"GBX\" A43=\"1\" A57=\"S\" />");
                _controller.BindToOpenPositions(open, "ABC12");
                LogonFixture.WaitFor(() => open.Count == 3);
                var tsco = (OpenPositionDefinition)open.ToList().Single(r => r.PrimaryKey == "DIAAAATSCO0010").BaseElement;

                // A part closed leaves the rest open; closing that takes the position away.
                var part = (L2ClosePosition)L2OrderManager.Instance.CloseOrder(tsco);
                // Closes 50 of the 200, which leaves 150 open.
                part.VolToUse = 50;
                // The store answers by changing the entry rather than replacing it, so the same
                // tsco object comes to show 150.
                part.PlaceOrderWithOptionalOrderId();
                LogonFixture.WaitFor(() => tsco.Quantity == "150");
                Assert.Equal(3, open.Count);

                // A close with no volume set takes the rest of the position, and the row leaves
                // the list.
                L2OrderManager.Instance.CloseOrder(tsco).PlaceOrderWithOptionalOrderId();
                LogonFixture.WaitFor(() => open.Count == 2);
                Assert.Equal(new[] { "DIAAAAFTSDFB02", "DIAAAAVODDFB01" }, Deals(open));
            }
            finally
            {
                _controller.Unsubscribe(open);
            }
        }

        [Fact]
        public void CloseAndDeleteOrdersTakeTheOppositeSideOfThePositionAndADeleteTakesItAway()
        {
            var open = NewList();
            try
            {
                _controller.BindToOpenPositions(open, "ABC12");
                // Differs from the long records in A13, which is "-" instead of "+". The test
                // treats it as a short of 2 FTSE.DFB, and the wait for 3 rows also covers the
                // download.
                _logon.Positions.Push("ABC12", "<Op A10=\"DIAAAAFTSDFB33\" A11=\"14-Dec-26\" A8=\"09:00\" A13=\"-\" A17=\"FTSE.DFB\" A20=\"1\" A27=\"8300.0\" A28=\"2\" A29=\"GBP\" A43=\"1\" A57=\"A\" />");
                LogonFixture.WaitFor(() => open.Count == 3);
                var positions = open.ToList().Select(r => (OpenPositionDefinition)r.BaseElement).ToList();
                var longVod = positions.Single(p => p.EPIC == "VOD.DFB");
                var shortFtse = positions.Single(p => p.PrimaryKey == "DIAAAAFTSDFB33");

                // Order builds the FIX text without sending it. Fields are split by SOH (\x0001),
                // so each Contains pins one whole tag=value field.
                string close = L2OrderManager.Instance.CloseOrder(longVod).Order;
                // In FIX, tag 54 is Side and 2 means sell, so closing a long sells it.
                Assert.Contains("\x000154=2\x0001", close);
                // Tags 37, 38 and 55 carry the deal as OrderID, the full size of 10 as OrderQty
                // and the EPIC as Symbol.
                Assert.Contains("\x000137=DIAAAAVODDFB01\x0001", close);
                Assert.Contains("\x000138=10\x0001", close);
                Assert.Contains("\x000155=VOD.DFB\x0001", close);
                // Closing the short buys, so the side is 1.
                Assert.Contains("\x000154=1\x0001", L2OrderManager.Instance.CloseOrder(shortFtse).Order);

                // A delete also trades against the position, so it is a buy for the short too. Its
                // reason goes in tag 58, the FIX Text field.
                var delete = (L2DeletePosition)L2OrderManager.Instance.DeleteOrder(shortFtse);
                delete.Reason = "Booked in error";
                string deleteText = delete.Order;
                Assert.Contains("\x000158=Booked in error\x0001", deleteText);
                Assert.Contains("\x000154=1\x0001", deleteText);
                Assert.Contains("\x000137=DIAAAAFTSDFB33\x0001", deleteText);

                // The cap check for a batch of deletes is a separate message, with one NoOrders
                // group entry per delete that holds the deal and its side.
                FixMessage capCheck = new DeletePositionCapCheckMessageBuilder(new List<IL2Position> { delete }).GetMessage();
                Assert.Equal(CapCheckConstants.MESSAGETYPE_CAPCHECK, capCheck.Get(FixTag.MsgType));
                Assert.True(capCheck.TryGetComplexEntry(FixTag.NoOrders, out FixComplexEntry orders));
                Assert.Equal("DIAAAAFTSDFB33", orders.Entries.Single().Get(FixTag.OrderID));
                Assert.Equal("1", orders.Entries.Single().Get(FixTag.Side));

                // Sending the delete removes the deal from the list, which leaves the two seed
                // deals.
                delete.PlaceOrderWithOptionalOrderId();
                LogonFixture.WaitFor(() => open.Count == 2);
                Assert.Equal(new[] { "DIAAAAFTSDFB02", "DIAAAAVODDFB01" }, Deals(open));
            }
            finally
            {
                _controller.Unsubscribe(open);
                // Deleted again in case the test failed before its own delete went through.
                _logon.Positions.Delete("ABC12", "DIAAAAFTSDFB33");
            }
        }

        /// <summary>
        /// A long VOD.DFB like the data's, under another deal id, for a test to change.
        /// </summary>
        private static string VodRecord(string dealId) =>
            "<Op A10=\"" + dealId + "\" A11=\"12-Nov-26\" A8=\"09:41\" A13=\"+\" A17=\"VOD.DFB\" A20=\"1\" A27=\"70.10\" A28=\"10\" A29=\"GBP\" A42=\"68.00\" A45=\"76.00\" A43=\"1\" A57=\"A\" />";

        [Fact]
        public void ASplitCarriesTheAccountsSiteTypeAndReplacesThePositionWithItsSplits()
        {
            var open = NewList();
            try
            {
                _controller.BindToOpenPositions(open, "ABC12");
                LogonFixture.WaitFor(() => open.Count == 2);
                // A fresh copy of the long is split, so the seed VOD deal stays untouched.
                _logon.Positions.Push("ABC12", VodRecord("DIAAAAVODDFB31"));
                LogonFixture.WaitFor(() => open.Count == 3);
                var longVod = (OpenPositionDefinition)open.ToList().Single(r => r.PrimaryKey == "DIAAAAVODDFB31").BaseElement;

                // The returned order is cast to L2Order_Split so its splits can be set.
                var split = (L2Order_Split)SplitOrderManager.GetInstance(false).SplitOrder(longVod);
                // Two splits of 6 and 4 that add up to the position's 10. Their limits are 76.00
                // and 78.00, and their stops are 68.00 on the first and 0 on the second.
                split.BetSplits = new List<BetSplit> { new BetSplit("76.00", null, "N", "68.00", null, "6", null), new BetSplit("78.00", null, "N", "0", null, "4", null) };
                var sent = new FixMessage(split.Order);

                // In FIX, D is the new-order message type. Side 1 is buy, the long's own side,
                // unlike a close.
                Assert.Equal("D", sent.Get(FixTag.MsgType));
                Assert.Equal("DIAAAAVODDFB31", sent.Get(FixTag.OrderID));
                Assert.Equal("1", sent.Get(FixTag.Side));
                Assert.Equal("10", sent.Get(FixTag.OrderQty));
                // The site type comes with the account ABC12, as the test's name has it.
                Assert.Equal("B", sent.Get(FixTag.TwxAccountSiteType));
                Assert.True(sent.TryGetComplexEntry(FixTag.BetSplits, out FixComplexEntry splits));
                // BetSplits is a repeating group, and its entries are cast so that tags can be
                // read from each one.
                var entries = splits.Entries.Cast<FixSimpleEntrySortedDictionary>().ToList();
                Assert.Equal(new[] { "6", "4" }, entries.Select(e => e.Get(FixTag.BetSplitSize)));
                Assert.Equal(new[] { "76.00", "78.00" }, entries.Select(e => e.Get(FixTag.BetSplitLimitLevel)));
                // A split's stop goes only when it is above 0; each split takes its own order id.
                Assert.Equal(new[] { "68.00", null }, entries.Select(e => e.Get(FixTag.BetSplitStopLevel)));
                // Two distinct ids across two entries, so no split reuses another's id.
                Assert.Equal(2, entries.Select(e => e.Get(FixTag.BetSplitClientOrderId)).Distinct().Count());

                // Placing the split replaces the deal with one deal per split: 3 rows, less the
                // split deal, plus 2, gives 4.
                split.PlaceOrderWithOptionalOrderId();
                LogonFixture.WaitFor(() => open.Count == 4);
                // Leaves out the seed VOD deal, so only the two split deals remain.
                var vods = open.ToList().Select(r => (OpenPositionDefinition)r.BaseElement).Where(p => p.EPIC == "VOD.DFB" && p.PrimaryKey != "DIAAAAVODDFB01").ToList();
                // Each item reads size, limit and stop. The split sent with a stop of 0 has none,
                // hence the trailing space in "4 78.00 ".
                Assert.Equal(new[] { "4 78.00 ", "6 76.00 68.00" }, vods.Select(p => p.Quantity + " " + p.LimitPrice + " " + p.StopPrice).OrderBy(t => t));
            }
            finally
            {
                // Deletes every deal beyond the seed two, whether or not the split went through.
                // The split deal's key is added because the split may not have replaced it.
                foreach (string dealId in Deals(open).Concat(new[] { "DIAAAAVODDFB31" }).Where(d => d != "DIAAAAVODDFB01" && d != "DIAAAAFTSDFB02"))
                    _logon.Positions.Delete("ABC12", dealId);
                _controller.Unsubscribe(open);
            }
        }

        [Fact]
        public void ASplitNotAddingUpToThePositionOrAChangeToADealNotHeldIsRejected()
        {
            var open = NewList();
            // Replies come in on another thread, so a concurrent queue collects them for the test
            // thread to search.
            var replies = new ConcurrentQueue<FixMessage>();
            GeneralFunctionLibrary.Delegates.SingleParamDelegate<FixMessage> handler = replies.Enqueue;
            // Subscribed before any order is sent, so no reply is missed. It is removed in finally
            // because the order manager is process-wide.
            L2OrderManager.Instance.OnBusinessEvent += handler;
            // Waits for the reply whose ClOrdID matches the id the placing call returned, then
            // gives its OrdStatus and Text as one string. In FIX, status 8 is Rejected.
            string Refusal(string id)
            {
                LogonFixture.WaitFor(() => replies.Any(r => r.Get(FixTag.ClOrdID) == id));
                FixMessage reply = replies.First(r => r.Get(FixTag.ClOrdID) == id);
                return reply.Get(FixTag.OrdStatus) + " " + reply.Get(FixTag.Text);
            }
            try
            {
                _controller.BindToOpenPositions(open, "ABC12");
                _logon.Positions.Push("ABC12", VodRecord("DIAAAAVODDFB34"));
                LogonFixture.WaitFor(() => open.Count == 3);
                var longVod = (OpenPositionDefinition)open.ToList().Single(r => r.PrimaryKey == "DIAAAAVODDFB34").BaseElement;

                var split = (L2Order_Split)SplitOrderManager.GetInstance(false).SplitOrder(longVod);
                // Sizes of 4 + 4 = 8 against the position's 10, so the split is refused and the
                // text gives both figures.
                split.BetSplits = new List<BetSplit> { new BetSplit("76.00", null, "N", "0", null, "4", null), new BetSplit("78.00", null, "N", "0", null, "4", null) };
                Assert.Equal("8 Split sizes do not add up to the position's size of 10", Refusal(split.PlaceOrderWithOptionalOrderId()));
                // The refused split leaves the position at its full size.
                Assert.Equal("10", longVod.Quantity);

                // Once the deal is gone, an amend of it names a deal the trade server does not hold.
                Assert.True(_logon.Positions.Delete("ABC12", "DIAAAAVODDFB34"));
                LogonFixture.WaitFor(() => open.Count == 2);
                // longVod is the object held from before the delete, which is what lets the amend
                // name a deal the server no longer holds.
                var amend = (L2AmendOpenPosition)L2OrderManager.Instance.AmendOrder(longVod);
                amend.StopLevel = "69.00";
                Assert.Equal("8 Unknown deal DIAAAAVODDFB34", Refusal(amend.PlaceOrderWithOptionalOrderId()));
            }
            finally
            {
                L2OrderManager.Instance.OnBusinessEvent -= handler;
                // The same cleanup as in the split test, which takes away the pushed deal if it is
                // still there.
                foreach (string dealId in Deals(open).Concat(new[] { "DIAAAAVODDFB34" }).Where(d => d != "DIAAAAVODDFB01" && d != "DIAAAAFTSDFB02"))
                    _logon.Positions.Delete("ABC12", dealId);
                _controller.Unsubscribe(open);
            }
        }

        [Fact]
        public void AnAmendSendsTheNewStopAndFlagsARemovedLimit()
        {
            var open = NewList();
            try
            {
                _controller.BindToOpenPositions(open, "ABC12");
                LogonFixture.WaitFor(() => open.Count == 2);
                _logon.Positions.Push("ABC12", VodRecord("DIAAAAVODDFB32"));
                LogonFixture.WaitFor(() => open.Count == 3);
                var longVod = (OpenPositionDefinition)open.ToList().Single(r => r.PrimaryKey == "DIAAAAVODDFB32").BaseElement;

                var amend = (L2AmendOpenPosition)L2OrderManager.Instance.AmendOrder(longVod);
                amend.StopLevel = "69.00";
                // An empty limit asks for the limit to be taken off.
                amend.LimitLevel = string.Empty;
                // Building the text does not send it; the text is checked first and the order is
                // placed afterwards.
                string text = amend.Order;

                // The amend keeps the deal's key and the long's side, 1.
                Assert.Contains("\x000137=DIAAAAVODDFB32\x0001", text);
                Assert.Contains("\x000154=1\x0001", text);
                // The new stop travels in 20045, and the flags in 20052 and 20051 are pinned as N
                // and Y.
                Assert.Contains("20045=69.00\x0001", text);
                Assert.Contains("20052=N\x0001", text);
                Assert.Contains("20051=Y\x0001", text);

                amend.PlaceOrderWithOptionalOrderId();
                // The record's fields change one by one: the stop, then the limit.
                LogonFixture.WaitFor(() => longVod.StopPrice == "69.00" && string.IsNullOrEmpty(longVod.LimitPrice));
            }
            finally
            {
                _controller.Unsubscribe(open);
                _logon.Positions.Delete("ABC12", "DIAAAAVODDFB32");
            }
        }

        [Fact]
        public void BookCostAmendIsConfirmedAndBroadcast()
        {
            var results = new List<string>();
            var broadcasts = new List<string>();
            // The requester reports the outcome on one event and the new book cost on another, and
            // each is collected for the assertions.
            AmendPortfolioRequester.Instance.UpdateStatusEvent += results.Add;
            AmendPortfolioRequester.Instance.BroadcastUpdateEvent += (account, bookCost) => broadcasts.Add(account + " " + bookCost);

            // Changes the book cost of the SHR56 holding from 7000.00 to 7100.00, for a size of
            // 10000.
            AmendPortfolioRequester.Instance.AmendPortfolio(new BookCostUpdate
            {
                Account = "SHR56", DealId = "DIAAAAVODHLD06", Size = "10000", PreviousBookCost = "7000.00", NewBookCost = "7100.00"
            });
            // Exactly one of each is awaited, so a second result or broadcast would keep the wait
            // from ending.
            LogonFixture.WaitFor(() => results.Count == 1 && broadcasts.Count == 1);

            Assert.Equal("Success", results[0]);
            // The broadcast pairs the account with the new cost, not the old one.
            Assert.Equal("SHR56 7100.00", broadcasts[0]);
        }

        [Fact]
        public void RollInstructionsReachThePositionKeeper()
        {
            // Counted first because the stub keeps the instructions it received in earlier tests.
            int before = _logon.Positions.RollInstructions.Count;
            var instruction = new PositionRollInstructions { accountId = "CFD34", dealId = "DIAAAABARC0004" };

            // The call returns 1 for this single instruction.
            Assert.Equal(1, AutorollMessaging.SendAutoRollInstructions(new List<PositionRollInstructions> { instruction }, true));
            LogonFixture.WaitFor(() => _logon.Positions.RollInstructions.Count == before + 1);
            // The stub keeps each instruction as text, and the last one must name the deal that
            // was sent.
            Assert.Contains("DIAAAABARC0004", _logon.Positions.RollInstructions.Last());
        }

        [Fact]
        public void RecordsMapTheirTagsAndTakeTheClassOfTheirOperation()
        {
            // Deserialises one account page straight from XML, with no server. The three Op
            // records land in OpenPositions and the Wk record in WorkingOrders.
            var page = (PosKeeperAccountBinding)new XmlSerializer(typeof(PosKeeperAccountBinding)).Deserialize(new StringReader(
                "<Pos A1=\"SHR56\" A2=\"GBP\" remain=\"0\"><Op A10=\"D1\" A17=\"VOD\" A13=\"+\" A79=\"7000\" /><Op A10=\"D2\" A17=\"BARC\" A99=\"x\" />" +
                "<Op A0=\"1\" A10=\"D3\" /><Wk A10=\"D4\" A17=\"TSCO\" /></Pos>"));

            // The first record carries A79. Though it is handled as an open position, the factory
            // makes a PortfolioDefinition of it.
            PosKeeperEntry holding = page.OpenPositions[0];
            // The factory reads PosKeeperOperation, so each entry is given an operation before it
            // is classed.
            foreach (var entry in page.OpenPositions)
                entry.PosKeeperOperation = PosKeeperConstants.OPENPOSITION;
            page.WorkingOrders[0].PosKeeperOperation = PosKeeperConstants.WORKINGORDER;
            Type Class(PosKeeperEntry e) => PositionClassFactory.GetPosition(e, UserManager.Instance, ScaleFactorService.Instance).GetType();

            Assert.Equal(typeof(PortfolioDefinition), Class(holding));
            // The unknown attribute A99 does not stop the record from being read as an open
            // position.
            Assert.Equal(typeof(OpenPositionDefinition), Class(page.OpenPositions[1]));
            // The record with A0="1" still reads as DELETE after the loop set OPENPOSITION, and
            // the factory classes a delete as a bare PosKeeperEntry.
            Assert.Equal(PosKeeperConstants.DELETE, page.OpenPositions[2].PosKeeperOperation);
            Assert.Equal(typeof(PosKeeperEntry), Class(page.OpenPositions[2]));
            Assert.Equal(typeof(WorkingOrderDefinition), Class(page.WorkingOrders[0]));
            // An entry with no operation or data is refused with a plain Exception, and xUnit's
            // Assert.Throws needs that exact type.
            Assert.Throws<Exception>(() => Class(new PosKeeperEntry()));
        }
    }
}
