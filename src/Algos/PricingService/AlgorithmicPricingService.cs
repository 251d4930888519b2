/*
 * Mirrors level-one prices for the instrument selected on an event aggregator. Interest is
 * registered with a PriceHandlerL1. For the matching symbol, the best bid, best ask and auction
 * state are copied back onto the aggregator, and every incoming price is re-raised through
 * PriceUpdate. On an instrument change, the old symbol's interest is removed before the new one is
 * added. Subscription changes and price delivery take separate locks, so they can run at the same
 * time.
 */
using System;
using System.Collections.Generic;
using CALRIRIX.Business.Algos.EventAggregator;
using CALRIRIX.Business.Pricing;
using CALRIRIX.Business.Pricing.L1;
using CALRIRIX.Business.Pricing.Common;

namespace CALRIRIX.Business.Algos.PricingService
{
    public sealed class AlgorithmicPricingService : IAlgorithmicPricingService, IDisposable
    {
        public event EventHandler<PriceUpdateEventArgs> PriceUpdate;

        private readonly IAlgorithmicEventAggregator _algorithmicEventAggregator;
        private readonly PriceHandlerL1 _priceHandlerL1;
        private readonly object _subscriptionLock = new object();
        private readonly object _priceUpdateLock = new object();
        private InstrumentDefinitionClass _instrumentDefinition;

        public AlgorithmicPricingService(IAlgorithmicEventAggregator algorithmicEventAggregator)
        {
            _algorithmicEventAggregator = algorithmicEventAggregator;
            _algorithmicEventAggregator.InstrumentChanged += AlgorithmicEventAggregatorOnInstrumentChanged;
            _instrumentDefinition = _algorithmicEventAggregator.Instrument;
            // No interest is added here, so Subscribe must be called to add interest for the
            // current instrument.
            _priceHandlerL1 = new PriceHandlerL1(PriceHandlerL1OnPriceUpdate);
        }

        private void AlgorithmicEventAggregatorOnInstrumentChanged(object sender, EventArgs eventArgs)
        {
            // Must run before the new instrument is stored, because it removes interest for
            // whatever _instrumentDefinition holds and then clears it.
            Unsubscribe();
            _instrumentDefinition = _algorithmicEventAggregator.Instrument;
            Subscribe();
        }

        private void PriceHandlerL1OnPriceUpdate(List<PriceUpdateL1> prices)
        {
            // Read once so that a concurrent Unsubscribe clearing the field cannot affect this
            // batch partway through.
            InstrumentDefinitionClass instrumentDefinition = _instrumentDefinition;
            if (prices != null &&
                instrumentDefinition != null)
            {
                lock (_priceUpdateLock)
                {
                    foreach (var price in prices)
                    {
                        if (price.Symbol == instrumentDefinition.Symbol &&
                            price.L1 != null)
                        {
                            if (_algorithmicEventAggregator != null)
                            {
                                // NaN is written as 0, because converting a NaN double to decimal
                                // would throw OverflowException.
                                double bidValue = (double)price.L1.BestBid;
                                _algorithmicEventAggregator.Bid = Double.IsNaN(bidValue) ? 0.0M : (decimal)bidValue;

                                double askValue = (double)price.L1.BestAsk;
                                _algorithmicEventAggregator.Ask = Double.IsNaN(askValue) ? 0.0M : (decimal)askValue;

                                _algorithmicEventAggregator.IsAuction = (price.L1.MarketStatus == MarketStatus.Auction);
                            }
                        }

                        // Raised for every price in the batch, including other symbols; only the
                        // aggregator update is limited to the current instrument.
                        OnPriceUpdate(new PriceUpdateEventArgs(price));
                    }
                }
            }
        }

        public void Subscribe()
        {
            lock (_subscriptionLock)
            {
                // After Unsubscribe the field is null and this does nothing; only the
                // InstrumentChanged handler sets it again.
                if (_instrumentDefinition != null)
                {
                    _instrumentDefinition = _algorithmicEventAggregator.Instrument;

                    // A non-null result from AddInterest is raised at once as a price update.
                    PriceUpdateL1 priceUpdateL1 = _priceHandlerL1.AddInterest(_instrumentDefinition.Symbol, _instrumentDefinition.SymbolSfx);
                    if (priceUpdateL1 != null)
                    {
                        OnPriceUpdate(new PriceUpdateEventArgs(priceUpdateL1));
                    }
                }
            }
        }

        public void Unsubscribe()
        {
            lock (_subscriptionLock)
            {
                if (_instrumentDefinition != null)
                {
                    _priceHandlerL1.RemoveInterest(_instrumentDefinition.Symbol);
                    _instrumentDefinition = null;
                }
            }
        }

        public void Dispose()
        {
            Unsubscribe();
            // Detaching stops a later instrument change from adding interest on the disposed
            // handler.
            _algorithmicEventAggregator.InstrumentChanged -= AlgorithmicEventAggregatorOnInstrumentChanged;
            _priceHandlerL1.Dispose();
        }

        private void OnPriceUpdate(PriceUpdateEventArgs e)
        {
            // The local copy keeps a handler removed on another thread from causing a null
            // reference here.
            EventHandler<PriceUpdateEventArgs> handler = PriceUpdate;
            handler?.Invoke(this, e);
        }
    }

    public class PriceUpdateEventArgs : EventArgs
    {
        private readonly PriceUpdateL1 _priceUpdateL1;

        public PriceUpdateEventArgs(PriceUpdateL1 priceUpdateL1)
        {
            _priceUpdateL1 = priceUpdateL1;
        }

        public PriceUpdateL1 PriceUpdateL1
        {
            get { return _priceUpdateL1; }
        }
    }
}
