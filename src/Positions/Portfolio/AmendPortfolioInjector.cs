/*
 * Wraps another IPortfolioRequester. AmendPortfolio and CancelSubscription go straight to the
 * wrapped requester, and its broadcast and status events are re-raised as this object's own
 * events, hooked once in the constructor.
 */
namespace CALRIRIX.Business.Positions.Portfolio
{
    using GeneralFunctionLibrary.Delegates;
    using CALRIRIX.Business.Positions.Updates;

    public class AmendPortfolioInjector : IPortfolioRequester
    {
        private readonly IPortfolioRequester _requester;

        public event TwoParamsDelegate<string, string> BroadcastUpdateEvent;

        public event SingleParamDelegate<string> UpdateStatusEvent;

        public AmendPortfolioInjector(IPortfolioRequester requester)
        {
            // The requester must be non-null, since the constructor subscribes to its events
            // straight away.
            this._requester = requester;

            this._requester.BroadcastUpdateEvent += this.RequesterBroadcastUpdateEvent;

            this._requester.UpdateStatusEvent += this.RequesterUpdateStatusEvent;
        }

        /// <summary>
        /// When nothing is subscribed here, the forwarded status is dropped.
        /// </summary>
        private void RequesterUpdateStatusEvent(string status)
        {
            if (this.UpdateStatusEvent != null)
            {
                this.UpdateStatusEvent(status);
            }
        }

        /// <summary>
        /// Passes the account and book cost through unchanged and in the same order.
        /// </summary>
        private void RequesterBroadcastUpdateEvent(string accountId, string bookCost)
        {
            if (this.BroadcastUpdateEvent != null)
            {
                this.BroadcastUpdateEvent(accountId, bookCost);
            }
        }

        public void AmendPortfolio(BookCostUpdate bookCostUpdate)
        {
            this._requester.AmendPortfolio(bookCostUpdate);
        }

        public bool CancelSubscription(string account)
        {
            return this._requester.CancelSubscription(account);
        }
    }
}
