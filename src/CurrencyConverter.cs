using System;
using System.Windows.Forms;
using CALRIRIX.Business.Instruments;
using CALRIRIX.Business.Pricing.Common;
using CALRIRIX.Business.Pricing.L1;
using CALRIRIX.GeneralFunctionLibrary.Fid;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business
{
    /// <summary>
    /// A real-time standalone currency converter for on-the-fly conversion of currency formatting.
    /// <para>
    /// A single instance of this class represents a conversion from one <see cref="Currency"/> to
    /// another <see cref="Currency"/>. Exchange rates are updated from the underlying exchanges
    /// continuously so the conversion is "live".
    /// </para>
    /// <para>
    /// The key property in this class is the <see cref="Rate"/> property. Obtain the rate from
    /// <see cref="Rate"/> using real-time calculations, e.g.:<br/>
    /// <c>double exchangeRate = myCurrencyConverter.Rate;</c><br/>
    /// Alternatively obtain the rate using an event when the real-time rate has been updated,
    /// see <see cref="ExchangeRateUpdate"/>.
    /// </para>
    /// </summary>
    public class CurrencyConverter : ICurrencyConverter, IDisposable
    {
        private readonly CurrencyExchange _currencyExchange;
        private readonly Currency _fromCurrency;
        private readonly Currency _toCurrency;
        private readonly int _style;
        private readonly InstrumentDefinitionService _instrumentDefinitionService;

        /// <summary>
        /// Swapping the chain must also move the event handlers, which is why changes go only
        /// through UpdateConverter.
        /// </summary>
        private CurrencyConversionChain _currencyConversionChain; // This must only be updated using UpdateConverter
        private bool _instrumentDownloadComplete = false;

        private bool _disposed;
        private bool _buildingFromRate;

        public event EventHandler ExchangeRateUpdate;

        protected virtual void OnExchangeRateUpdate()
        {
            EventHandler handler = ExchangeRateUpdate;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Constructor for standalone currency converter.
        /// </summary>
        /// <param name="fromCurrency">The currency to convert from.</param>
        /// <param name="toCurrency">The currency converted to.</param>
        /// <param name="style">Which exchange rate to use. 0 = mid, 1 = bid, 2 = offer.</param>
        public CurrencyConverter(Currency fromCurrency, Currency toCurrency, int style) :
            this(fromCurrency, toCurrency, style, InstrumentDefinitionService.Instance, CurrencyExchange.Instance)
        { }

        private CurrencyConverter(
            Currency fromCurrency,
            Currency toCurrency,
            int style,
            InstrumentDefinitionService instrumentDefinitionService,
            CurrencyExchange currencyExchange)
        {
            _fromCurrency = fromCurrency;
            _toCurrency = toCurrency;
            _style = style;
            _instrumentDefinitionService = instrumentDefinitionService;
            _currencyExchange = currencyExchange;

            _instrumentDefinitionService.OnDownloadComplete += OnInstrumentDownloadComplete;

            if (_currencyExchange != null)
            {
                UpdateConverter();
            }
        }

        ~CurrencyConverter()
        {
            Dispose(false);
        }

        public Currency FromCurrency
        {
            get { return _fromCurrency; }
        }

        public Currency ToCurrency
        {
            get { return _toCurrency; }
        }

        public int Style
        {
            get { return _style; }
        }

        /// <summary>
        /// The real-time calculated exchange rate from <see cref="FromCurrency"/> to
        /// <see cref="ToCurrency"/>  using the pricing style setting.
        /// </summary>
        public double Rate
        {
            get
            {
                // The chain is built lazily when the instruments were not yet known at
                // construction; it stays null and the rate stays 0 while no path exists.
                if (_currencyConversionChain == null && !_buildingFromRate)
                {
                    _buildingFromRate = true;
                    try { UpdateConverter(); }
                    finally { _buildingFromRate = false; }
                }

                return _currencyConversionChain != null ? _currencyConversionChain.ExchangeRate : 0;
            }
        }

        public bool IsRateValid
        {
            get
            {
                bool bIsValid = false;
                if (_currencyConversionChain != null)
                {
                    bIsValid = _currencyConversionChain.IsValidExchangeRate;
                }
                return bIsValid;
            }
        }

        private void OnBust()
        {
            UpdateConverter();
        }

        /// <summary>
        /// Instruments may arrive after construction, so the chain is rebuilt once, on the first
        /// download completion only.
        /// </summary>
        private void OnInstrumentDownloadComplete()
        {
            if (_instrumentDownloadComplete)
                return;

            _instrumentDownloadComplete = true;

            UpdateConverter();
        }

        /// <summary>
        /// Loops until it gets a chain that is not bust or gets null, because a cached chain may
        /// have been busted before it was picked up.
        /// </summary>
        private void UpdateConverter()
        {
            CurrencyConversionChain currencyConversionChain = _currencyConversionChain;

            do
            {
                if (_currencyConversionChain != null)
                {
                    _currencyConversionChain.ExchangeRateEvent -= OnExchangeRateUpdate;
                    _currencyConversionChain.BustEvent -= OnBust;
                    _currencyConversionChain = null;
                }

                if (_currencyExchange != null)
                {
                    _currencyConversionChain = _currencyExchange.BuildConverter(
                        _fromCurrency,
                        _toCurrency,
                        _style);
                }

                if (_currencyConversionChain != null)
                {
                    _currencyConversionChain.ExchangeRateEvent += OnExchangeRateUpdate;
                    _currencyConversionChain.BustEvent += OnBust;

                    if (!_currencyConversionChain.Bust)
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            } while(true);

            // The new chain is subscribed before the old one is released. If both are the same
            // cached instance, its count therefore never drops to zero and its price feed is kept.
            if (_currencyConversionChain != null)
            {
                _currencyConversionChain.Subscribe();
            }

            if (currencyConversionChain != null)
            {
                currencyConversionChain.Unsubscribe(false);
            }

            // Raised even when no chain was found, so listeners re-read Rate and IsRateValid.
            OnExchangeRateUpdate();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer path only marks the object as disposed; handlers and subscriptions are
        /// touched only from Dispose().
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                if (_currencyConversionChain != null)
                {
                    _currencyConversionChain.ExchangeRateEvent -= OnExchangeRateUpdate;
                    _currencyConversionChain.BustEvent -= OnBust;
                    _currencyConversionChain.Unsubscribe(false);
                }

                _instrumentDefinitionService.OnDownloadComplete -= OnInstrumentDownloadComplete;
            }

            _disposed = true;
        }

        public void UnsubscribeAll()
        {
            if (_currencyConversionChain != null)
                _currencyConversionChain.Unsubscribe(true);
        }
    }
}
