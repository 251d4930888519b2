using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using CALRIRIX.Business.Heartbeat;
using CALRIRIX.Business.Pricing.Common;
using CALRIRIX.Business.Pricing.L1;
using CALRIRIX.Messaging;
using Xunit;

namespace CALRIRIX.Business.Tests
{
    [Collection("Logon")]
    public class PricingTests
    {
        private readonly LogonFixture _logon;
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
                Assert.Null(handler.AddInterest("VOD", "L"));

                IPriceDataL1 snapshot = Snapshot("VOD").L1;
                Assert.True(_logon.Prices.Feed.IsSubscribed("VOD"));
                Assert.Equal(71.90, snapshot.ClosingPrice);
                Assert.Equal(0.06, snapshot.BestAsk - snapshot.BestBid, 6);
                Assert.Equal(25000m, snapshot.BestBidVolume);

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
                SecomConnection.Instance.Flush(5000);
                List<PriceUpdateL1> batch = Next("BARC", "IBM");

                Assert.Equal(2, batch.Count);
                Assert.Equal(barc, batch.Single(u => u.Symbol == "BARC").L1.BestBid);
                Assert.Equal(ibm, batch.Single(u => u.Symbol == "IBM").L1.BestBid);
                Assert.False(_batches.TryTake(out _, 600));

                handler.RemoveInterest("BARC");
                handler.RemoveInterest("IBM");
            }
        }

        private void WaitForInstruments()
        {
            InstrumentDefinitionService instruments = InstrumentDefinitionService.Instance;
            if (instruments.User == null)
            {
                instruments.Environment = "Tests";
                instruments.User = UserManager.Instance.UserName;
            }
            LogonFixture.WaitFor(() => instruments.DownloadComplete);
        }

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
                Assert.InRange(sterling.Rate, 1.2651, 1.2653);
                Assert.Equal(1 / sterling.Rate, dollars.Rate, 6);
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
                Assert.True(bid.Rate < mid.Rate && mid.Rate < offer.Rate);
            }
        }

        [Fact]
        public void HeartbeatFollowsTheFeedsClock()
        {
            long start = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            LogonFixture.WaitFor(() => Heartbeater.Instance.LatestTimeStamp >= start);

            long first = Heartbeater.Instance.LatestTimeStamp;
            System.Threading.Thread.Sleep(5);
            _logon.Prices.Feed.Tick();
            LogonFixture.WaitFor(() => Heartbeater.Instance.LatestTimeStamp > first);
        }

        [Fact]
        public void UnknownSymbolIsRejectedWithTheServersText()
        {
            using (var handler = new PriceHandlerL1(batch => _batches.Add(batch)))
            {
                handler.AddInterest("NOSUCH", "L");

                ISubscriptionDetails status = Next("NOSUCH").Single().SubscriptionDetails;
                Assert.Equal(SubscriptionStatus.Failed, status.Status);
                Assert.Equal("Unknown symbol NOSUCH", status.StatusMessage);

                handler.RemoveInterest("NOSUCH");
            }
        }
    }
}
