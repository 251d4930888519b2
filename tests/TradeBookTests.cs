/*
 * Checks the trade book singleton after logon: today's orders in its DataSet, trades fetched on
 * request, live fills from the fixture's trade server, row filters built from condition objects,
 * the trade pad's per-price sums, paged history with cancellation, and price updates. Every read
 * of the Orders table locks it, because the book changes rows on whatever thread delivers the
 * data. The constructor subscribes to the download event only when it is also the one starting the
 * book. Events feed queues that tests wait on with LogonFixture.WaitFor or
 * BlockingCollection.TryTake with a ten-second timeout.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CALRIRIX.Business.TradeBook;
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.Business.TradebookHistory;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using Xunit;

namespace CALRIRIX.Business.Tests
{
    [Collection("Logon")]
    public class TradeBookTests
    {
        /// <summary>
        /// Static because the download event fires once, during the constructor of the instance
        /// that starts the book, while every later test instance still needs to read its token.
        /// </summary>
        private static readonly ConcurrentQueue<string> Downloads = new ConcurrentQueue<string>();
        private readonly LogonFixture _logon;
        private readonly TradeBook.TradeBook _book = TradeBook.TradeBook.Instance;

        public TradeBookTests(LogonFixture logon)
        {
            _logon = logon;
            logon.EnsureLoggedOn();
            // As the host: the instruments are in before the trade book starts.
            LogonFixture.EnsureInstruments();
            if (!_book.IsTodayDataReady)
            {
                // As the host: listen, then start the book (no control: the data set changes on the caller's thread).
                _book.OrdersDownloadCompleted += (s, e) => Downloads.Enqueue(e.Token);
                _book.Start(null);
            }
            LogonFixture.WaitFor(() => _book.IsTodayDataReady);
        }

        /// <summary>
        /// FindByClientOrderId gives null for an id not in the book, and the tests rely on that to
        /// assert an order's absence.
        /// </summary>
        private TradeBookDataSet.OrdersRow Row(string clientOrderId)
        {
            lock (_book.DataSet.Orders)
                return _book.DataSet.Orders.FindByClientOrderId(clientOrderId);
        }

        /// <summary>
        /// The condition's SQL becomes the DataView's RowFilter, and the matching ids are sorted so
        /// assertions do not depend on row order.
        /// </summary>
        private string[] Filter(ConditionBase condition)
        {
            lock (_book.DataSet.Orders)
                return new DataView(_book.DataSet.Orders) { RowFilter = condition.ToSQL() }.Cast<DataRowView>()
                    .Select(r => (string)r["ClientOrderId"]).OrderBy(id => id).ToArray();
        }

        [Fact]
        public void TodaysOrdersDownloadIntoTheDataSet()
        {
            Assert.Contains("TODAY", Downloads);
            var filled = Row("JS7-1002");
            // Cells hold the raw column values: the status code as a string, the side as text and
            // the filled size as a decimal.
            Assert.Equal("2", filled[TradeBookDataSet.OrdersDataTable.EColumns.inv_Status]);
            Assert.Equal("SELL", filled[TradeBookDataSet.OrdersDataTable.EColumns.v_Buy_Sell]);
            Assert.Equal(500m, filled[TradeBookDataSet.OrdersDataTable.EColumns.inv_Size_filled]);
            Assert.Equal("CFD34", filled[TradeBookDataSet.OrdersDataTable.EColumns.v_Accounts]);
            Assert.NotNull(Row("JS7-1006"));
            // Another user's order and yesterday's are not today's book.
            Assert.Null(Row("AK2-2001"));
            Assert.Null(Row("JS7-0902"));
        }

        [Fact]
        public void AnOrdersTradesArriveOnRequest()
        {
            var done = new ConcurrentQueue<string>();
            // The handler is removed in the finally block, so later tests do not keep collecting
            // into a queue that no one reads.
            EventHandler<TradesDownloadCompletedEventArgs> handler = (s, e) => done.Enqueue(e.ClientOrderID);
            _book.TradesDownloadCompleted += handler;
            try
            {
                _book.RequestTrades("JS7-1002");
                _book.RequestTrades("JS7-1004");
                // Both completions are awaited together, since they may arrive in either order.
                LogonFixture.WaitFor(() => done.Contains("JS7-1002") && done.Contains("JS7-1004"));
            }
            finally
            {
                _book.TradesDownloadCompleted -= handler;
            }

            var trades = _book.Repository.GetExecutions("JS7-1002").OrderBy(e => e.ExecutionId).ToList();
            Assert.Equal(new[] { "E1002-1", "E1002-2" }, trades.Select(e => e.ExecutionId));
            // The two executions, 300 and 200, add up to the 500 filled that
            // TodaysOrdersDownloadIntoTheDataSet reads for the same order.
            Assert.Equal(new[] { 300d, 200d }, trades.Select(e => e.Size));
            Assert.All(trades, e => Assert.Equal(180.25m, e.Price));
            Assert.Equal(new[] { DateTime.Today.Add(new TimeSpan(8, 5, 41)), DateTime.Today.Add(new TimeSpan(8, 5, 43)) }, trades.Select(e => e.ExecutionDateTime));
            Assert.All(trades, e => Assert.Equal("CFD34", e.Account));
            // An order of the book without trades has none.
            Assert.Empty(_book.Repository.GetExecutions("JS7-1004"));
        }

        [Fact]
        public void LiveExecutionReportsMoveAnOrdersStatus()
        {
            var updates = new ConcurrentQueue<string>();
            GeneralFunctionLibrary.Delegates.SingleParamDelegate<OrderUpdate> handler = u =>
            {
                // Only updates for JS7-1007 are recorded, as status and size left, so other
                // orders' updates cannot shift the expected sequence.
                if (u.Order.ClientOrderId == "JS7-1007")
                    updates.Enqueue(u.Order.StatusCode + " " + u.Order.SizeLeft);
            };
            _book.Repository.OrderUpdateEvent += handler;
            // Counts only child orders whose status is "0" or "1"; passing null counts children in
            // any status.
            Predicate<string> working = status => status == "0" || status == "1";
            try
            {
                // Before any fill, the working children of JS7-1005 come to 300.
                Assert.Equal(300, _book.Repository.GetCumulativeChildOrderSize("JS7-1005", working));
                // Every user's fills are broadcast: another user's does not come into the book.
                Assert.True(_logon.Trades.Fill("AK2-2001", 10));
                Assert.True(_logon.Trades.Fill("JS7-1007", 100));
                // A fill of 100 gives one update, "1 200", so 200 of the 300 remain.
                LogonFixture.WaitFor(() => updates.Count == 1);
                Assert.Null(Row("AK2-2001"));
                Assert.Equal(1, Filter(new ANDCondition { Conditions = { new SymbolCondition(SelectionType.Custom, "IBM"), new StatusCondition(SelectionType.Custom, OrderStatusName.STATUS_PARTIALLY_FILLED) } }).Count(id => id == "JS7-1007"));

                // The fill of 500 leaves the order with 300 filled and 0 left, as the checks after
                // the finally block confirm, and a further fill of 1 is refused.
                Assert.True(_logon.Trades.Fill("JS7-1007", 500));
                LogonFixture.WaitFor(() => updates.Count == 2);
                Assert.False(_logon.Trades.Fill("JS7-1007", 1));
            }
            finally
            {
                _book.Repository.OrderUpdateEvent -= handler;
            }
            Assert.Equal(new[] { "1 200", "2 0" }, updates.ToArray());
            Assert.Equal(300m, Row("JS7-1007")[TradeBookDataSet.OrdersDataTable.EColumns.inv_Size_filled]);
            // The replaced child is still its parent's, once: no size is working any more.
            Assert.Equal(0, _book.Repository.GetCumulativeChildOrderSize("JS7-1005", working));
            // Across all statuses the children of JS7-1005 total 700, while JS7-1007 has none of
            // its own.
            Assert.Equal(700, _book.Repository.GetCumulativeChildOrderSize("JS7-1005", null));
            Assert.Equal(0, _book.Repository.GetCumulativeChildOrderSize("JS7-1007", null));
        }

        [Fact]
        public void FilterSelectsTheOrdersOfASymbolInAStatus()
        {
            var filter = new ANDCondition { Conditions = { new SymbolCondition(SelectionType.Custom, "VOD"), new StatusCondition(SelectionType.Custom, OrderStatusName.STATUS_NEW) } };

            // Each condition is bracketed as column and quoted value, and the brackets are joined
            // with AND.
            Assert.Equal("([v_Symbol]='VOD') AND ([inv_Status]='0')", filter.ToSQL());
            Assert.Equal(new[] { "JS7-1001", "JS7-1008" }, Filter(filter));
        }

        [Fact]
        public void ConditionsFilterOnTheirColumns()
        {
            var either = new ORCondition { Conditions = { new SymbolCondition(SelectionType.Custom, "BARC"), new SymbolCondition(SelectionType.Custom, "IBM") } };
            Assert.Equal(new[] { "JS7-1002", "JS7-1005", "JS7-1006", "JS7-1007" }, Filter(either));
            Assert.Equal(new[] { "JS7-1002", "JS7-1003" }, Filter(new DirectionCondition(SelectionType.Custom, "SELL")));
            Assert.Equal(new[] { "JS7-1003" }, Filter(new SizeCondition(">1000")));
            Assert.Equal(new[] { "JS7-1002" }, Filter(new ANDCondition { Conditions = { new PriceCondition(">150"), new CurrencyCondition(SelectionType.Custom, "GBP"), new DirectionCondition(SelectionType.Custom, "SELL") } }));
            // SelectionType.None selects no rows, even though a symbol is given.
            Assert.Empty(Filter(new SymbolCondition(SelectionType.None, "VOD")));

            // An order with no touch price or no price of its own is N/A: double.MaxValue from the touch.
            string[] unpriced;
            lock (_book.DataSet.Orders)
                unpriced = _book.DataSet.Orders.Rows.Cast<DataRow>().Where(r => (double)r["inv_Ticks_Delta"] == double.MaxValue)
                    .Select(r => (string)r["ClientOrderId"]).OrderBy(id => id).ToArray();
            // Without at least one unpriced row the comparison below would pass on two empty
            // arrays.
            Assert.NotEmpty(unpriced);
            Assert.Equal(unpriced, Filter(new TickDeltaCondition(SelectionType.Custom, TickDeltaCondition.TICKS_NA)));
        }

        [Fact]
        public void TradePadSumsASidesPublicOrdersPerPrice()
        {
            var pad = new DMATradePad(TradeDirection.Buy) { Symbol = "VOD" };
            try
            {
                // The pad sums the buy side's public orders per price: here one level, 1500 at
                // 101.5, and a price with no orders gives 0.
                Assert.Equal(new Dictionary<decimal, decimal> { { 101.5m, 1500m } }, pad.PublicOrders);
                Assert.Equal(0m, pad.PublicSize(103m));
            }
            finally
            {
                // The pad is disposed in the finally block even when an assertion fails.
                pad.Dispose();
            }
        }

        [Fact]
        public void HistoryComesInPagesAndAnOrderCanBeCancelled()
        {
            var model = new TradebookHistoryModel();
            var pages = new BlockingCollection<HistoryResultsArgs>();
            var cancels = new BlockingCollection<CancelResponseArgs>();
            model.NewResultsEvent += (s, e) => pages.Add(e);
            model.NextPageEvent += (s, e) => pages.Add(e);
            model.CancelOrderResponseEvent += (s, e) => cancels.Add(e);

            // The range runs from five days back to one tick before today's midnight, so today's
            // orders stay out of the history.
            model.RequestHistory(DateTime.Today.AddDays(-5), DateTime.Today.AddTicks(-1), null, null, null, null, null, null, null);
            Assert.True(pages.TryTake(out var first, 10000));
            Assert.True(first.MorePages);
            // The first page holds three orders, newest first, and MorePages asks for a
            // RequestNextPage call, which answers through NextPageEvent.
            Assert.Equal(new[] { "JS7-0905", "JS7-0904", "JS7-0903" }, first.Results.Orders.Select(o => o.ClientOrderId));
            // A finished order's type literal names its type.
            Assert.Equal("RSP", first.Results.Orders[0].Type);

            model.RequestNextPage();
            Assert.True(pages.TryTake(out var second, 10000));
            Assert.False(second.MorePages);
            Assert.Equal(new[] { "JS7-0901", "JS7-0902" }, second.Results.Orders.Select(o => o.ClientOrderId));
            var filled = second.Results.Orders[0];
            // SizeTotal is the text form and SizeTotalValue the decimal, both 1000.
            Assert.Equal("1000", filled.SizeTotal);
            Assert.Equal(1000m, filled.SizeTotalValue);

            // Cancelling a working order from history succeeds and reports that order's server id,
            // while cancelling the filled one is refused with a reason.
            model.CancelOrder(first.Results.Orders.Single(o => o.ClientOrderId == "JS7-0903"));
            Assert.True(cancels.TryTake(out var cancelled, 10000));
            Assert.True(cancelled.Success);
            Assert.Equal("T0903", cancelled.OrderID);

            model.CancelOrder(filled);
            Assert.True(cancels.TryTake(out var refused, 10000));
            Assert.False(refused.Success);
            Assert.Equal("Order not working", refused.Reason);
        }

        /// <summary>
        /// Reads only the first page of an account-filtered history over the same five-day range.
        /// </summary>
        private static List<HistoryLine> History(params string[] accounts)
        {
            var model = new TradebookHistoryModel();
            var pages = new BlockingCollection<HistoryResultsArgs>();
            model.NewResultsEvent += (s, e) => pages.Add(e);
            model.RequestHistory(DateTime.Today.AddDays(-5), DateTime.Today.AddTicks(-1), accounts.ToList(), null, null, null, null, null, null);
            Assert.True(pages.TryTake(out var page, 10000));
            return page.Results.Orders.ToList();
        }

        [Fact]
        public void HistoryRowsCarryTheirOrdersDates()
        {
            Assert.Equal(new[] { "JS7-0904 " + DateTime.Today.AddDays(-3).AddHours(15).AddMinutes(20), "JS7-0902 " + DateTime.Today.AddDays(-1).AddHours(11).AddMinutes(30) },
                History("SHR56", "CFD34").Select(o => o.ClientOrderId + " " + o.OrderDateTime));
        }

        [Fact]
        public void HistoryAnswersOnlyTheUsersOwnAccounts()
        {
            // XYZ90 is akhan's (stubs/data/users.xml).
            Assert.Empty(History("XYZ90"));
            // An account the user does not own yields no rows alone, and when mixed with an owned
            // account only the owned account's orders come back.
            Assert.Equal(new[] { "JS7-0902" }, History("CFD34", "XYZ90").Select(o => o.ClientOrderId));
        }

        [Fact]
        public void PriceRepositoryPassesOnTouchPricesOnlyWhileEnabled()
        {
            // The using block disposes the repository even when an assertion fails.
            using (var prices = new PriceRepository())
            {
                var changed = new BlockingCollection<List<SymbolPrice>>();
                prices.SymbolPriceChanged += symbols => changed.Add(symbols);

                SymbolPrice vod = prices.AddInterest("VOD", "L");
                // Registering interest does not subscribe; the first change arrives only after
                // EnablePriceUpdates is set.
                Assert.False(vod.IsSubscribed);

                prices.EnablePriceUpdates = true;
                Assert.True(changed.TryTake(out List<SymbolPrice> update, 10000));
                Assert.Same(vod, update.Single());
                Assert.InRange(vod.BidPrice, 72.50m, 72.52m);
                // The bid must fall between 72.50 and 72.52, and the ask is always 0.06 above it.
                Assert.Equal(0.06m, vod.AskPrice - vod.BidPrice);
            }
        }
    }
}
