/*
 * Tests algorithmic orders, exposure hedging messages and retail service provider quotes against
 * the logged-on session. Tests build a ticket (AlgorithmicEventAggregator) or an order, send it
 * through a service, and read replies from BlockingCollections filled by event handlers; Next
 * fails after ten seconds. Order<T> gives every order the same price, limit type, buy direction
 * and trade parameters from Trade(), so read-back checks compare against a fresh Trade(). Each
 * test gets its own ExposureGatewayServer, disposed afterwards. AllStrategies lets an order class
 * resolve any strategy code without an exchange listing it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CALRIRIX.Business.Algos.AlgoOrders;
using CALRIRIX.Business.Algos.Enumerations;
using CALRIRIX.Business.Algos.EventAggregator;
using CALRIRIX.Business.Algos.OrderService;
using CALRIRIX.Business.Algos.PricingService;
using CALRIRIX.Business.Algos.RiskAversionService;
using CALRIRIX.Business.Algos.StrategyService;
using CALRIRIX.Business.Algos.Trade;
using CALRIRIX.Business.Algos.AlgoOrders.NeutralAlgos;
using CALRIRIX.Business.Hedging;
using CALRIRIX.Business.RetailServiceProvider;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.StandIns;
using Xunit;

namespace CALRIRIX.Business.Tests
{
    [Collection("Logon")]
    public class AlgoHedgeRspTests : IDisposable
    {
        private readonly LogonFixture _logon;
        private readonly InstrumentDefinitionService _instruments;
        private readonly ExposureGatewayServer _gateway;

        public AlgoHedgeRspTests(LogonFixture logon)
        {
            _logon = logon;
            logon.EnsureLoggedOn();
            _instruments = LogonFixture.EnsureInstruments();
            // A fresh gateway a test, so one test's locks and deletes do not reach the next.
            _gateway = new ExposureGatewayServer();
        }

        public void Dispose()
        {
            _gateway.Dispose();
        }

        private InstrumentDefinitionClass Get(string symbol)
        {
            Assert.True(_instruments.GetInstrument(symbol, out InstrumentDefinitionClass instrument), symbol);
            return instrument;
        }

        /// <summary>
        /// Takes one item with a 10 s timeout. The collection keeps arrival order, so successive
        /// calls read replies in the order they came.
        /// </summary>
        private static T Next<T>(BlockingCollection<T> received)
        {
            Assert.True(received.TryTake(out T item, 10000), "nothing received");
            return item;
        }

        /// <summary>
        /// Every strategy code the order classes know, as an exchange offering them all would list it.
        /// </summary>
        private sealed class AllStrategies : IAlgorithmicStrategyService
        {
            private static readonly string[] Codes =
            {
                "UBS:VWAP", "UBS:TWAP", "UBS:VolumeInLine", "UBS:Swoop", "UBS:TAP", "MS:VWAP", "MS:TWAP", "MS:TARGETPOV",
                "Neutral:VWAP", "Neutral:TWAP", "Neutral:TAP", "Neutral:VolumeInLine", "Neutral:URGENCY"
            };

            public IEnumerable<AlgorithmicStrategy> GetStrategies()
            {
                // Each code serves as both the id and the display name, with its type found by
                // GetAlgorithmicStrategyType.
                return Codes.Select(c => new AlgorithmicStrategy(c, c, AlgorithmicStrategyService.GetAlgorithmicStrategyType(c)));
            }

            public AlgorithmicStrategy GetStrategyByType(AlgorithmicStrategyType type)
            {
                // First throws if no code has the type; the exchange-backed service returns null
                // instead, as a test below expects.
                return GetStrategies().First(s => s.Value == type);
            }
        }

        // J49 ---------------------------------------------------------------------------------

        [Fact]
        public void StrategiesComeFromTheExchangesAlgorithmicOrderTypes()
        {
            var ticket = new AlgorithmicEventAggregator { Instrument = Get("IBM") };
            // Both services read their choices from the ticket's instrument.
            using (var strategies = new AlgorithmicStrategyService(ticket))
            using (var risks = new AlgorithmicRiskAversionService(ticket))
            {
                // Sorted so the check does not depend on the order the exchange lists the codes
                // in.
                Assert.Equal(new[] { "Neutral:TWAP", "Neutral:VWAP" }, strategies.GetStrategies().Select(s => s.StrategyId).OrderBy(s => s).ToArray());
                Assert.Equal("Neutral:VWAP", strategies.GetStrategyByType(AlgorithmicStrategyType.NeutralVwap).StrategyId);
                // A type that the instrument's exchange does not offer gives null.
                Assert.Null(strategies.GetStrategyByType(AlgorithmicStrategyType.UbsVwap));
                Assert.Equal(5, risks.GetRiskAversions().Count());

                // Changing the ticket's instrument changes the list, and VOD offers no strategies
                // at all.
                ticket.Instrument = Get("VOD");
                Assert.Empty(strategies.GetStrategies());
            }
        }

        [Fact]
        public void StrategyCodesMapToTheirBrokerAndNames()
        {
            Assert.Equal(AlgorithmicStrategyType.UbsVwap, AlgorithmicStrategyService.GetAlgorithmicStrategyType("UBS VWAP"));
            Assert.Equal(AlgorithmicStrategyType.MsVwap, AlgorithmicStrategyService.GetAlgorithmicStrategyType("VWAP"));
            Assert.Equal(AlgorithmicStrategyType.MsTargetPov, AlgorithmicStrategyService.GetAlgorithmicStrategyType("Volume In Line"));
            // The lookup is case-sensitive: a lower-case code maps to Unknown.
            Assert.Equal(AlgorithmicStrategyType.Unknown, AlgorithmicStrategyService.GetAlgorithmicStrategyType("neutral:vwap"));
            Assert.True(AlgorithmicStrategyService.IsUbsAlgoOrder(AlgorithmicStrategyType.UbsTap));
            Assert.False(AlgorithmicStrategyService.IsMsAlgoOrder(AlgorithmicStrategyType.UbsTap));
            Assert.True(AlgorithmicStrategyService.IsNeutralOrder(AlgorithmicStrategyType.NeutralVolumeInLine));
            Assert.True(AlgorithmicStrategyService.IsFuturesAlgo("QUODFUT:URGENCY"));
            Assert.False(AlgorithmicStrategyService.IsFuturesAlgo("Neutral:VWAP"));
            Assert.Equal("Breach Urgency", AlgorithmicStrategyService.GetStrategyDisplayName(AlgorithmicStrategyType.NeutralUrgency));
            Assert.False(string.IsNullOrEmpty(AlgorithmicStrategyService.GetStrategyInfo(AlgorithmicStrategyType.MsVwap).Content));
        }

        // J50 ---------------------------------------------------------------------------------

        [Fact]
        public void TicketTakesTouchPricesOfItsInstrument()
        {
            var ticket = new AlgorithmicEventAggregator { Instrument = Get("VOD") };
            // Built after the instrument is set: it subscribes to that instrument at once.
            using (var pricing = new AlgorithmicPricingService(ticket))
            {
                pricing.Subscribe();
                // Ranges are checked rather than exact prices because the feed ticks between
                // reads.
                LogonFixture.WaitFor(() => ticket.Bid > 72m && ticket.Bid < 73m && ticket.Ask > ticket.Bid);

                // Changing the instrument is expected to move the subscription, so the bid follows
                // BARC.
                ticket.Instrument = Get("BARC");
                LogonFixture.WaitFor(() => ticket.Bid > 214m && ticket.Bid < 215m);
            }
        }

        [Fact]
        public void TicketInitialisesFromTouchAndResets()
        {
            var ticket = new AlgorithmicEventAggregator();
            var raised = new List<string>();
            ticket.PriceChanged += (s, e) => raised.Add("Price");
            ticket.SizeChanged += (s, e) => raised.Add("Size");
            ticket.DirectionChanged += (s, e) => raised.Add("Direction");
            ticket.InitialisedFromTouch += (s, e) => raised.Add("Touch");
            ticket.DealTicketReset += (s, e) => raised.Add("Reset");

            ticket.InitFromTouch(72.56m, 1000m, TradeDirection.Buy);
            // InitFromTouch raises price, size and direction changes before InitialisedFromTouch.
            Assert.Equal(new[] { "Price", "Size", "Direction", "Touch" }, raised);
            Assert.Equal(72.56m, ticket.Price);

            ticket.ResetDealTicket();
            // The reset event comes after the size and direction have been cleared.
            Assert.Equal("Reset", raised.Last());
            Assert.Equal(0m, ticket.Size);
            Assert.Equal(TradeDirection.None, ticket.Direction);
        }

        // J51 ---------------------------------------------------------------------------------

        private static AlgorithmicTrade Trade()
        {
            // The fixed trade parameters for every order test. Read-back checks call Trade() again
            // for the expected values, so changing one field here changes what those tests expect.
            return new AlgorithmicTrade
            {
                PercentageVolume = 12.5m,
                StartTime = new DateTime(2026, 12, 14, 9, 30, 0, DateTimeKind.Local),
                IsIncludeClose = true,
                CompletionPrice = 221.5m,
                RiskAversion = AlgorithmicRiskAversionType.MediumHigh,
            };
        }

        private T Order<T>(T order, string symbol, decimal size) where T : L2AlgoOrderBase
        {
            order.Instrument = Get(symbol);
            order.Size = size;
            order.Price = 221.30m;
            order.OrderType = AlgorithmicOrderType.Limit;
            order.Direction = TradeDirection.Buy;
            // Copies the trade parameters into the order's generated model after the order's own
            // fields are set.
            order.PopulateGeneratedModel(Trade());
            return order;
        }

        /// <summary>
        /// Subscribes before SendOrder so that a status raised during the send is not missed. It
        /// returns the first status, and the handler is removed so that later sends on the same
        /// service do not feed this collection.
        /// </summary>
        private static OrderStatusChangedEventArgs Send(AlgorithmicOrderService service, L2AlgoOrderBase order)
        {
            var received = new BlockingCollection<OrderStatusChangedEventArgs>();
            EventHandler<OrderStatusChangedEventArgs> handler = (s, e) => received.Add(e);
            service.OrderStatusChanged += handler;
            try
            {
                service.SendOrder(order);
                return Next(received);
            }
            finally
            {
                service.OrderStatusChanged -= handler;
            }
        }

        [Fact]
        public void AlgoOrderIsAcceptedAndItsParamsReadBack()
        {
            var ticket = new AlgorithmicEventAggregator { Instrument = Get("IBM") };
            var reports = new BlockingCollection<FixMessage>();
            using (var transactional = new InterestHandler(InterestGroup.Transactional))
            using (var strategies = new AlgorithmicStrategyService(ticket))
            using (var service = new AlgorithmicOrderService())
            {
                // Keeps only FIX execution reports (MsgType 8) from the transactional group.
                transactional.UpdateEvent += m => { if (m is FixMessage f && f.Get(FixTag.MsgType) == "8") reports.Add(f); };
                OrderStatusChangedEventArgs status = Send(service, Order(new NeutralVolumeWeightedAveragePriceOrder(strategies), "IBM", 1000m));
                // FIX order status 0 is New.
                Assert.Equal("0", status.OrderStatus);

                // The strategy parameters travel as XML in this tag and are parsed back with the
                // Neutral VWAP reader.
                string xml = Next(reports).Get(FixTag.AlgorithmicTradeParamsString);
                AlgorithmicTrade back = NeutralAlgorithmicOrder.GetAlgorithmicTrade(xml, AlgorithmicStrategyType.NeutralVwap);
                Assert.Equal(12.5m, back.PercentageVolume);
                Assert.Equal(Trade().StartTime, back.StartTime);
                Assert.True(back.IsIncludeClose);
            }
        }

        [Fact]
        public void AlgoOrderBreakingTheServersRulesIsRejectedWithItsReason()
        {
            using (var service = new AlgorithmicOrderService())
            {
                var strategies = new AllStrategies();
                OrderStatusChangedEventArgs big = Send(service, Order(new NeutralTimeWeightedAveragePriceOrder(strategies), "IBM", 50000m));
                // FIX order status 8 is Rejected; the rejection text carries the server's reason.
                Assert.Equal("8", big.OrderStatus);
                Assert.StartsWith("Size above the strategy's maximum", big.RejectionReason);

                OrderStatusChangedEventArgs closed = Send(service, Order(new UbsTapOrder(strategies), "IBM.PA", 100m));
                Assert.Equal("Algorithmic orders are closed for IBM.PA", closed.RejectionReason);
            }
        }

        [Fact]
        public void AmendReplacesAWorkingAlgoOrderAndIsRefusedForAnUnknownOne()
        {
            var strategies = new AllStrategies();
            var replies = new BlockingCollection<FixMessage>();
            using (var transactional = new InterestHandler(InterestGroup.Transactional))
            using (var service = new AlgorithmicOrderService())
            {
                transactional.UpdateEvent += m => { if (m is FixMessage f && f.Get(FixTag.MsgType) == "8") replies.Add(f); };
                // Places the order to be amended. Its client order id is read from the first
                // execution report.
                Assert.Equal("0", Send(service, Order(new UbsVolumeWeightedAveragePriceOrder(strategies), "IBM", 1000m)).OrderStatus);
                string placed = Next(replies).Get(FixTag.ClOrdID);

                var amend = Order(new UbsVolumeWeightedAveragePriceAmendOrder(strategies), "IBM", 800m);
                amend.OriginalClientOrderId = placed;
                // Status 5 is Replaced. The report names the placed order as the original.
                Assert.Equal("5", Send(service, amend).OrderStatus);
                Assert.Equal(placed, Next(replies).Get(FixTag.OrigClientOrderID));

                var again = Order(new UbsVolumeWeightedAveragePriceAmendOrder(strategies), "IBM", 600m);
                again.OriginalClientOrderId = placed;
                // The placed order has already been replaced, so a second amend of it is refused
                // as not working.
                OrderStatusChangedEventArgs refused = Send(service, again);
                Assert.Equal("8", refused.OrderStatus);
                Assert.Equal("Order not working", refused.RejectionReason);
            }
        }

        [Fact]
        public void OrderFailingItsStrategySchemaIsReportedWithoutBeingSent()
        {
            // The schema only allows an AlgoOrder holding a Nothing element, so the order's
            // generated parameters do not match it.
            const string schema =
                "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' elementFormDefault='qualified'>" +
                "<xs:element name='AlgoOrder'><xs:complexType><xs:sequence><xs:element name='Nothing' type='xs:string'/></xs:sequence></xs:complexType></xs:element>" +
                "</xs:schema>";
            AlgorithmicOrderService.SetSchema("MS:VWAP", schema);
            try
            {
                // After SetSchema the MS VWAP strategy type has a schema to validate against.
                Assert.NotNull(L2AlgoOrderBase.GetSchemaForStrategyType(AlgorithmicStrategyType.MsVwap));
                using (var service = new AlgorithmicOrderService())
                {
                    var amend = Order(new MsVolumeWeightedAveragePriceAmendOrder(new AllStrategies()), "IBM", 100m);
                    OrderStatusChangedEventArgs status = Send(service, amend);
                    Assert.Equal("8", status.OrderStatus);
                    // The failure is reported as a rejected status with a generic reason, not
                    // through an exception.
                    Assert.Equal("Unexpected error occured, unable to proceed", status.RejectionReason);
                }
            }
            finally
            {
                // Clears the schema set above so that later tests build MS VWAP orders without it.
                MsVolumeWeightedAveragePriceOrder.Schema = null;
            }
        }

        /// <summary>
        /// Lists twelve strategy types, one per data row. NeutralUrgency is tested on its own
        /// because it needs urgency settings.
        /// </summary>
        public static IEnumerable<object[]> EveryStrategy()
        {
            yield return new object[] { AlgorithmicStrategyType.UbsVwap };
            yield return new object[] { AlgorithmicStrategyType.UbsTwap };
            yield return new object[] { AlgorithmicStrategyType.UbsVolumeInLine };
            yield return new object[] { AlgorithmicStrategyType.UbsSwoop };
            yield return new object[] { AlgorithmicStrategyType.UbsTap };
            yield return new object[] { AlgorithmicStrategyType.MsVwap };
            yield return new object[] { AlgorithmicStrategyType.MsTwap };
            yield return new object[] { AlgorithmicStrategyType.MsTargetPov };
            yield return new object[] { AlgorithmicStrategyType.NeutralVwap };
            yield return new object[] { AlgorithmicStrategyType.NeutralTwap };
            yield return new object[] { AlgorithmicStrategyType.NeutralTap };
            yield return new object[] { AlgorithmicStrategyType.NeutralVolumeInLine };
        }

        private static L2AlgoOrderBase NewOrder(AlgorithmicStrategyType type, IAlgorithmicStrategyService strategies)
        {
            switch (type)
            {
                case AlgorithmicStrategyType.UbsVwap: return new UbsVolumeWeightedAveragePriceOrder(strategies);
                case AlgorithmicStrategyType.UbsTwap: return new UbsTimeWeightedAveragePriceOrder(strategies);
                case AlgorithmicStrategyType.UbsVolumeInLine: return new UbsVolumeInLineOrder(strategies);
                case AlgorithmicStrategyType.UbsSwoop: return new UbsSwoopOrder(strategies);
                case AlgorithmicStrategyType.UbsTap: return new UbsTapOrder(strategies);
                case AlgorithmicStrategyType.MsVwap: return new MsVolumeWeightedAveragePriceOrder(strategies);
                case AlgorithmicStrategyType.MsTwap: return new MsTimeWeightedAveragePriceOrder(strategies);
                case AlgorithmicStrategyType.MsTargetPov: return new MsTargetPovOrder(strategies);
                case AlgorithmicStrategyType.NeutralVwap: return new NeutralVolumeWeightedAveragePriceOrder(strategies);
                case AlgorithmicStrategyType.NeutralTwap: return new NeutralTimeWeightedAveragePriceOrder(strategies);
                case AlgorithmicStrategyType.NeutralTap: return new NeutralTAPOrder(strategies);
                // Any type not matched above, NeutralVolumeInLine among them, gets a Neutral
                // volume-in-line order.
                default: return new NeutralVolumeInLineOrder(strategies);
            }
        }

        [Theory]
        [MemberData(nameof(EveryStrategy))]
        public void EachStrategyWritesItsParamsAndReadsThemBack(AlgorithmicStrategyType type)
        {
            var order = Order(NewOrder(type, new AllStrategies()), "IBM", 100m);
            // The parameters are read from OriginalData in the order's own FIX message, without
            // sending it.
            string xml = order.GetFixMessage("ANY").Get(FixTag.OriginalData);

            // The reader is chosen by broker family: UBS types, then MS types, then the Neutral
            // reader for the rest.
            AlgorithmicTrade back = AlgorithmicStrategyService.IsUbsAlgoOrder(type) ? UbsAlgorithmicOrder.GetAlgorithmicTrade(xml, type)
                : AlgorithmicStrategyService.IsMsAlgoOrder(type) ? MsAlgorithmicOrder.GetAlgorithmicTrade(xml, type)
                : NeutralAlgorithmicOrder.GetAlgorithmicTrade(xml, type);

            Assert.Equal(type, back.Strategy);
            Assert.Equal(12.5m, back.PercentageVolume);
            Assert.Equal(Trade().StartTime, back.StartTime);
            Assert.True(back.IsIncludeClose);
            // Trade() sets no end time, so none should come back.
            Assert.Null(back.EndTime);
            Assert.Equal(221.5m, back.CompletionPrice);
            // Only the Swoop and TAP orders are expected to carry risk aversion.
            if (type == AlgorithmicStrategyType.UbsSwoop || type == AlgorithmicStrategyType.UbsTap)
                Assert.Equal(AlgorithmicRiskAversionType.MediumHigh, back.RiskAversion);
        }

        [Fact]
        public void UrgencyOrderWritesItsBreachAndReadsItBack()
        {
            var order = new NeutralUrgencyOrder { Instrument = Get("ESZ6"), Size = 2m, OrderType = AlgorithmicOrderType.Market, Direction = TradeDirection.Sell };
            order.SetStrategy(new AllStrategies().GetStrategyByType(AlgorithmicStrategyType.NeutralUrgency));
            order.SetUrgency(BreachUrgencyValueType.HIGH, "7.5");
            FixMessage message = order.GetFixMessage("ANY");

            AlgorithmicTrade back = NeutralUrgencyOrder.GetAlgorithmicTrade(message.Get(FixTag.OriginalData), AlgorithmicStrategyType.NeutralUrgency);
            Assert.Equal(BreachUrgencyValueType.HIGH, back.BreachUrgencyLevel);
            Assert.Equal("7.5", back.BreachPercent);
            // OrdType 1 is Market in FIX, and a market order is expected to carry no Price tag.
            Assert.Equal("1", message.Get(FixTag.OrdType));
            Assert.False(message.Exists(FixTag.Price));
        }

        // J52 ---------------------------------------------------------------------------------

        [Fact]
        public void HedgeOrderListArrivesAndALockIsBroadcast()
        {
            IExposureHedgeMsgLayer layer = ExposureHedgeMsgLayer<ExposureHedgeMsgLayerPolicyLive>.Instance;
            var list = new BlockingCollection<AdvisedHedgeTradeSnapshotResponseEventArgs>();
            var updates = new BlockingCollection<AdvisedHedgeOrderUpdateBroadcastEventArgs>();
            EventHandler<AdvisedHedgeTradeSnapshotResponseEventArgs> onList = (s, e) => list.Add(e);
            EventHandler<AdvisedHedgeOrderUpdateBroadcastEventArgs> onUpdate = (s, e) => updates.Add(e);
            layer.AdvisedHedgeTradeSnapshotResponse += onList;
            layer.AdvisedHedgeOrderUpdateBroadcast += onUpdate;
            try
            {
                layer.SendHedgingOrdersListRequest("HL1", "jsmith", ExposureGatewayServer.Name);
                // Three snapshot entries are expected for this request, read in arrival order.
                var orders = new[] { Next(list), Next(list), Next(list) };
                Assert.Equal(new[] { "EXP1001", "EXP1002", "EXP1003" }, orders.Select(o => o.ExposureId).ToArray());
                // Finished is true on the last entry and null on the earlier ones, which marks the
                // end of the list.
                Assert.Equal(true, orders[2].Finished);
                Assert.Null(orders[0].Finished);
                Assert.Equal(72.50m, orders[0].Price);
                Assert.Equal(TradeDirection.Sell, orders[0].Side);
                Assert.Equal("akhan", orders[1].LockedOrRejectedBy);
                Assert.Equal("Net client long above limit", orders[0].Reason);
                Assert.Equal("UK Equities", orders[0].ExposureBar);

                // Locking EXP1001 is expected to come back as an update broadcast that carries the
                // lock, who holds it, and the order's price and size.
                layer.SendAdvisedHedgeOrderStateChange("EXP1001", "HO-1001", "jsmith", ExposureGatewayServer.Name, DateTime.UtcNow, UpdateType1.Lock, "jsmith");
                AdvisedHedgeOrderUpdateBroadcastEventArgs locked = Next(updates);
                Assert.Equal("EXP1001", locked.ExposureId);
                Assert.Equal(true, locked.Locked);
                Assert.Equal("jsmith", locked.LockedOrRejectedBy);
                Assert.Equal(UpdateType2.Update, locked.UpdateType);
                Assert.Equal("72.50", locked.Price);
                Assert.Equal(25000m, locked.Size);
            }
            finally
            {
                layer.AdvisedHedgeTradeSnapshotResponse -= onList;
                layer.AdvisedHedgeOrderUpdateBroadcast -= onUpdate;
            }
        }

        [Fact]
        public void HedgeRequestsTheGatewayRefusesComeBackAsRejects()
        {
            IExposureHedgeMsgLayer layer = ExposureHedgeMsgLayer<ExposureHedgeMsgLayerPolicyLive>.Instance;
            var listRejects = new BlockingCollection<HedgingOrderListRejectEventArgs>();
            var stateRejects = new BlockingCollection<AdvisedHedgeOrderStateChangeRejectionEventArgs>();
            EventHandler<HedgingOrderListRejectEventArgs> onListReject = (s, e) => listRejects.Add(e);
            EventHandler<AdvisedHedgeOrderStateChangeRejectionEventArgs> onStateReject = (s, e) => stateRejects.Add(e);
            layer.HedgingOrderListReject += onListReject;
            layer.AdvisedHedgeOrderStateChangeReject += onStateReject;
            try
            {
                // A list request for an unknown user is rejected. RefSeqNum echoes the request id
                // HL2.
                layer.SendHedgingOrdersListRequest("HL2", "nobody", ExposureGatewayServer.Name);
                HedgingOrderListRejectEventArgs listReject = Next(listRejects);
                Assert.Equal("UXHR", listReject.MessageType);
                Assert.Equal("8", listReject.OrderStatus);
                Assert.Equal("HL2", listReject.RefSeqNum);
                Assert.Equal("Unknown user nobody", listReject.Text);

                // Unlocking an order that another user holds is refused, and the text names that
                // holder.
                layer.SendAdvisedHedgeOrderStateChange("EXP1002", "HO-1002", "jsmith", ExposureGatewayServer.Name, DateTime.UtcNow, UpdateType1.Unlock, "jsmith");
                AdvisedHedgeOrderStateChangeRejectionEventArgs stateReject = Next(stateRejects);
                Assert.Equal("UXHOSCR", stateReject.MessageType);
                Assert.Equal("EXP1002", stateReject.ExposureId);
                Assert.Equal("Locked by akhan", stateReject.Text);
            }
            finally
            {
                layer.HedgingOrderListReject -= onListReject;
                layer.AdvisedHedgeOrderStateChangeReject -= onStateReject;
            }
        }

        [Fact]
        public void StoppingASymbolsFlowDeletesItsHedgeOrders()
        {
            IExposureHedgeMsgLayer layer = ExposureHedgeMsgLayer<ExposureHedgeMsgLayerPolicyLive>.Instance;
            var updates = new BlockingCollection<AdvisedHedgeOrderUpdateBroadcastEventArgs>();
            EventHandler<AdvisedHedgeOrderUpdateBroadcastEventArgs> onUpdate = (s, e) => updates.Add(e);
            layer.AdvisedHedgeOrderUpdateBroadcast += onUpdate;
            try
            {
                layer.SendStopExposureFlow("VOD", "jsmith", ExposureGatewayServer.Name);
                var deleted = new[] { Next(updates), Next(updates) };
                // Two delete broadcasts with status 4 (FIX Canceled) are expected, one per hedge
                // order of the stopped symbol.
                Assert.Equal(new[] { "EXP1001", "EXP1003" }, deleted.Select(d => d.ExposureId).ToArray());
                Assert.All(deleted, d => Assert.Equal(UpdateType2.Delete, d.UpdateType));
                Assert.All(deleted, d => Assert.Equal("4", d.OrderStatus));
            }
            finally
            {
                layer.AdvisedHedgeOrderUpdateBroadcast -= onUpdate;
            }
        }

        [Fact]
        public void PlacingAHedgeTradeIsVetoedByTheApplication()
        {
            IExposureHedgeMsgLayer layer = ExposureHedgeMsgLayer<ExposureHedgeMsgLayerPolicyLive>.Instance;
            // With no handler on PlaceExposureHedgeOrder the trade goes ahead.
            Assert.True(layer.PlaceTrade("EXP1001", "HO-1001", "C1", "ABC12", "VOD", TradeDirection.Sell, "72.50", 25000m));

            // Setting Cancel vetoes the trade: 25 000 is above 10 000 and refused, 5000 passes.
            EventHandler<PendingNewExposureHedgeOrderEventArgs> veto = (s, e) => e.Cancel = e.Size > 10000m;
            layer.PlaceExposureHedgeOrder += veto;
            try
            {
                Assert.False(layer.PlaceTrade("EXP1001", "HO-1001", "C1", "ABC12", "VOD", TradeDirection.Sell, "72.50", 25000m));
                Assert.True(layer.PlaceTrade("EXP1003", "HO-1003", "C1", "ABC12", "VOD", TradeDirection.Sell, "72.46", 5000m));
            }
            finally
            {
                layer.PlaceExposureHedgeOrder -= veto;
            }
        }

        // J53 ---------------------------------------------------------------------------------

        private static IRetailServiceProviderQuoteSubscription Quote(string symbol, decimal volume, out bool timedOut)
        {
            // A buy quote request for SHR56 that waits up to 5000 ms and reports a timeout through
            // the out flag.
            return new RetailServiceProviderService().GetQuotes("SHR56", TradeDirection.Buy, volume, null, "GB", symbol, "L", "4", "GB0000000001", "P", 5000, out timedOut);
        }

        [Fact]
        public void RspQuoteArrivesForTheSizeAsked()
        {
            using (IRetailServiceProviderQuoteSubscription subscription = Quote("VOD", 1500m, out bool timedOut))
            {
                Assert.False(timedOut);
                var quotes = new BlockingCollection<IRetailServiceProviderAcceptedQuote>();
                var countdown = new BlockingCollection<TimeSpan>();
                subscription.QuoteAcceptedUpdate += (s, e) => quotes.Add(e.Quote);
                subscription.SubscriptionExpirationInterval += (s, e) => countdown.Add(e.SubscriptionExpirationInterval);
                subscription.Subscribe();

                IRetailServiceProviderAcceptedQuote quote = Next(quotes);
                Assert.Equal(72.50m, quote.Bid.Price);
                Assert.Equal(72.56m, quote.Offer.Price);
                Assert.Equal(1500m, quote.Offer.Volume);
                Assert.Equal("GBP", quote.Currency);
                Assert.Equal(TradeDirection.Buy, quote.Direction);
                // The remaining life is announced each second, counting down from 15 s.
                Assert.Equal(TimeSpan.FromSeconds(15), Next(countdown));
                Assert.Equal(TimeSpan.FromSeconds(14), Next(countdown));
                subscription.Unsubscribe();
            }
        }

        [Fact]
        public void RspRefusesAnInstrumentItDoesNotQuote()
        {
            using (IRetailServiceProviderQuoteSubscription subscription = Quote("TSCO", 100m, out bool timedOut))
            {
                var rejects = new BlockingCollection<IRetailServiceProviderRejectedQuote>();
                subscription.QuoteRejectedUpdate += (s, e) => rejects.Add(e.Quote);
                subscription.Subscribe();

                Assert.Equal("TSCO is in auction: no RSP quotes", Next(rejects).QuoteRejectionReason);
                subscription.Unsubscribe();
            }
        }

        [Fact]
        public void RspSubscriptionExpiresAfterItsTime()
        {
            var request = new RetailServiceProviderQuoteRequest("jsmith", "jsmith", "JS7", "900", "SHR56", TradeDirection.Sell, 100m, "GBP", "GB", "BARC", "L", "4", "GB0000000002", "P", null);
            // The subscription is given 1 s to live. The wait below allows up to 5 s for the
            // expiry event.
            using (var subscription = new RetailServiceProviderQuoteSubscription(request, TimeSpan.FromSeconds(1)))
            {
                var expired = new ManualResetEventSlim();
                subscription.SubscriptionExpired += (s, e) => expired.Set();
                subscription.Subscribe();

                Assert.True(expired.Wait(5000));
                // Once it has expired, the subscription reports itself as unsubscribed.
                Assert.Equal(RetailServiceProviderQuoteSubscriptionStatus.Unsubscribed, subscription.Status);
            }
        }

        [Fact]
        public void QuoteParserReadsFractionalSizesAndNeedsEveryField()
        {
            var message = new FixMessage();
            message.Set(FixTag.SenderCompID, "RSP");
            message.Set(FixTag.TargetCompID, "jsmith");
            message.Set(FixTag.QuoteReqId, "JS7-1");
            message.Set(FixTag.QuoteId, "Q1");
            message.Set(FixTag.Currency, "GBP");
            message.Set(FixTag.BidPx, "72.50");
            // Sizes with a fractional part are expected to parse to exact decimals.
            message.Set(FixTag.BidSize, "10.5");
            message.Set(FixTag.OfferPx, "72.56");
            message.Set(FixTag.OfferSize, "10.5");

            RetailServiceProviderAcceptedQuote quote = RetailServiceProviderQuoteParser.ParseAcceptedRetailServiceProviderQuote(message.Entries);
            Assert.Equal(10.5m, quote.Bid.Volume);
            Assert.Equal(10.5m, quote.Offer.Volume);
            Assert.Equal("JS7-1", quote.QuoteRequestId);

            // Without Currency the quote is incomplete, and the parser throws instead of returning
            // a partial quote.
            message.Remove(FixTag.Currency);
            Assert.Throws<RetailServiceProviderQuoteException>(() => RetailServiceProviderQuoteParser.ParseAcceptedRetailServiceProviderQuote(message.Entries));
        }
    }
}
