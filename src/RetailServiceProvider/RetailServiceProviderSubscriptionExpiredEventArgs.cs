/*
 * Marks that a subscription's countdown reached zero; it carries no data.
 */
using System;

namespace CALRIRIX.Business.RetailServiceProvider
{
    public class RetailServiceProviderSubscriptionExpiredEventArgs : EventArgs
    {
        public RetailServiceProviderSubscriptionExpiredEventArgs()
            : base()
        {
        }
    }
}
