/*
 * Carries the remaining time reported on each one-second tick, taken before that tick's decrement.
 */
using System;

namespace CALRIRIX.Business.RetailServiceProvider
{
    public class RetailServiceProviderSubscriptionExpirationIntervalEventArgs : EventArgs
    {
        private readonly TimeSpan _subscriptionExpirationInterval;

        public RetailServiceProviderSubscriptionExpirationIntervalEventArgs(TimeSpan subscriptionExpirationInterval)
            : base()
        {
            _subscriptionExpirationInterval = subscriptionExpirationInterval;
        }

        public TimeSpan SubscriptionExpirationInterval
        {
            get { return _subscriptionExpirationInterval; }
        }
    }
}
