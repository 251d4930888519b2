/*
 * Keeps a one-way exchange rate between two currencies in step with one side (mid, bid or offer)
 * of a quoted exchange item, taking the reciprocal when the conversion runs against the quote's
 * direction. Subscribe attaches a handler to the matching price event, subscribes the exchange
 * item and seeds the rate from its current price, and Unsubscribe reverses these steps. Every
 * price, seeded or pushed, passes through UpdateExchangeRate, which stores ExchangeRate and raises
 * ExchangeRateUpdate. A compare-exchange on the subscription status makes a repeated Subscribe or
 * Unsubscribe do nothing until the opposite call has run.
 */
using System;
using System.Threading;
using CALRIRIX.Business.Instruments;
using CALRIRIX.Business.Pricing.Common;
using CALRIRIX.Business.Pricing.L1;
using CALRIRIX.GeneralFunctionLibrary.Fid;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business
{
    /// <summary>
    /// Represents a conversion from one <see cref="Currency"/> to another <see cref="Currency"/>.
    /// </summary>
    /// <remarks>
    /// Instances of this class should be created by a <see cref="CurrencyConverter"/>
    /// factory type class.
    /// </remarks>
    internal class CurrencyConversionItem
    {
        /// <summary>
        /// Raised on every write of ExchangeRate, which includes the seed applied inside Subscribe
        /// as well as later feed updates.
        /// </summary>
        public event EventHandler ExchangeRateUpdate;

        /// <summary>
        /// Set to true only by a pushed price event; the seed taken in Subscribe leaves it
        /// unchanged.
        /// </summary>
        public bool IsExchangeRateUpdated { get; private set; }

        protected virtual void OnExchangeRateUpdate()
        {
            // Copied to a local so that a handler removed by another thread between the null check
            // and the call cannot cause a null reference.
            EventHandler handler = ExchangeRateUpdate;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Reads as 1 until Subscribe seeds a real price.
        /// </summary>
        private double _exchangeRate = 1;

        private readonly Currency _fromCurrency;
        private readonly Currency _toCurrency;
        private readonly CurrencyExchangeItem _currencyExchangeItem;
        /// <summary>
        /// True for the direction built from the exchange item's ToCurrency to its FromCurrency,
        /// whose rate is the reciprocal of the quote.
        /// </summary>
        private readonly bool _inverted;
        private readonly int _style;

        private const int Unsubscribed = 0;
        private const int Subscribed = 1;
        /// <summary>
        /// Held as an int because Interlocked.CompareExchange needs one; it takes only the two
        /// values above.
        /// </summary>
        private int _subscriptionStatus = Unsubscribed;

        public CurrencyConversionItem(
            Currency fromCurrency,
            Currency toCurrency,
            bool inverted,
            CurrencyExchangeItem currencyExchangeItem,
            int style)
        {
            _fromCurrency = fromCurrency;
            _toCurrency = toCurrency;
            _inverted = inverted;
            _currencyExchangeItem = currencyExchangeItem;
            _style = style;
        }

        /// <summary>
        /// The same conversion priced in another style (0 mid, 1 bid, 2 offer).
        /// </summary>
        internal CurrencyConversionItem WithStyle(int style)
        {
            // The copy shares the exchange item and inversion flag with this one but starts
            // unsubscribed, with a rate of 1.
            return new CurrencyConversionItem(_fromCurrency, _toCurrency, _inverted, _currencyExchangeItem, style);
        }

        public string CurrencyId
        {
            get
            {
                // The key under which CurrencyExchange registers this item, so from/to order
                // matters.
                return Currency.GetName(_fromCurrency, _toCurrency);
            }
        }

        internal CurrencyExchangeItem CurrencyExchangeItem
        {
            get
            {
                return _currencyExchangeItem;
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

        internal void Subscribe ()
        {
            // Only the caller that moves the status from Unsubscribed to Subscribed goes on, so
            // the handler is attached once per subscription.
            if (Interlocked.CompareExchange(ref _subscriptionStatus, Subscribed, Unsubscribed) == Unsubscribed)
            {
                switch (_style)
                {
                    case 0:
                        _currencyExchangeItem.MidUpdate += OnPriceUpdate;
                        _currencyExchangeItem.Subscribe();
                        // Applying the current mid straight away means ExchangeRate reflects the
                        // last known quote without waiting for the next push.
                        UpdateExchangeRate(_currencyExchangeItem.Mid);
                        break;
                    case 1:
                        _currencyExchangeItem.BidUpdate += OnPriceUpdate;
                        _currencyExchangeItem.Subscribe();
                        UpdateExchangeRate(_currencyExchangeItem.Bid);
                        break;
                    case 2:
                        _currencyExchangeItem.OfferUpdate += OnPriceUpdate;
                        _currencyExchangeItem.Subscribe();
                        UpdateExchangeRate(_currencyExchangeItem.Offer);
                        break;
                }
            }
        }

        internal void Unsubscribe()
        {
            // Only the call that moves the status back detaches the handler, so each Unsubscribe
            // on the exchange item pairs with one earlier Subscribe.
            if (Interlocked.CompareExchange(ref _subscriptionStatus, Unsubscribed, Subscribed) == Subscribed)
            {
                switch (_style)
                {
                    case 0:
                        _currencyExchangeItem.MidUpdate -= OnPriceUpdate;
                        _currencyExchangeItem.Unsubscribe();
                        break;
                    case 1:
                        _currencyExchangeItem.BidUpdate -= OnPriceUpdate;
                        _currencyExchangeItem.Unsubscribe();
                        break;
                    case 2:
                        _currencyExchangeItem.OfferUpdate -= OnPriceUpdate;
                        _currencyExchangeItem.Unsubscribe();
                        break;
                }
            }
        }

        public double ExchangeRate
        {
            get
            {
                return _exchangeRate;
            }
            private set
            {
                // Stored before the event is raised, so handlers read the new value.
                _exchangeRate = value;
                OnExchangeRateUpdate();
            }
        }

        private void OnPriceUpdate(object sender, PriceUpdateEventArgs args)
        {
            UpdateExchangeRate(args.Price);
            // Set after the rate is stored, so a reader that sees the flag also sees a fed rate.
            IsExchangeRateUpdated = true;
        }

        private void UpdateExchangeRate(double rate)
        {
            if (_inverted)
            {
                // Example: a quote of 1.25 gives 0.8; a quote of 0 gives infinity and NaN gives
                // NaN, and both are replaced by 0 below.
                double dInverse = 1.0 / rate;

                ExchangeRate = (double.IsNaN(dInverse) || double.IsInfinity(dInverse)) ? 0 : dInverse;
            }
            else
            {
                ExchangeRate = rate;
            }
        }
    }
}
