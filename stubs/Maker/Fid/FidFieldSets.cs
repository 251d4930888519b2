// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
namespace CALRIRIX.GeneralFunctionLibrary.Fid
{
    /// <summary>
    /// Level 1 fields a currency rate subscription asks for.
    /// </summary>
    public static class Fields
    {
        public const FidTag BEST_BID_F = FidTag.bbid;
        public const FidTag BEST_ASK_F = FidTag.bask;
        public const FidTag MID_POINT_F = FidTag.midp;
        public const FidTag INTERNAL_SCALING_F = FidTag.InternalScalingFactor;
    }

    /// <summary>
    /// Depth fields of the order-book feeds (SETS and MTF market models).
    /// </summary>
    public static class FidTags
    {
        /// <summary>The market model field ('dstl'); its value names the depth parser.</summary>
        public const FidTag IND52W_DATE = (FidTag)1819571044;
        public const FidTag DEPTH_VERSION = (FidTag)1201;
        public const FidTag BID_MM = (FidTag)1202;
        public const FidTag ASK_MM = (FidTag)1203;
        public const FidTag CLIENT_INFO = (FidTag)1204;
        public const FidTag DISCLOSED_VOLUME = (FidTag)1205;
        public const FidTag PRICE_D = (FidTag)1206;
        public const FidTag PRICE_S = (FidTag)1207;
        public const FidTag PRICE_T = (FidTag)1208;
        public const FidTag CFI_UL = (FidTag)1209;
        public const FidTag ELECTRONIC_SERVICES_STATUS = (FidTag)1210;
        public const FidTag BIDOFFER = (FidTag)1211;
    }

    /// <summary>
    /// Fields of the full-book (Invision) feed, numbered as the market data tags the full-book
    /// parser refers to (270 price, 271 size, 269 entry type, 278 entry id).
    /// </summary>
    public static class InvisionMessageTag
    {
        public const FidTag ENTRY_TYPE = (FidTag)269;
        public const FidTag PRICE = (FidTag)270;
        public const FidTag SIZE = (FidTag)271;
        public const FidTag ITEM_ID = (FidTag)278;
        public const FidTag UNUSED_MESSAGE = (FidTag)1301;
    }
}
