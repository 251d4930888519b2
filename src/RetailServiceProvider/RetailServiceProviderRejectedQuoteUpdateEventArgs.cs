/*
 * Event argument that wraps the rejected quote raised by the subscription's QuoteRejectedUpdate
 * event.
 */
using System;

namespace CALRIRIX.Business.RetailServiceProvider
{
    public class RetailServiceProviderRejectedQuoteUpdateEventArgs : EventArgs
    {
        private readonly IRetailServiceProviderRejectedQuote _retailServiceProviderQuote;

        public RetailServiceProviderRejectedQuoteUpdateEventArgs(IRetailServiceProviderRejectedQuote retailServiceProviderQuote)
            : base()
        {
            _retailServiceProviderQuote = retailServiceProviderQuote;
        }

        public IRetailServiceProviderRejectedQuote Quote
        {
            get { return _retailServiceProviderQuote; }
        }
    }
}
