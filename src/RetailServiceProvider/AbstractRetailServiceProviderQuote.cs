/*
 * Base for retail service provider quote replies. It holds the sender and target component ids,
 * the quote request id and a status. Every property has a public getter and an internal setter, so
 * only code in this assembly fills them, for example the quote parser right after it constructs a
 * subclass.
 */
namespace CALRIRIX.Business.RetailServiceProvider
{
    public abstract class AbstractRetailServiceProviderQuote : IRetailServiceProviderQuote
    {
        private string _targetComponentId;
        private string _senderComponentId;
        private string _quoteRequestId;
        //There are only 2 subclasses: Accepted and Rejected.
        private RetailServiceProviderQuoteStatus _quoteStatus;

        /// <summary>
        /// Each subclass passes its own fixed status here. The internal QuoteStatus setter is the
        /// only other way to change it.
        /// </summary>
        protected AbstractRetailServiceProviderQuote(RetailServiceProviderQuoteStatus quoteStatus)
        {
            _quoteStatus = quoteStatus;
        }

        public string SenderComponentId
        {
            get
            {
                return _senderComponentId;
            }
            internal set
            {
                _senderComponentId = value;
            }
        }
        public string TargetComponentId
        {
            get
            {
                return _targetComponentId;
            }
            internal set
            {
                _targetComponentId = value;
            }
        }
        public string QuoteRequestId
        {
            get
            {
                return _quoteRequestId;
            }
            internal set
            {
                _quoteRequestId = value;
            }
        }
        public RetailServiceProviderQuoteStatus QuoteStatus
        {
            get
            {
                return _quoteStatus;
            }
            // An internal setter lets assembly code overwrite the status that the constructor set.
            internal set
            {
                _quoteStatus = value;
            }
        }
    }
}
