/*
 * Holds an event argument that wraps an accepted quote, and the rejected-quote type, which adds a
 * rejection status and reason to the shared quote base.
 */
using System;

namespace CALRIRIX.Business.RetailServiceProvider
{
    public class RetailServiceProviderAcceptedQuoteUpdateEventArgs : EventArgs
    {
        private readonly IRetailServiceProviderAcceptedQuote _retailServiceProviderQuote;

        public RetailServiceProviderAcceptedQuoteUpdateEventArgs(IRetailServiceProviderAcceptedQuote retailServiceProviderQuote)
            : base() 
        {
            _retailServiceProviderQuote = retailServiceProviderQuote;
        }

        public IRetailServiceProviderAcceptedQuote Quote
        {
            get { return _retailServiceProviderQuote; }
        }
    }

    /// <summary>
    /// The constructor is internal, so only code in this assembly creates rejected quotes; the
    /// status is handed to the base class.
    /// </summary>
    public class RetailServiceProviderRejectedQuote : AbstractRetailServiceProviderQuote, IRetailServiceProviderRejectedQuote
    {
        private string _quoteRejectionStatus;
        private string _quoteRejectionReason;

        internal RetailServiceProviderRejectedQuote(RetailServiceProviderQuoteStatus quoteStatus)
            : base(quoteStatus)
        {
        }

        public string QuoteRejectionStatus
        {
            get { return _quoteRejectionStatus; }
            // The internal setters let assembly code fill in the rejection details after
            // construction, while outside callers can only read them.
            internal set { _quoteRejectionStatus = value; }
        }

        public string QuoteRejectionReason
        {
            get { return _quoteRejectionReason; }
            internal set { _quoteRejectionReason = value; }
        }
    }
}
