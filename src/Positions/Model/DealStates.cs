namespace CALRIRIX.Business.Positions.Model
{
    /// <summary>
    /// Deal states Enum
    /// </summary>
    public enum DealStates
    {
        /// <summary>
        /// Values 0–3 and 7–9 match MarketStatus numerically, but 8 is AuctionNoEdits here and
        /// UnscheduledAuction there.
        /// </summary>
        Closed = 0,
        Call = 1,
        Deal = 2,
        Edit = 3,       // Deal for Precious, US, ETF
        Auction = 7,
        AuctionNoEdits = 8,
        Suspend = 9
    }
}
