/*
 * A disposable quote subscription. It raises separate events for accepted quotes, rejected quotes,
 * each expiration interval, and final expiry. Status and ExpirationInterval expose its current
 * state, and Subscribe and Unsubscribe switch it on and off.
 */
using System;

namespace CALRIRIX.Business.RetailServiceProvider
{
    public interface IRetailServiceProviderQuoteSubscription : IDisposable
    {
        event EventHandler<RetailServiceProviderAcceptedQuoteUpdateEventArgs> QuoteAcceptedUpdate;
        event EventHandler<RetailServiceProviderRejectedQuoteUpdateEventArgs> QuoteRejectedUpdate;
        event EventHandler<RetailServiceProviderSubscriptionExpirationIntervalEventArgs> SubscriptionExpirationInterval;
        event EventHandler<RetailServiceProviderSubscriptionExpiredEventArgs> SubscriptionExpired;

        RetailServiceProviderQuoteSubscriptionStatus Status { get; }
        TimeSpan ExpirationInterval { get; }

        void Subscribe();
        void Unsubscribe();
    }
}
