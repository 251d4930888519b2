// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
namespace CALRIRIX.GeneralFunctionLibrary.Fix
{
    /// <summary>
    /// Instrument-record tags under the names the stored-instrument code uses; each is the FixTag it names.
    /// </summary>
    public static class L2Tags
    {
        public const FixTag L2_InstrumentType = FixTag.L2_InstrumentType;
        public const FixTag L2_IsOrderBook = FixTag.L2_IsOrderBook;
        public const FixTag L2_IsQuoteRequired = FixTag.L2_IsQuoteRequired;
        public const FixTag L2_RICCode = FixTag.L2_RICCode;
        public const FixTag L2_RICCodeFutures = FixTag.L2_RICCodeFutures;
        public const FixTag L2_RICCodeMultileg = FixTag.L2_RICCodeMultileg;
        public const FixTag L2_SOR_Exchange = FixTag.L2_SOR_Exchange;
        public const FixTag MIN_TICK_INCREMENT_STRUCTURE_TYPE = FixTag.MIN_TICK_INCREMENT_STRUCTURE_TYPE;
        public const FixTag MTFTicker = FixTag.MTFTicker;
    }

    /// <summary>
    /// Instrument tags under the short names the instrument database uses; each is the FixTag it names.
    /// </summary>
    public static class Tags
    {
        public const FixTag AbbreviatedSymbol = FixTag.AbbreviatedSymbol;
        public const FixTag BulletSecurityType = FixTag.BulletSecurityType;
        public const FixTag Currency = FixTag.Currency;
        public const FixTag IssuersStockCode = FixTag.IssuersStockCode;
        public const FixTag PotentialDayTrade = FixTag.PotentialDayTrade;
        public const FixTag SecurityID = FixTag.SecurityID;
        public const FixTag StrategyDescription = FixTag.StrategyDescription;
        public const FixTag SymbolSfx = FixTag.SymbolSfx;
    }
}
