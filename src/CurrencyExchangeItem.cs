/*
 * Holds the latest bid, mid, offer and scale factor for one quoted currency-pair symbol, all
 * starting at 1. CurrencyExchange writes these fields from its price callback. Each setter stores
 * the value and then synchronously raises that field's own event, which is how conversion legs
 * learn of new prices. Subscribe and Unsubscribe pass the symbol to the owning CurrencyExchange to
 * add or drop price interest.
 */
using System;
using CALRIRIX.Business.Instruments;
using CALRIRIX.Business.Pricing.L1;
using CALRIRIX.GeneralFunctionLibrary.Fid;

namespace CALRIRIX.Business
{
    /// <summary>
    /// Represents a central exchange rate, e.g. EUR/USD, between one <see cref="Currency"/>
    /// and another <see cref="Currency"/>.
    /// </summary>
    internal class CurrencyExchangeItem
    {
        /// <summary>
        /// "FROM/TO" name, built once in the constructor.
        /// </summary>
        private readonly string _currencyId;
        private readonly Currency _fromCurrency;
        private readonly Currency _toCurrency;
        private readonly string _symbol;
        private readonly string _symbolSfx;
        private readonly CurrencyExchange _currencyExchange;

        /// <summary>
        /// A leg that subscribes before the first price arrives seeds its rate from these defaults
        /// of 1.
        /// </summary>
        private double _bid = 1;
        private double _mid = 1;
        private double _offer = 1;
        private double _currencyScaleFactor = 1;

        public CurrencyExchangeItem(Currency fromCurrency, Currency toCurrency, string symbol, string symbolSfx, CurrencyExchange currencyExchange)
        {
            _currencyId = Currency.GetName(fromCurrency, toCurrency);
            _fromCurrency = fromCurrency;
            _toCurrency = toCurrency;
            _symbol = symbol;
            _symbolSfx = symbolSfx;
            _currencyExchange = currencyExchange;
        }

        public string CurrencyId
        {
            get
            {
                return _currencyId;
            }
        }

        public Currency FromCurrency
        {
            get
            {
                return _fromCurrency;
            }
        }

        public Currency ToCurrency
        {
            get
            {
                return _toCurrency;
            }
        }

        public double Bid
        {
            get
            {
                return _bid;
            }
            internal set
            {
                _bid = value;
                // Raised on every assignment. A leg of style 1 turns this value into its rate.
                OnBidUpdate(new PriceUpdateEventArgs(_bid));
            }
        }

        public double Offer
        {
            get
            {
                return _offer;
            }
            internal set
            {
                _offer = value;
                OnOfferUpdate(new PriceUpdateEventArgs(_offer));
            }
        }

        public double Mid
        {
            get
            {
                return _mid;
            }
            internal set
            {
                _mid = value;
                // Mid legs, the ones CurrencyExchange creates by default, are driven by this
                // event.
                OnMidUpdate(new PriceUpdateEventArgs(_mid));
            }
        }

        public double CurrencyScaleFactor
        {
            get
            {
                return _currencyScaleFactor;
            }
            internal set
            {
                _currencyScaleFactor = value;
                // Raised like the others, but CurrencyConversionItem hooks only mid, bid and
                // offer, not this event.
                OnCurrencyScaleFactorUpdate(new PriceUpdateEventArgs(_currencyScaleFactor));
            }
        }

        public event EventHandler<PriceUpdateEventArgs> BidUpdate;
        protected virtual void OnBidUpdate(PriceUpdateEventArgs e)
        {
            EventHandler<PriceUpdateEventArgs> handler = BidUpdate;
            if (handler != null) handler(this, e);
        }

        public event EventHandler<PriceUpdateEventArgs> OfferUpdate;
        protected virtual void OnOfferUpdate(PriceUpdateEventArgs e)
        {
            EventHandler<PriceUpdateEventArgs> handler = OfferUpdate;
            if (handler != null) handler(this, e);
        }

        public event EventHandler<PriceUpdateEventArgs> MidUpdate;
        protected virtual void OnMidUpdate(PriceUpdateEventArgs e)
        {
            EventHandler<PriceUpdateEventArgs> handler = MidUpdate;
            if (handler != null) handler(this, e);
        }

        public event EventHandler<PriceUpdateEventArgs> CurrencyScaleFactorUpdate;
        protected virtual void OnCurrencyScaleFactorUpdate(PriceUpdateEventArgs e)
        {
            EventHandler<PriceUpdateEventArgs> handler = CurrencyScaleFactorUpdate;
            if (handler != null) handler(this, e);
        }

        internal void Subscribe()
        {
            // Each call goes straight to the owning exchange with the symbol and suffix. This
            // class keeps no count of callers, even though a direct and an inverted leg share it.
            _currencyExchange.AddInstrument(_symbol, _symbolSfx);
        }

        internal void Unsubscribe()
        {
            // Interest is dropped by symbol alone, without the suffix.
            _currencyExchange.RemoveInstrument(_symbol);
        }
    }
}
