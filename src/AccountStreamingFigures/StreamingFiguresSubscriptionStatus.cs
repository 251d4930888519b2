/*
 * Subscription state; Subscribed is the default (zero) value.
 */
namespace CALRIRIX.Business.AccountStreamingFigures
{
    public enum StreamingFiguresSubscriptionStatus
    {
        Subscribed,
        Unsubscribed
    }
}
