/*
 * Bundles a symbol, a copy of Level 1 price data and the subscription details into one update
 * object for consumers, with the two slot flags read straight through to those subscription
 * details. Dispose nulls all three references, so the slot flags can only be read before Dispose,
 * when SubscriptionDetails is still set.
 */
using CALRIRIX.Business.Pricing.Common;
using System;

namespace CALRIRIX.Business.Pricing.L1
{
    /// <summary>
    /// An adapter for sending Level 1 price updates to plugins.
    /// </summary>
    public sealed class PriceUpdateL1 : IPriceUpdateL1, IDisposable
    {
        private string _symbol;
        private IPriceDataL1 _priceData;
        private ISubscriptionDetails _subscriptionDetails;

        public PriceUpdateL1(string symbol, IPriceDataL1 priceData, ISubscriptionDetails subscriptionDetails)
        {
            _symbol = symbol;
            _priceData = priceData;
            _subscriptionDetails = subscriptionDetails;
        }

        public string Symbol
        {
            get { return _symbol; }
        }

        public IPriceDataL1 L1
        {
            get { return _priceData; }
        }

        #region IDisposable Members

        public void Dispose()
        {
            _symbol = null;
            _priceData = null;
            _subscriptionDetails = null;
        }

        #endregion
        #region IPriceUpdateL1 Members

        public ISubscriptionDetails SubscriptionDetails
        {
            get { return _subscriptionDetails; }
        }

        public bool IsExchangeSlotExpired => SubscriptionDetails.IsSlotExpired;

        public bool IsNoSlotAvailable => SubscriptionDetails.IsNoSlotAvailable;

        #endregion

    }
}
