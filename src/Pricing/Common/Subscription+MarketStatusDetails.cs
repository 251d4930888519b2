namespace CALRIRIX.Business.Pricing.Common
{
    public interface ISubscriptionDetails
    {
        /// <summary>
        /// Whether trading is allowed under this subscription.
        /// </summary>
        bool CanTrade { get; }
        bool IsSlotExpired { get; }
        bool IsNoSlotAvailable { get; }
        SubscriptionStatus Status { get; set; }
        string StatusMessage { get; }
    }

    /// <summary>
    ///     Market status from forex pricing feed.
    /// </summary>
    public enum MarketStatus
    {
        /// <summary>
        /// Sentinel values below zero mark a missing value or a feed condition, not a market state.
        /// </summary>
        Null = int.MinValue, // Or (Int32.MinValue);, i.e used to detect Null from server*/
        Xcon = -2, // Or(- 2);, used to detect the feed being connected to another source/*/
        Universe = -1, // Or (- 1), used to whether FOREX, UCIS, EQUITY*/
        Closed = 0,
        Call = 1,
        Open = 2,
        Edit = 3,
        /// <summary>
        /// Values 4 and 5 are not used; 6 follows 3.
        /// </summary>
        DealNoEdit = 6,
        Auction = 7,
        UnscheduledAuction = 8,
        Suspended = 9,
        TradeAtLast = 10,
        ExchangeSlotExpired = 11
    }

    public enum PriceUpdateType
    {
        /// <summary>
        /// Snapshot comes first, so it is the default update type.
        /// </summary>
        Snapshot,
        Update
    }

    public enum SubscriptionStatus
    {
        InProgress,
        Successful,
        Failed
    }
}
