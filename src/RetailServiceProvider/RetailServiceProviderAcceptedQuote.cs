/*
 * Models an accepted two-sided quote: a quote id, a currency, a trade direction, and a bid and an
 * offer. The bid and the offer are each an immutable price/volume pair. Both classes have internal
 * constructors, so instances come only from this assembly. RetailServiceProviderQuoteParser builds
 * the accepted quote and sets its fields through the internal setters.
 */
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.RetailServiceProvider
{
    /// <summary>
    /// An immutable price and volume pair. The parser stores 0 in either value when the FIX text
    /// would not parse, so 0 does not always mean a real zero.
    /// </summary>
    public class RetailServiceProviderPriceVolumeQuote
    {
        private readonly decimal _price;
        private readonly decimal _volume;

        internal RetailServiceProviderPriceVolumeQuote(decimal price, decimal volume)
        {
            _price = price;
            _volume = volume;
            
        }

        public decimal Price
        {
            get { return _price; }
        }

        public decimal Volume
        {
            get { return _volume; }
        }

    }

    public class RetailServiceProviderAcceptedQuote : AbstractRetailServiceProviderQuote, IRetailServiceProviderAcceptedQuote
    {
        private string _quoteId;
        private string _currency;

        private TradeDirection _direction;

        private RetailServiceProviderPriceVolumeQuote _bid;
        private RetailServiceProviderPriceVolumeQuote _offer;

        /// <summary>
        /// The status is passed in rather than fixed, and the parser passes Accepted.
        /// </summary>
        internal RetailServiceProviderAcceptedQuote(RetailServiceProviderQuoteStatus quoteStatus)
            : base(quoteStatus)
        {
        }

        public string QuoteId
        {
            get
            {
                return _quoteId;
            }
            internal set
            {
                _quoteId = value;
            }
        }

        public string Currency
        {
            get
            {
                return _currency;
            }
            internal set
            {
                _currency = value;
            }
        }

        public TradeDirection Direction
        {
            get
            {
                return _direction;
            }
            internal set
            {
                _direction = value;
            }
        }

        /// <summary>
        /// Null until set. After ParseAcceptedRetailServiceProviderQuote returns, Bid and Offer are
        /// both non-null, because that method throws before returning if either pair of tags is
        /// missing.
        /// </summary>
        public RetailServiceProviderPriceVolumeQuote Bid
        {
            get
            {
                return _bid;
            }
            internal set
            {
                _bid = value;
            }
        }

        /// <summary>
        /// Filled from the OfferPrice and OfferSize tags in the same way as Bid.
        /// </summary>
        public RetailServiceProviderPriceVolumeQuote Offer
        {
            get
            {
                return _offer;
            }
            internal set
            {
                _offer = value;
            }
        }
    }
}
