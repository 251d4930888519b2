/*
 * Drives real orders through the L2OrderManager singleton and checks the replies, order states,
 * trade-book entries and pre-trade checks they produce. The tests share the "Logon" collection
 * fixture, and the constructor runs before each test to make sure the session, the instruments and
 * the trade book are ready. Replies arrive on other threads, so the tests poll with
 * LogonFixture.WaitFor and collect events in concurrent collections. Business-event handlers are
 * removed in finally blocks so they don't pile up on the shared manager. Several tests cancel
 * their working orders at the end so later tests start with none left working.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using CALRIRIX.Business.OrderManager;
using CALRIRIX.Business.OrderManager.CommissionOverride;
using CALRIRIX.Business.OrderManager.Orders;
using CALRIRIX.Business.OrderManager.PriceDistanceRules;
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using Xunit;

namespace CALRIRIX.Business.Tests
{
    /// <summary>
    /// Orders through the order manager against the trade-server stand-in. Only buys of 1000 or
    /// less on TSCO, IBM.PA, IBM.SOR, FTSE.DFB and VOD.DFB, so the trade book's own tests (which
    /// filter the whole book) see none of them.
    /// </summary>
    [Collection("Logon")]
    public class OrderTests
    {
        private readonly L2OrderManager _orders;
        private readonly InstrumentDefinitionService _instruments;

        /// <summary>
        /// Logon comes first because the instruments and the trade book both need the session. The
        /// book is a shared instance, so it is started only if an earlier test hasn't done so, and
        /// then awaited until today's data is ready.
        /// </summary>
        public OrderTests(LogonFixture logon)
        {
            logon.EnsureLoggedOn();
            _instruments = LogonFixture.EnsureInstruments();
            // As the host: the trade book follows the orders' execution reports.
            var book = TradeBook.TradeBook.Instance;
            if (!book.IsTodayDataReady)
                book.Start(null);
            LogonFixture.WaitFor(() => book.IsTodayDataReady);
            _orders = L2OrderManager.Instance;
        }

        private InstrumentDefinitionClass Get(string symbol)
        {
            Assert.True(_instruments.GetInstrument(symbol, out InstrumentDefinitionClass instrument), symbol);
            return instrument;
        }

        /// <summary>
        /// A NaN limit means a market order. The cast to OrderType gives both branches of the
        /// conditional one type.
        /// </summary>
        private L2Order_Fix Buy(string symbol, decimal quantity, double limit = double.NaN)
        {
            var order = Assert.IsType<L2Order_Fix>(_orders.NewOrder(Get(symbol)));
            order.Side = new OrderSide(TradeDirection.Buy);
            order.Quantity = quantity;
            order.Type = double.IsNaN(limit) ? new OrderType_Market(Get(symbol)) : (OrderType)new OrderType_Limit(Get(symbol)) { LimitPrice = limit };
            return order;
        }

        /// <summary>
        /// Held reads the order's BaseOrder, whose fields the tests expect to follow the execution
        /// reports; it can be null before the first one.
        /// </summary>
        private static BaseOrder Held(L2Order order)
        {
            return (BaseOrder)order.BaseOrder;
        }

        /// <summary>
        /// NewOrder picks the order class from what it is given, an instrument kind or a request
        /// object; an unrecognised argument such as a plain string gives null.
        /// </summary>
        [Fact]
        public void TheTicketFactoryGivesEachInstrumentKindItsOrder()
        {
            Assert.IsType<L2Order_Fix>(_orders.NewOrder(Get("VOD")));
            Assert.IsType<L2Order_FX>(_orders.NewOrder(Get("EURUSD")));
            Assert.IsType<L2Order_OTC>(_orders.NewOrder(Get("FTSE.DFB")));
            Assert.IsType<L2Order_BetInput>(_orders.NewOrder(new BetInputOrderRequest((InstrumentDefinitionOTC)Get("FTSE.DFB"))));
            Assert.Null(_orders.NewOrder("no details"));

            Assert.True(_orders.OrderSupported(Get("VOD"), typeof(L2Order_Fix)));
            Assert.False(_orders.OrderSupported(Get("EURUSD"), typeof(L2Order_Fix)));
        }

        /// <summary>
        /// Both handlers must run. Interlocked is used because the event is raised off the test
        /// thread, and WaitFor covers the delay.
        /// </summary>
        [Fact]
        public void EveryHandlerHearsThatAnOrdersInstrumentChanged()
        {
            var order = Buy("TSCO", 10);
            int heard = 0;
            order.PopulateInstrument += () => System.Threading.Interlocked.Increment(ref heard);
            order.PopulateInstrument += () => System.Threading.Interlocked.Increment(ref heard);

            order.Instrument = Get("VOD");
            LogonFixture.WaitFor(() => heard == 2);
        }

        /// <summary>
        /// The handler is attached before placing the order so the acknowledgement can't be missed.
        /// The order's two replies are expected in turn: ExecType "0" (new), then "F" (fill).
        /// </summary>
        [Fact]
        public void AMarketOrderIsAcknowledgedThenFilledAtTheDataPrice()
        {
            var replies = new ConcurrentQueue<FixMessage>();
            GeneralFunctionLibrary.Delegates.SingleParamDelegate<FixMessage> handler = replies.Enqueue;
            _orders.OnBusinessEvent += handler;
            try
            {
                var order = Buy("TSCO", 100);
                string id = order.PlaceOrderWithOptionalOrderId();

                LogonFixture.WaitFor(() => order.GetStatusFromOrder() == EOrderState.ORDER_FILL);
                Assert.Equal(id, Held(order).ClientOrderId);
                Assert.Equal(100m, Held(order).SizeFilled);
                LogonFixture.WaitFor(() => replies.Count(r => r.Get(FixTag.ClOrdID) == id) == 2);
                var mine = replies.Where(r => r.Get(FixTag.ClOrdID) == id).ToList();
                Assert.Equal(new[] { "0", "F" }, mine.Select(r => r.Get(FixTag.ExecType)));
                // The ask of stubs/data/prices.xml; the order names its user.
                Assert.Equal("298.50", mine[1].Get(FixTag.LAST_PRICE));
                Assert.Equal("jsmith", mine[1].Get(FixTag.SenderCompID));
            }
            finally
            {
                _orders.OnBusinessEvent -= handler;
            }
        }

        /// <summary>
        /// A limit of 290 sits under the 298.50 ask, so the order only confirms. Amending it to 299
        /// crosses the ask, so the amended order fills at 298.50.
        /// </summary>
        [Fact]
        public void ALimitOrderWorksUntilAmendedThroughTheTouchThenAnotherIsCancelled()
        {
            var order = Buy("TSCO", 200, 290);
            order.PlaceOrderWithOptionalOrderId();
            LogonFixture.WaitFor(() => order.GetStatusFromOrder() == EOrderState.ORDER_CONFIRMED && Held(order).OrderId != null);
            Assert.Equal(0m, Held(order).SizeFilled);

            // The amend keeps the order's id: it is now at the ask, so it fills there.
            string id = Held(order).ClientOrderId;
            ((OrderType_Limit)order.Type).LimitPrice = 299;
            order.PlaceOrderWithOptionalOrderId();
            LogonFixture.WaitFor(() => order.GetStatusFromOrder() == EOrderState.ORDER_FILL);
            Assert.Equal(id, Held(order).ClientOrderId);
            Assert.Equal(298.50m, Held(order).AveragePrice);

            // A second order at 280 also stays working, so it can be cancelled. OrdStatus "4" is
            // FIX for cancelled.
            var other = Buy("TSCO", 50, 280);
            other.PlaceOrderWithOptionalOrderId();
            LogonFixture.WaitFor(() => other.GetStatusFromOrder() == EOrderState.ORDER_CONFIRMED && Held(other).OrderId != null);
            other.DeleteOrder();
            LogonFixture.WaitFor(() => Held(other).StatusCode == "4");
        }

        /// <summary>
        /// After the fill, both the amend and the cancel are expected to come back as MsgType "9"
        /// with the same text. The size stays 10 because the amend to 20 never takes effect.
        /// </summary>
        [Fact]
        public void AFilledOrderCanBeNeitherAmendedNorCancelled()
        {
            var replies = new ConcurrentQueue<FixMessage>();
            GeneralFunctionLibrary.Delegates.SingleParamDelegate<FixMessage> handler = replies.Enqueue;
            _orders.OnBusinessEvent += handler;
            try
            {
                var order = Buy("TSCO", 10);
                order.PlaceOrderWithOptionalOrderId();
                LogonFixture.WaitFor(() => order.GetStatusFromOrder() == EOrderState.ORDER_FILL);

                order.Quantity = 20;
                string amend = order.PlaceOrderWithOptionalOrderId();
                string cancel = order.DeleteOrder();

                foreach (string id in new[] { amend, cancel })
                {
                    LogonFixture.WaitFor(() => replies.Any(r => r.Get(FixTag.ClOrdID) == id));
                    var refused = replies.Single(r => r.Get(FixTag.ClOrdID) == id);
                    Assert.Equal("9", refused.Get(FixTag.MsgType));
                    Assert.Equal("Order not working", refused.Get(FixTag.Text));
                }
                Assert.Equal(10m, Held(order).SizeTotal);
            }
            finally
            {
                _orders.OnBusinessEvent -= handler;
            }
        }

        [Fact]
        public void AGoodTillDateOrderKeepsTheExpiryItsTicketSent()
        {
            var order = Buy("TSCO", 10, 280);
            // The expiry is three days ahead at 17:00, and it must come back unchanged in the
            // order's ExpirationTime.
            DateTime expiry = DateTime.Today.AddDays(3).AddHours(17);
            order.Type.TimeInForce = new TimeInForce_GTD { Date = expiry };
            order.PlaceOrderWithOptionalOrderId();

            // The null-conditional operator covers the time before the first report, when Held is
            // still null. The order is cancelled afterwards so it doesn't stay working.
            LogonFixture.WaitFor(() => Held(order)?.OrderId != null && Held(order).ExpirationTime == expiry);
            order.DeleteOrder();
            LogonFixture.WaitFor(() => Held(order).StatusCode == "4");
        }

        [Fact]
        public void AnOrderLargerThanTheTouchFillsInTwo()
        {
            // Every update records the filled size so far. A partial fill of 150 must be among
            // them, and 400 must be filled by the end.
            var sizes = new ConcurrentQueue<decimal>();
            var order = Buy("IBM.PA", 400);
            order.BaseOrderUpdateEvent += o => sizes.Enqueue(Held(o).SizeFilled);
            order.PlaceOrderWithOptionalOrderId();

            LogonFixture.WaitFor(() => order.GetStatusFromOrder() == EOrderState.ORDER_FILL);
            // 150 shown at the ask of stubs/data/prices.xml, then the rest.
            Assert.Contains(150m, sizes);
            Assert.Equal(400m, Held(order).SizeFilled);
        }

        [Fact]
        public void AnOrderForAnAccountThatDoesNotTradeTheVenueIsRejected()
        {
            // The master account ABC12 trades L and PA, not N.
            var order = Buy("IBM.SOR", 10);
            order.PlaceOrderWithOptionalOrderId();

            // The rejection text names both the account and the venue it does not trade.
            LogonFixture.WaitFor(() => order.GetStatusFromOrder() == EOrderState.ORDER_REJECTED);
            Assert.Equal("Account ABC12 does not trade N", Held(order).RejectionReason);
        }

        [Fact]
        public void AStackedOrderPlacesEachBetInputOrderInOneList()
        {
            var ftse = (InstrumentDefinitionOTC)Get("FTSE.DFB");
            var bets = new List<L2Order_BetInput>();
            foreach (decimal size in new[] { 2m, 3m })
            {
                var bet = Assert.IsType<L2Order_BetInput>(_orders.NewOrder(new BetInputOrderRequest(ftse)));
                bet.Side = new OrderSide(TradeDirection.Buy);
                bet.Quantity = size;
                // Each bet gets its own stacked client order ID, and the trade-book lookups below
                // use it. The stacked order is expected to return a non-empty ID when placed.
                bet.StackedClOrdId = _orders.NewClientOrderID(false);
                bets.Add(bet);
            }
            var stacked = Assert.IsType<L2Order_Stacked>(_orders.NewOrder(new L2Order_Stacked_Request(bets)));

            Assert.False(string.IsNullOrEmpty(stacked.PlaceOrderWithOptionalOrderId()));

            var book = TradeBook.TradeBook.Instance.Repository;
            foreach (var bet in bets)
                LogonFixture.WaitFor(() => book.GetOrder(bet.StackedClOrdId)?.StatusCode == "2");
            Assert.Equal(new[] { 2m, 3m }, bets.Select(b => book.GetOrder(b.StackedClOrdId).SizeFilled));
        }

        [Fact]
        public void AResetBetInputOrderGoesBackToItsOwnAccount()
        {
            var bet = Assert.IsType<L2Order_BetInput>(_orders.NewOrder(new BetInputOrderRequest((InstrumentDefinitionOTC)Get("FTSE.DFB"))));
            // With the forced profile set, the order goes out on SHR56, not the master account.
            bet.MainAccountProfile = AccountManager.Instance.MasterAccount;
            bet.ForcedAccountProfileToUse = AccountManager.Instance.GetAccount("SHR56");
            bet.Side = new OrderSide(TradeDirection.Buy);
            bet.Quantity = 2;
            Assert.Equal("SHR56", new FixMessage(bet.Order).Get(FixTag.Account));

            // InitialiseOrder clears the forced profile. Side and quantity are set again before
            // the order is read, and the account goes back to the main profile, ABC12.
            bet.InitialiseOrder();
            bet.Side = new OrderSide(TradeDirection.Buy);
            bet.Quantity = 2;
            Assert.Equal("ABC12", new FixMessage(bet.Order).Get(FixTag.Account));
        }

        [Fact]
        public void APadWithoutASymbolTakesTheOrdersOfEverySymbol()
        {
            // An empty Symbol makes the pad take orders of every symbol. The test expects the 10
            // at 281 to show at that price.
            var pad = new TradeBook.DMATradePad(TradeDirection.Buy) { Symbol = "" };
            var order = Buy("TSCO", 10, 281);
            try
            {
                order.PlaceOrderWithOptionalOrderId();
                LogonFixture.WaitFor(() => pad.PublicSize(281m) == 10m);
            }
            finally
            {
                // The cancel and the disposal sit in finally so a timeout doesn't leave a working
                // order or a live pad. The wait for the cancel comes after both.
                order.DeleteOrder();
                pad.Dispose();
            }
            LogonFixture.WaitFor(() => Held(order).StatusCode == "4");
        }

        [Fact]
        public void ACapCheckPassesWithinTheAccountsCapFailsOverItAndErrsWithoutOne()
        {
            // ABC12's cap is 5000, so 1000 passes and 6000 fails. The PASSED entry carries "N" on
            // a failure.
            Assert.Equal(CapStatus.CAP_PASS, CapCheck(Buy("TSCO", 1000)).Status);

            var over = CapCheck(Buy("TSCO", 6000));
            Assert.Equal(CapStatus.CAP_FAIL, over.Status);
            Assert.Equal(new[] { "Account ABC12: size 6000 is over its cap of 5000" }, over.FailureDescriptionList);
            Assert.Equal("N", over.CapCheckEntries[CapCheckConstants.PASSED]);

            // stubs/data/caplimits.xml gives SHR56 no limits.
            var shares = Buy("TSCO", 10);
            // Switching the account to one without limits gives CAP_ERROR rather than a pass or a
            // fail.
            shares.AccountProfile = AccountManager.Instance.GetAccount("SHR56");
            var error = CapCheck(shares);
            Assert.Equal(CapStatus.CAP_ERROR, error.Status);
            Assert.Equal(new[] { "No cap limits for account SHR56" }, error.FailureDescriptionList);
        }

        /// <summary>
        /// The result comes back through a callback, possibly on another thread. TryTake waits up
        /// to 10000 ms and the assert fails if nothing arrives.
        /// </summary>
        private static ICapCheckResult CapCheck(L2Order_Fix order)
        {
            var results = new BlockingCollection<ICapCheckResult>();
            new L2OrderCapCheckService(order, (sender, result) => results.Add(result)).SendCapCheck();
            Assert.True(results.TryTake(out ICapCheckResult done, 10000));
            return done;
        }
        [Fact]
        public void EachInstrumentKindSupportsItsOrderClasses()
        {
            // The arrays are compared in order, so the order in which the manager lists the
            // supported classes matters.
            string[] Supported(string symbol) => _orders.SupportedOrderTypes(Get(symbol)).Select(t => t.Name).ToArray();

            // VOD also has an OTC market (VOD.DFB); CME is not tradable.
            Assert.Equal(new[] { "L2Order_OTC", "L2Order_Fix" }, Supported("VOD"));
            Assert.Equal(new[] { "L2Order_Fix" }, Supported("IBM.PA"));
            Assert.Equal(new[] { "L2Order_FX" }, Supported("EURUSD"));
            Assert.Equal(new[] { "L2Order_BetInput", "L2Order_OTC" }, Supported("FTSE.DFB"));
            Assert.Empty(Supported("ESZ6"));
        }

        [Fact]
        public void EachOrderTypeWritesItsFixFieldsAndTheExchangesDefaultTimeInForce()
        {
            var limit = new FixMessage(Buy("TSCO", 10, 290).Order);
            // A limit order writes OrdType "2", its price and TimeInForce "0". The test expects
            // the sender field to hold the literal "<USERNAME>".
            Assert.Equal(new[] { "D", "2", "290", "0", "1", "10", "L" },
                new[] { FixTag.MsgType, FixTag.OrdType, FixTag.Price, FixTag.TimeInForce, FixTag.Side, FixTag.OrderQty, FixTag.TargetCompID }.Select(limit.Get));
            Assert.Equal("<USERNAME>", limit.Get(FixTag.SenderCompID));

            // A market order writes OrdType "1", no Price field at all, and a different default
            // time in force, "3".
            var market = new FixMessage(Buy("TSCO", 10).Order);
            Assert.Equal("1", market.Get(FixTag.OrdType));
            Assert.False(market.Exists(FixTag.Price));
            Assert.Equal("3", market.Get(FixTag.TimeInForce));
        }

        [Fact]
        public void ALimitOrderWithoutAPriceOrAnOrderWithoutASizeIsNotSent()
        {
            var noPrice = Buy("TSCO", 10, 290);
            noPrice.Type = new OrderType_Limit(Get("TSCO"));
            // An invalid order returns this message where an ID would be. A limit with no price
            // fails, and so does a size of zero.
            Assert.Equal("Unable to send order, order invalid", noPrice.PlaceOrderWithOptionalOrderId());
            Assert.Equal("Unable to send order, order invalid", Buy("TSCO", 0, 290).PlaceOrderWithOptionalOrderId());
        }

        [Fact]
        public void SeveralWorkingOtcOrdersAreAmendedAndCancelledAsOne()
        {
            var bets = new List<L2Order_OTC>();
            foreach (var (symbol, size, limit) in new[] { ("FTSE.DFB", 2m, 8000.0), ("VOD.DFB", 2m, 70.0) })
            {
                var bet = Assert.IsType<L2Order_OTC>(_orders.NewOrder(Get(symbol)));
                bet.Side = new OrderSide(TradeDirection.Buy);
                bet.Quantity = size;
                bet.Type = new OrderType_LimitOTC((InstrumentDefinitionOTC)Get(symbol)) { LimitPrice = limit };
                bet.AccountProfile = AccountManager.Instance.MasterAccount;
                bet.PlaceOrderWithOptionalOrderId();
                // Each bet must be confirmed with an order ID before the group is built, so the
                // amend and the cancel have working orders to act on.
                LogonFixture.WaitFor(() => bet.GetStatusFromOrder() == EOrderState.ORDER_CONFIRMED && Held(bet).OrderId != null);
                bets.Add(bet);
            }
            var group = new MultipleOrder(bets, UserManager.Instance, _instruments);
            // The orders agree on their size, so the group has it; a new one goes to every order.
            Assert.Equal(2m, group.Quantity);
            group.Quantity = 4;

            int updates = 0;
            group.BaseOrderUpdateEvent += o => System.Threading.Interlocked.Increment(ref updates);
            group.PlaceOrderWithOptionalOrderId();
            // Both orders must be accepted with the new size 4. At least one update per order is
            // expected, so updates reaches 2 or more.
            LogonFixture.WaitFor(() => group.AcceptedOrders.Count == 2);
            Assert.All(bets, b => Assert.Equal(4m, Held(b).SizeTotal));
            Assert.Empty(group.RejectedOrders);
            Assert.True(updates >= 2);

            // The cancel starts the lists afresh; a cancelled order is in neither.
            group.DeleteOrder();
            LogonFixture.WaitFor(() => bets.All(b => Held(b).StatusCode == "4"));
            Assert.Empty(group.AcceptedOrders);
        }

        [Fact]
        public void ACommissionOverrideChosenForTheAccountKindGoesOutWithTheOrder()
        {
            var service = new CommissionService();
            // Mode None offers only the no-override entry. The combined flags give six types, with
            // OverrideCommission last.
            Assert.Equal(new[] { "No Comm. Override" }, service.GetCommissionTypes(CommissionOverrideMode.None).Select(c => c.Name));
            Assert.Equal(new[] { CommissionType.NoCommissionOverride, CommissionType.CommissionAmount, CommissionType.BasisPoints, CommissionType.ElectronicTemplate },
                service.GetCommissionTypes(CommissionOverrideMode.ContractForDifference).Select(c => c.Value).ToArray());
            var both = service.GetCommissionTypes(CommissionOverrideMode.SpreadBetting | CommissionOverrideMode.CashEquity);
            Assert.Equal(6, both.Count);
            Assert.Equal(CommissionType.OverrideCommission, both.Last().Value);

            var replies = new ConcurrentQueue<FixMessage>();
            GeneralFunctionLibrary.Delegates.SingleParamDelegate<FixMessage> handler = replies.Enqueue;
            _orders.OnBusinessEvent += handler;
            try
            {
                var order = Buy("TSCO", 20, 280);
                order.CommissionType = CommissionType.BasisPoints;
                // The acknowledgement is expected to carry "2" as CommType and the amount rounded
                // to six decimals: 1.2345678 becomes 1.234568.
                order.CommissionAmount = 1.2345678;
                string id = order.PlaceOrderWithOptionalOrderId();
                LogonFixture.WaitFor(() => replies.Any(r => r.Get(FixTag.ClOrdID) == id));
                var ack = replies.First(r => r.Get(FixTag.ClOrdID) == id);
                Assert.Equal("2", ack.Get(FixTag.CommType));
                Assert.Equal("1.234568", ack.Get(FixTag.Commission));
                order.DeleteOrder();
            }
            finally
            {
                _orders.OnBusinessEvent -= handler;
            }
        }

        [Fact]
        public void EachDistanceRuleWarnsBeyondItsBandAndBrightpoolWantsTenThousandEuros()
        {
            // Equity: percent of the current price, by price band (at 50 the band is 10%).
            var equity = new EquityPriceDistanceRules(DistanceRulesValues.EquityValues);
            // At 50 the band is 10%: 45 is exactly 10% below and passes, while 56 is 12% above and
            // fails. At 5000 the band is 1%, and 5100 is 2% off.
            Assert.True(DistanceRulesInjector.CheckPriceDistanceForInstrument(equity, 45, 50));
            Assert.False(DistanceRulesInjector.CheckPriceDistanceForInstrument(equity, 56, 50));
            Assert.Equal("10%", equity.DistanceText);
            Assert.False(DistanceRulesInjector.CheckPriceDistanceForInstrument(equity, 5100, 5000));
            Assert.Equal("1%", equity.DistanceText);

            // Non-equity: points either side (75 below 15000).
            var points = new NonEquityPriceDistanceRules();
            // With a 75-point band, 8220 is 64.5 points below 8284.5 and passes, while 8360 is
            // 75.5 above and fails.
            Assert.True(DistanceRulesInjector.CheckPriceDistanceForInstrument(points, 8220, 8284.5));
            Assert.False(DistanceRulesInjector.CheckPriceDistanceForInstrument(points, 8360, 8284.5));
            Assert.Equal("75 points", points.DistanceText);

            var us = new USAccountPriceDistanceRules();
            // 150 is 71.33 points below 221.33, beyond the 50-point band.
            Assert.False(DistanceRulesInjector.CheckPriceDistanceForInstrument(us, 150, 221.33));
            Assert.Equal("50 points", us.DistanceText);

            // Brightpool: its tighter table, and an order worth at least 10000 EUR.
            var brightpool = new BrightpoolDistanceRules();
            // A price 7% below is outside Brightpool's 6% band.
            Assert.False(DistanceRulesInjector.CheckPriceDistanceForInstrument(brightpool, 204.15 * 0.93, 204.15));
            Assert.Equal("6%", brightpool.DistanceText);
            Currency euro = CurrencyMappingFactory.Instance.GetCurrency("EUR");
            // 204.15 × 50 is 10207.50 EUR, which meets the minimum, while × 40 is 8166 and does
            // not. The equity rules return false here even for 5000.
            Assert.True(DistanceRulesInjector.CheckNotionalValue(brightpool, 204.15, 50, euro));
            Assert.False(DistanceRulesInjector.CheckNotionalValue(brightpool, 204.15, 40, euro));
            Assert.False(DistanceRulesInjector.CheckNotionalValue(equity, 204.15, 5000, euro));
            // 3000 TSCO at 298.45p is 8953.50 GBP: enough only at the GBP/EUR rate of the prices.
            LogonFixture.WaitFor(() => DistanceRulesInjector.CheckNotionalValue(brightpool, 298.45, 3000, CurrencyMappingFactory.Instance.GetCurrency("GBX")));
            Assert.False(DistanceRulesInjector.CheckNotionalValue(brightpool, 298.45, 2500, CurrencyMappingFactory.Instance.GetCurrency("GBX")));
        }
    }
}
