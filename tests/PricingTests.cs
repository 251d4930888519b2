/*
 * Drives the pricing handlers against the stub price feed that the logon fixture runs. Each
 * handler is given a callback that drops its batches into a blocking collection. The test adds a
 * subscription, then blocks on that collection until a batch holding the wanted symbol arrives.
 * Feed.Tick moves the stub data on one step, and several tests tick a second time to put the feed
 * back before they remove their interest. Currency conversion, price-in-size ladders, the
 * heartbeat and exchange-slot expiry are checked through their singletons once the instruments
 * have loaded.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using CALRIRIX.Business.Heartbeat;
using CALRIRIX.Business.Pricing.Common;
using CALRIRIX.Business.Pricing.L1;
using CALRIRIX.Business.Pricing.L1.Tier;
using CALRIRIX.Business.Pricing.Level2;
using CALRIRIX.Business.Pricing.Trades;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Messaging;
using Xunit;

namespace CALRIRIX.Business.Tests
{
    [Collection("Logon")]
    public class PricingTests
    {
        private readonly LogonFixture _logon;
        /// <summary>
        /// All level-1 handlers in these tests post here. xUnit makes a fresh class instance per
        /// test, so batches from one test never reach another test's queue.
        /// </summary>
        private readonly BlockingCollection<List<PriceUpdateL1>> _batches = new BlockingCollection<List<PriceUpdateL1>>();

        public PricingTests(LogonFixture logon)
        {
            _logon = logon;
            logon.EnsureLoggedOn();
        }

        /// <summary>
        /// The next batch the handler delivers that holds an update for every symbol given.
        /// </summary>
        private List<PriceUpdateL1> Next(params string[] symbols)
        {
            // TryTake waits up to 10 seconds for each batch. Batches lacking any of the symbols
            // are dropped, and a wait that runs out throws, which fails the test.
            while (_batches.TryTake(out List<PriceUpdateL1> batch, 10000))
            {
                if (symbols.All(s => batch.Any(u => u.Symbol == s)))
                    return batch;
            }
            throw new TimeoutException("no prices for " + string.Join(",", symbols));
        }

        /// <summary>
        /// The first batch after a subscription whose update for the symbol is live (the snapshot).
        /// </summary>
        private PriceUpdateL1 Snapshot(string symbol)
        {
            // Updates still pending are skipped. The loop ends on the first successful update, or
            // when Next times out.
            while (true)
            {
                PriceUpdateL1 update = Next(symbol).Single(u => u.Symbol == symbol);
                if (update.SubscriptionDetails.Status == SubscriptionStatus.Successful)
                    return update;
            }
        }

        [Fact]
        public void L1SubscriptionGetsSnapshotThenUpdates()
        {
            using (var handler = new PriceHandlerL1(batch => _batches.Add(batch)))
            {
                // The add call returns null for a symbol the feed knows.
                Assert.Null(handler.AddInterest("VOD", "L"));

                IPriceDataL1 snapshot = Snapshot("VOD").L1;
                Assert.True(_logon.Prices.Feed.IsSubscribed("VOD"));
                // The values are the stub data's. The spread of 0.06 between the touch prices is
                // compared to 6 places, as the prices are doubles.
                Assert.Equal(71.90, snapshot.ClosingPrice);
                Assert.Equal(0.06, snapshot.BestAsk - snapshot.BestBid, 6);
                Assert.Equal(25000m, snapshot.BestBidVolume);

                // One tick moves the bid by 0.02 in either direction, while the closing price
                // stays put.
                _logon.Prices.Feed.Tick();
                IPriceDataL1 update = Next("VOD").Single().L1;
                Assert.Equal(0.02, Math.Abs(update.BestBid - snapshot.BestBid), 6);
                Assert.Equal(71.90, update.ClosingPrice);

                // The last interest ends the subscription at the PRAM server and the pusher.
                handler.RemoveInterest("VOD");
                LogonFixture.WaitFor(() => !_logon.Prices.Feed.IsSubscribed("VOD"));
            }
        }

        [Fact]
        public void RerequestSubscribesAgainAndStreamsOn()
        {
            using (var handler = new PriceHandlerL1(batch => _batches.Add(batch)))
            {
                handler.AddInterest("TSCO", "LIOB");
                Snapshot("TSCO");

                // A rerequest yields a fresh successful snapshot, and ticks still stream
                // afterwards on the same subscription.
                handler.Rerequest("TSCO");
                Snapshot("TSCO");
                _logon.Prices.Feed.Tick();
                Assert.Equal(SubscriptionStatus.Successful, Next("TSCO").Single().SubscriptionDetails.Status);

                handler.RemoveInterest("TSCO");
            }
        }

        [Fact]
        public void UpdatesWithinOneIntervalComeAsOneBatchWithTheNewestPrices()
        {
            using (var handler = new PriceHandlerL1(batch => _batches.Add(batch)))
            {
                handler.AddInterest("BARC", "L");
                double barc = Snapshot("BARC").L1.BestBid;
                handler.AddInterest("IBM", "N");
                double ibm = Snapshot("IBM").L1.BestBid;

                // Two ticks inside the 200 ms push interval: the second takes the prices back.
                _logon.Prices.Feed.Tick();
                _logon.Prices.Feed.Tick();
                // Flushes the connection so that both ticks' messages are out before the wait.
                SecomConnection.Instance.Flush(5000);
                List<PriceUpdateL1> batch = Next("BARC", "IBM");

                // There is one update per symbol, not one per tick. The second tick's prices
                // replace the first's within the batch, and since they take the prices back, they
                // match the snapshot.
                Assert.Equal(2, batch.Count);
                Assert.Equal(barc, batch.Single(u => u.Symbol == "BARC").L1.BestBid);
                Assert.Equal(ibm, batch.Single(u => u.Symbol == "IBM").L1.BestBid);
                // No further batch arrives within 600 ms, three push intervals, so the ticks were
                // not sent again.
                Assert.False(_batches.TryTake(out _, 600));

                handler.RemoveInterest("BARC");
                handler.RemoveInterest("IBM");
            }
        }

        /// <summary>
        /// Instruments must be loaded before currency lookups and instrument checks can succeed.
        /// </summary>
        private void WaitForInstruments()
        {
            LogonFixture.EnsureInstruments();
        }

        /// <summary>
        /// Builds a converter from the currencies found by code, then waits for a positive, valid
        /// rate. The tests below use style 0 as mid, 1 as bid and 2 as offer.
        /// </summary>
        private static CurrencyConverter Converter(string from, string to, int style)
        {
            var converter = new CurrencyConverter(CurrencyMappingFactory.Instance.GetCurrency(from), CurrencyMappingFactory.Instance.GetCurrency(to), style);
            LogonFixture.WaitFor(() => converter.Rate > 0 && converter.IsRateValid);
            return converter;
        }

        [Fact]
        public void CurrencyPairPricesGiveTheConversionRate()
        {
            WaitForInstruments();
            using (CurrencyConverter sterling = Converter("GBP", "USD", 0))
            using (CurrencyConverter dollars = Converter("USD", "GBP", 0))
            {
                // The stub's GBP/USD gives a mid between 1.2651 and 1.2653.
                Assert.InRange(sterling.Rate, 1.2651, 1.2653);
                // The reverse direction is the reciprocal, to 6 places.
                Assert.Equal(1 / sterling.Rate, dollars.Rate, 6);
            }
        }

        [Fact]
        public void RemovingASecondInstrumentOfAPairLeavesTheFirstsConversion()
        {
            WaitForInstruments();
            using (Converter("GBP", "USD", 0))
            {
                // GBPUSD2 quotes the same pair as GBPUSD, which keeps the pair's conversion.
                var second = new Dictionary<FixTag, string> { { FixTag.Symbol, "GBPUSD2" } };
                // Publishes GBPUSD2 as a change under GBPUSD on CUR, then waits until the
                // instrument service holds it.
                _logon.Instruments.PublishInstrumentChange("CUR", "GBPUSD", second);
                LogonFixture.WaitFor(() => InstrumentDefinitionService.Instance.GetInstrument("GBPUSD2", out InstrumentDefinitionClass _));
                // The same change with Delete set to Y removes it again.
                second.Add(FixTag.Delete, "Y");
                _logon.Instruments.PublishInstrumentChange("CUR", "GBPUSD", second);
                LogonFixture.WaitFor(() => !InstrumentDefinitionService.Instance.GetInstrument("GBPUSD2", out InstrumentDefinitionClass _));
            }
            // A new converter made after the removal still gets the GBPUSD rate.
            using (CurrencyConverter sterling = Converter("GBP", "USD", 0))
            {
                Assert.InRange(sterling.Rate, 1.2651, 1.2653);
            }
        }

        [Fact]
        public void ConversionWithoutAPairChainsThroughAThirdCurrency()
        {
            WaitForInstruments();
            using (CurrencyConverter euros = Converter("EUR", "USD", 0))
            using (CurrencyConverter toSterling = Converter("EUR", "GBP", 0))
            using (CurrencyConverter sterling = Converter("GBP", "USD", 0))
            {
                // The rate goes through sterling as a product. For example, 0.85 pounds per euro
                // and 1.2652 dollars per pound give 0.85 x 1.2652 = 1.07542 dollars per euro.
                Assert.Equal(toSterling.Rate * sterling.Rate, euros.Rate, 6);
            }
        }

        [Fact]
        public void BidAndOfferStylesConvertAtTheirOwnSide()
        {
            WaitForInstruments();
            using (CurrencyConverter bid = Converter("GBP", "USD", 1))
            using (CurrencyConverter mid = Converter("GBP", "USD", 0))
            using (CurrencyConverter offer = Converter("GBP", "USD", 2))
            {
                // Bid sits below mid and mid below offer, as each style converts at its own side
                // of the pair.
                Assert.True(bid.Rate < mid.Rate && mid.Rate < offer.Rate);
            }
        }

        [Fact]
        public void HeartbeatFollowsTheFeedsClock()
        {
            // Milliseconds since the epoch, to compare with LatestTimeStamp.
            long start = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            LogonFixture.WaitFor(() => Heartbeater.Instance.LatestTimeStamp >= start);

            long first = Heartbeater.Instance.LatestTimeStamp;
            // The pause lets the clock move past the first stamp, so a strictly later stamp can be
            // awaited.
            System.Threading.Thread.Sleep(5);
            _logon.Prices.Feed.Tick();
            LogonFixture.WaitFor(() => Heartbeater.Instance.LatestTimeStamp > first);
        }

        [Fact]
        public void UnknownSymbolIsRejectedWithTheServersText()
        {
            using (var handler = new PriceHandlerL1(batch => _batches.Add(batch)))
            {
                // NOSUCH is unknown to the stub, so its first update is the failure itself. Next
                // is used rather than Snapshot, which would wait for success.
                handler.AddInterest("NOSUCH", "L");

                ISubscriptionDetails status = Next("NOSUCH").Single().SubscriptionDetails;
                Assert.Equal(SubscriptionStatus.Failed, status.Status);
                Assert.Equal("Unknown symbol NOSUCH", status.StatusMessage);

                handler.RemoveInterest("NOSUCH");
            }
        }

        /// <summary>
        /// The next depth update for the symbol that the test accepts.
        /// </summary>
        private static PriceUpdateL2 NextDepth(BlockingCollection<List<PriceUpdateL2>> batches, string symbol, Func<PriceUpdateL2, bool> accept)
        {
            while (batches.TryTake(out List<PriceUpdateL2> batch, 10000))
            {
                // Takes the symbol's first update in each batch that the predicate accepts, and
                // drops the rest of the batch.
                PriceUpdateL2 update = batch.FirstOrDefault(u => u.Symbol == symbol && accept(u));
                if (update != null)
                    return update;
            }
            throw new TimeoutException("no depth for " + symbol);
        }

        [Fact]
        public void DepthSubscriptionGetsTheBookThenItsChanges()
        {
            var batches = new BlockingCollection<List<PriceUpdateL2>>();
            // Depth batches go to a collection local to this test, kept apart from the level-1
            // queue.
            var handler = new PriceHandlerL2(batch => batches.Add(batch));
            try
            {
                handler.AddInterest("VOD", "L");

                // Waiting for a non-empty bid side skips updates that carry only a status and
                // picks out the full book.
                PriceUpdateL2 book = NextDepth(batches, "VOD", u => u.Bids.Count > 0);
                Assert.Equal(SubscriptionStatus.Successful, book.SubscriptionDetails.Status);
                Assert.Equal(new[] { "B1", "B2", "B3" }, book.Bids.Select(b => b.Item.OrderId).OrderBy(id => id));
                // Every level in the first book arrives as a Create.
                Assert.All(book.Bids.Concat(book.Asks), b => Assert.Equal(PriceDepthItemUpdateAction.Create, b.Action));
                Assert.Equal(72.56, book.Asks.Single(a => a.Item.OrderId == "A1").Item.Price);
                Assert.Equal(33000m, book.TotalVolumeBid);

                _logon.Prices.Feed.Tick();
                // Any next update is taken. One bid changes to 12000, and the bid total rises by
                // 2000, from 33000 to 35000.
                PriceUpdateL2 change = NextDepth(batches, "VOD", u => true);
                PriceDepthItemUpdate order = Assert.Single(change.Bids);
                Assert.Equal(PriceDepthItemUpdateAction.Update, order.Action);
                Assert.Equal(12000m, order.Item.Volume);
                // The ask side is untouched, so it carries no items.
                Assert.Empty(change.Asks);
                Assert.Equal(35000m, change.TotalVolumeBid);

                // The next step puts the feed back as the data has it.
                _logon.Prices.Feed.Tick();
                handler.RemoveInterest("VOD");
                LogonFixture.WaitFor(() => !_logon.Prices.Feed.IsSubscribed("VOD"));
            }
            finally
            {
                handler.Dispose();
            }
        }

        /// <summary>
        /// Each market model's parser (none: FX levels) loads its snapshot and applies the book's
        /// first update (stubs/data/depth.xml).
        /// </summary>
        [Theory]
        [InlineData("EURUSD", "FX", 3, 3, "B", "1", PriceDepthItemUpdateAction.Update, 1500000, 1.0850)]
        [InlineData("BARC", "L", 2, 1, "B", "S1", PriceDepthItemUpdateAction.Update, 6000, 214.10)]
        [InlineData("TSCO", "LIOB", 2, 1, "B", "Q1", PriceDepthItemUpdateAction.Update, 3000, 298.42)]
        [InlineData("GBPUSD", "CUR", 2, 1, "S", "O4", PriceDepthItemUpdateAction.Create, 2000000, 1.2653)]
        [InlineData("IBM.PA", "PA", 2, 2, "S", "204.20", PriceDepthItemUpdateAction.Delete, 150, 204.20)]
        [InlineData("ESZ6", "CME", 2, 2, "B", "6012.25", PriceDepthItemUpdateAction.Update, 50, 6012.25)]
        [InlineData("IBM", "N", 2, 1, "S", "M3", PriceDepthItemUpdateAction.Update, 250, 221.36)]
        public void EachDepthParserLoadsItsSnapshotAndAppliesAnUpdate(string symbol, string suffix, int bids, int asks, string side, string orderId, PriceDepthItemUpdateAction action, long volume, double price)
        {
            var batches = new BlockingCollection<List<PriceUpdateL2>>();
            var handler = new PriceHandlerL2(batch => batches.Add(batch));
            try
            {
                // Each row gives the snapshot's bid and ask counts, then the side, id, action,
                // volume and price of the single level the first tick changes. For IBM.PA and ESZ6
                // the id equals the price.
                handler.AddInterest(symbol, suffix);
                PriceUpdateL2 book = NextDepth(batches, symbol, u => u.Bids.Count > 0);
                Assert.Equal(bids, book.Bids.Count);
                Assert.Equal(asks, book.Asks.Count);

                _logon.Prices.Feed.Tick();
                PriceUpdateL2 change = NextDepth(batches, symbol, u => true);
                // Exactly one level changes, on the row's side, and the other side stays empty.
                PriceDepthItemUpdate order = Assert.Single(side == "B" ? change.Bids : change.Asks);
                Assert.Empty(side == "B" ? change.Asks : change.Bids);
                Assert.Equal(orderId, order.Item.OrderId);
                Assert.Equal(action, order.Action);
                Assert.Equal(volume, order.Item.Volume);
                // Prices are doubles, so they are compared to 6 places.
                Assert.Equal(price, order.Item.Price, 6);

                // The next step puts the feed back as the data has it.
                _logon.Prices.Feed.Tick();
                handler.RemoveInterest(symbol);
            }
            finally
            {
                handler.Dispose();
            }
        }

        [Fact]
        public void OrderAndQuoteBooksAreKeptApartInSETSQX()
        {
            var batches = new BlockingCollection<List<PriceUpdateL2>>();
            var handler = new PriceHandlerL2(batch => batches.Add(batch));
            try
            {
                handler.AddInterest("BARC", "L");
                PriceUpdateL2 book = NextDepth(batches, "BARC", u => u.Bids.Count > 0);
                // The quote book sits in BidsAlt and AsksAlt, with one quote on each side, apart
                // from the order book in Bids and Asks.
                Assert.Equal("Q1", Assert.Single(book.BidsAlt).Item.OrderId);
                Assert.Equal("Q2", Assert.Single(book.AsksAlt).Item.OrderId);

                // An order book update (IRI_PRICING_ETF set) leaves the quotes alone.
                _logon.Prices.Feed.Tick();
                PriceUpdateL2 change = NextDepth(batches, "BARC", u => true);
                Assert.Single(change.Bids);
                Assert.Empty(change.BidsAlt);

                // The next step puts the feed back as the data has it.
                _logon.Prices.Feed.Tick();
                handler.RemoveInterest("BARC");
            }
            finally
            {
                handler.Dispose();
            }
        }

        /// <summary>
        /// The next trade update for the symbol holding trades.
        /// </summary>
        private static TradeUpdate NextTrades(BlockingCollection<List<TradeUpdate>> batches, string symbol)
        {
            while (batches.TryTake(out List<TradeUpdate> batch, 10000))
            {
                // Updates without trades are passed over, so only an update carrying trades is
                // returned.
                TradeUpdate update = batch.FirstOrDefault(u => u.Symbol == symbol && u.Trades.Count > 0);
                if (update != null)
                    return update;
            }
            throw new TimeoutException("no trades for " + symbol);
        }

        [Fact]
        public void TimeAndSalesGetsTheDaysTradesThenEachNewOne()
        {
            var batches = new BlockingCollection<List<TradeUpdate>>();
            using (var handler = new TradeHandler(batch => batches.Add(batch)))
            {
                handler.AddInterest("VOD", "L");

                TradeUpdate snapshot = NextTrades(batches, "VOD");
                Assert.Equal(SubscriptionStatus.Successful, snapshot.SubscriptionDetails.Status);
                // The day's snapshot holds three trades. One of them has type OT and venue XOFF
                // and carries the touch bid and ask.
                Assert.Equal(3, snapshot.Trades.Count);
                Trade block = snapshot.Trades.Single(t => t.Type == "OT");
                Assert.Equal("XOFF", block.Venue);
                Assert.Equal(40000, block.Volume);
                Assert.Equal(72.50, block.TouchBid);
                Assert.Equal(72.56, block.TouchAsk);

                _logon.Prices.Feed.Tick();
                // One tick adds one trade, VOD-4, which is delivered on its own rather than with
                // the day's trades.
                Trade next = Assert.Single(NextTrades(batches, "VOD").Trades);
                Assert.Equal("VOD-4", next.TradeId);
                Assert.Equal(72.40, next.Price);

                // The next step puts the feed back as the data has it.
                _logon.Prices.Feed.Tick();
                handler.RemoveInterest("VOD");
                LogonFixture.WaitFor(() => !_logon.Prices.Feed.IsSubscribed("VOD"));
            }
        }

        [Fact]
        public void ARerequestedSnapshotReplacesTheTradesHeld()
        {
            var batches = new BlockingCollection<List<TradeUpdate>>();
            using (var first = new TradeHandler(batch => batches.Add(batch)))
            using (var second = new TradeHandler(batch => batches.Add(batch)))
            {
                first.AddInterest("BARC", "L");
                NextTrades(batches, "BARC");

                // The rerequest brings the first handler a new snapshot.
                first.Rerequest("BARC");
                NextTrades(batches, "BARC");

                // A later subscriber gets the trades held at once.
                second.AddInterest("BARC", "L");
                // The second handler's first batch already holds 2 trades, the set held after the
                // rerequest.
                Assert.Equal(2, NextTrades(batches, "BARC").Trades.Count);

                first.RemoveInterest("BARC");
                second.RemoveInterest("BARC");
            }
        }

        [Fact]
        public void PriceInSizeTiersComeFromTheLevel1Ladder()
        {
            using (var handler = new PriceHandlerL1(batch => _batches.Add(batch)))
            {
                // The ladder comes with VOD.DFB's level-1 data, so the snapshot is awaited before
                // the service is asked.
                handler.AddInterest("VOD.DFB", "OTC");
                Snapshot("VOD.DFB");

                IPriceInSizeService tiers = PriceInSizeService.Instance(InstrumentDefinitionService.Instance);
                List<TierModel> ladder = tiers.GetPriceInSizeTierLadder("GBP", "VOD.DFB");
                Assert.Equal(new[] { 2000m, 10000m, 50000m }, ladder.Select(t => t.Size));
                Assert.True(tiers.PriceInSizeEnabled("GBP", "VOD.DFB"));

                // 6000 is above the 2000 tier and within the 10000 one, so the buy falls in tier 2
                // and gets that tier's bid and ask.
                TierModel tier = tiers.GetTierByQuantity(TradeDirection.Buy, 6000m, "GBP", "VOD.DFB");
                Assert.Equal(2, tier.Tier);
                Assert.Equal(72.42, tier.Bid);
                Assert.Equal(72.64, tier.Ask);

                handler.RemoveInterest("VOD.DFB");
            }
        }

        [Fact]
        public void LadderTiersAreNumberedBySizePerCurrencyWithTheDefaultForTheRest()
        {
            IPriceInSizeService tiers = PriceInSizeService.Instance(InstrumentDefinitionService.Instance);
            // Entries are joined by the service's separator, and each holds a currency, a size and
            // two prices.
            char next = PriceInSizeConsts.TIER_SEPARATOR;
            // The USD entries come out of order, a default entry covers the other currencies, and
            // the last entry has no fields to read.
            tiers.UpdatePriceInSizeTierLadder("USD,5000,1.1,1.3" + next + "default,100,2.1,2.2" + next + "USD,1000,1.15,1.25" + next + "broken", "PIS.TEST");

            // The currency matches without regard to case. The USD tiers come back sorted by size
            // and numbered from 1.
            List<TierModel> dollars = tiers.GetPriceInSizeTierLadder("usd", "PIS.TEST");
            Assert.Equal(new[] { 1000m, 5000m }, dollars.Select(t => t.Size));
            Assert.Equal(new[] { 1, 2 }, dollars.Select(t => t.Tier));
            // EUR has no entry of its own, so it gets the single default tier.
            Assert.Equal(100m, Assert.Single(tiers.GetPriceInSizeTierLadder("EUR", "PIS.TEST")).Size);

            // 1000 is the first tier's size, so an ask for 1000 is within level-1 size, while a
            // bid for 1001 is beyond it.
            Assert.False(tiers.IsOutOfL1AskSize(dollars, 1000m));
            Assert.True(tiers.IsOutOfL1BidSize(dollars, 1001m));
            // Above the largest tier, 5000, there is no tier to price from.
            Assert.Null(tiers.GetTierByQuantity(TradeDirection.Sell, 5001m, "USD", "PIS.TEST"));
            // A symbol that was never given a ladder yields an empty list.
            Assert.Empty(tiers.GetPriceInSizeTierLadder("USD", "NO.LADDER"));
        }

        /// <summary>
        /// Lets every pending update go out and drops the batches.
        /// </summary>
        private void Settle()
        {
            // Flushes, waits half a second for the handler's pushes, then drains the queue, so the
            // next call to Next sees only later batches.
            SecomConnection.Instance.Flush(5000);
            System.Threading.Thread.Sleep(500);
            while (_batches.TryTake(out _))
            {
            }
        }

        [Fact]
        public void AnExpiredLSESlotClearsThePricesUntilReRequested()
        {
            WaitForInstruments();
            // The host has the instrument before it asks for its prices.
            Assert.True(InstrumentDefinitionService.Instance.GetInstrument("BARC", out InstrumentDefinitionClass barc));
            using (var handler = new PriceHandlerL1(batch => _batches.Add(batch)))
            {
                handler.AddInterest("BARC", "L");
                Snapshot("BARC");
                Settle();

                // The stub expires the slot and returns 1. The next update carries the
                // slot-expired status with the prices and volumes zeroed.
                Assert.Equal(1, _logon.Prices.ExpireSlot("BARC"));
                IPriceDataL1 cleared = Next("BARC").Single(u => u.Symbol == "BARC").L1;
                Assert.Equal(MarketStatus.ExchangeSlotExpired, cleared.MarketStatus);
                Assert.Equal(0, cleared.BestBid);
                Assert.Equal(0m, cleared.BestBidVolume);

                // For an LSE symbol the notice brings a new subscription and a successful
                // snapshot, with the bid back near its data value.
                handler.NotifyOfNeedForRerequest();
                PriceUpdateL1 again = Next("BARC").Single(u => u.Symbol == "BARC");
                Assert.Equal(SubscriptionStatus.Successful, again.SubscriptionDetails.Status);
                Assert.InRange(again.L1.BestBid, 214.10, 214.15);
                Assert.True(_logon.Prices.Feed.IsSubscribed("BARC"));

                handler.RemoveInterest("BARC");
            }
        }

        [Fact]
        public void AnExpiredSlotOffTheLSEIsReportedAndNotReRequested()
        {
            WaitForInstruments();
            using (var handler = new PriceHandlerL1(batch => _batches.Add(batch)))
            {
                handler.AddInterest("IBM.SOR", "N");
                double bid = Snapshot("IBM.SOR").L1.BestBid;
                Settle();

                // Off the LSE the expiry is flagged on the update, but the last prices are kept.
                _logon.Prices.ExpireSlot("IBM.SOR");
                PriceUpdateL1 expired = Next("IBM.SOR").Single(u => u.Symbol == "IBM.SOR");
                Assert.True(expired.IsExchangeSlotExpired);
                Assert.Equal(bid, expired.L1.BestBid);

                // The same notice does not subscribe again here, so after settling the feed does
                // not hold IBM.SOR.
                handler.NotifyOfNeedForRerequest();
                Settle();
                Assert.False(_logon.Prices.Feed.IsSubscribed("IBM.SOR"));

                handler.RemoveInterest("IBM.SOR");
            }
        }
    }
}
