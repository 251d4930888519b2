/*
 * Subscribed is zero, so an uninitialised status reads as Subscribed.
 */
namespace CALRIRIX.Business.RetailServiceProvider
{
    public enum RetailServiceProviderQuoteSubscriptionStatus
    {
        Subscribed = 0,
        Unsubscribed = 1,
    }
}
