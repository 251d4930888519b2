/*
 * Immutable snapshot of one quote request, built by RetailServiceProviderService.BeginGetQuotes.
 * Its values are copied into the outgoing FIX message, and its QuoteRequestId is used to match
 * incoming replies. It also carries the AsyncResult that the background worker completes with the
 * new subscription.
 */
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary.Generics;

namespace CALRIRIX.Business.RetailServiceProvider
{
    /// <summary>
    /// No access modifier is given, so the class is internal; outside the assembly it is seen only
    /// through IRetailServiceProviderQuoteRequest.
    /// </summary>
    class RetailServiceProviderQuoteRequest : IRetailServiceProviderQuoteRequest
    {
        private readonly string _l2UserName;
        private readonly string _userName;
        private readonly string _identifier;
        private readonly string _quoteRequestId;
        private readonly TradeDirection _direction;
        private readonly decimal _volume;
        private readonly string _currency;
        private readonly string _country;
        private readonly string _symbol;
        private readonly string _securityExchange;
        private readonly string _securityIdSource;
        private readonly string _securityId;
        private readonly string _siteType;
        private readonly AsyncResult<IRetailServiceProviderQuoteSubscription> _asyncResult;

        internal RetailServiceProviderQuoteRequest(string l2UserName, string userName, string clientOrderPrefix, string quoteId, string identifier, TradeDirection direction, decimal volume, string currency, string country, string symbol, string securityExchange, string securityIdSource, string securityId, string siteType, AsyncResult<IRetailServiceProviderQuoteSubscription> asyncResult)
        {
            // The id joins the prefix and the quote number with a dash, for example prefix "AB"
            // and quoteId "42" give "AB-42". Replies whose QuoteReqId differs from this value are
            // ignored by the subscription.
            _quoteRequestId = string.Format("{0}-{1}", clientOrderPrefix, quoteId);
            _l2UserName = l2UserName;
            _userName = userName;
            _identifier = identifier;
            _direction = direction;
            _volume = volume;
            _currency = currency;
            _country = country;
            _symbol = symbol;
            _securityExchange = securityExchange;
            _securityIdSource = securityIdSource;
            _securityId = securityId;
            _siteType = siteType;
            _asyncResult = asyncResult;
        }

        public string UserName
        {
            get { return _userName; }
        }

        public string L2UserName
        {
            get { return _l2UserName; }
        }

        public string QuoteRequestId
        {
            get { return _quoteRequestId; }
        }

        public string Identifier
        {
            get { return _identifier; }
        }

        public TradeDirection Direction
        {
            get { return _direction; }
        }

        public decimal Volume
        {
            get { return _volume; }
        }

        public string Currency
        {
            get { return _currency; }
        }

        public string Country
        {
            get { return _country; }
        }

        public string Symbol
        {
            get { return _symbol; }
        }

        public string SecurityExchange
        {
            get { return _securityExchange; }
        }

        public string SecurityIdSource
        {
            get { return _securityIdSource; }
        }

        public string SecurityId
        {
            get { return _securityId; }
        }

        public string SiteType
        {
            get { return _siteType; }
        }

        /// <summary>
        /// Kept internal so the async plumbing stays off the public interface; GetQuotesInternal
        /// reads it to complete the pending operation.
        /// </summary>
        internal AsyncResult<IRetailServiceProviderQuoteSubscription> AsyncResult
        {
            get { return _asyncResult; }
        }
    }
}
