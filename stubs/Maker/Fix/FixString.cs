// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
namespace CALRIRIX.GeneralFunctionLibrary.Fix
{
    /// <summary>
    /// Older names of bet-input order tags. Each is the FixTag it names, so it carries the same number.
    /// </summary>
    public static class FixString
    {
        public const FixTag Account = FixTag.Account;
        public const FixTag CapLossThreshold = FixTag.CapLossThreshold;
        public const FixTag L2XINT_AbsoluteLimitPrice = FixTag.L2XINT_AbsoluteLimitPrice;
        public const FixTag L2XINT_AbsoluteStartPriceLimit = FixTag.L2XINT_AbsoluteStartPriceLimit;
        public const FixTag L2XINT_AbsoluteStartPriceStop = FixTag.L2XINT_AbsoluteStartPriceStop;
        public const FixTag L2XINT_AbsoluteStopPrice = FixTag.L2XINT_AbsoluteStopPrice;
        public const FixTag L2XINT_AccountSiteType = FixTag.L2XINT_AccountSiteType;
        public const FixTag L2XINT_BetInputTimestamp = FixTag.L2XINT_BetInputTimestamp;
        public const FixTag L2XINT_BetinputChannel = FixTag.L2XINT_BetinputChannel;
        public const FixTag L2XINT_CRSPremiumFactor = FixTag.L2XINT_CRSPremiumFactor;
        public const FixTag L2XINT_CapOverride = FixTag.L2XINT_CapOverride;
        public const FixTag L2XINT_CommissionOverrideComment = FixTag.L2XINT_CommissionOverrideComment;
        public const FixTag L2XINT_CommissionOverrideType = FixTag.L2XINT_CommissionOverrideType;
        public const FixTag L2XINT_CommissionOverrideValue = FixTag.L2XINT_CommissionOverrideValue;
        public const FixTag L2XINT_ExcludeTransactionReport = FixTag.L2XINT_ExcludeTransactionReport;
        public const FixTag L2XINT_KnockoutLevel = FixTag.L2XINT_KnockoutLevel;
        public const FixTag L2XINT_LinkedClOrderID = FixTag.L2XINT_LinkedClOrderID;
        public const FixTag L2XINT_SettlementOffset = FixTag.L2XINT_SettlementOffset;
        public const FixTag L2XINT_SettlementStatus = FixTag.L2XINT_SettlementStatus;
        public const FixTag L2XINT_SubAccount = FixTag.L2XINT_SubAccount;
        public const FixTag L2XINT_TrailingStopCurr = FixTag.L2XINT_TrailingStopCurr;
        public const FixTag L2XINT_TrailingStopDistance = FixTag.L2XINT_TrailingStopDistance;
        public const FixTag L2XINT_TrailingStopSize = FixTag.L2XINT_TrailingStopSize;
        public const FixTag L2XINT_TransactionType = FixTag.L2XINT_TransactionType;
        public const FixTag LogiMarketOriginatorId = FixTag.LogiMarketOriginatorId;
        public const FixTag PositionCode = FixTag.ProfileAllocs;
        public const FixTag Price = FixTag.Price;
        public const FixTag TradeDate = FixTag.TradeDate;
        public const FixTag TrailingStop = FixTag.TrailingStop;
    }
}
