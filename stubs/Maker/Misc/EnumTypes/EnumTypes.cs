// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
using System.ComponentModel;

namespace CALRIRIX.GeneralFunctionLibrary.EnumTypes
{
    /// <summary>
    /// Side of a trade. The values are the FIX Side (54) codes, so a side can be sent as its number
    /// and parsed back from "1", "2" or "5". The other names are spellings of the same three sides
    /// (aliases share a value); every "no side" spelling is 0.
    /// </summary>
    public enum TradeDirection : byte
    {
        /// <summary>No side chosen.</summary>
        None = 0,
        Undefined = None,
        Unknown = None,
        NA = None,
        blank = None,
        /// <summary>Stop basis left unselected (the stop order then sends no basis).</summary>
        Ignore = None,

        Buy = 1,
        bought = Buy,
        EBuy = Buy,
        TRADE_DIRECTION_BUY = Buy,

        Sell = 2,
        Sale = Sell,
        sold = Sell,
        ESell = Sell,
        /// <summary>The offer side of a depth ladder: the side that sells.</summary>
        Ask = Sell,

        SellShort = 5
    }

    /// <summary>
    /// Direction symbols of a position, read through their Description: "+" is long, "-" is short.
    /// A CALL is held long (valued at the bid), a PUT short (valued at the ask).
    /// </summary>
    public enum TradeDirectionSymbol
    {
        [Description("+")]
        Buy = 1,

        [Description("+")]
        CALL = Buy,

        [Description("-")]
        PUT = 2
    }

    /// <summary>
    /// Currency handed to the price-in-size service. CALRIRIX.Business names no member of it.
    /// </summary>
    public enum Currency
    {
    }

    /// <summary>
    /// Stop type handed to the price-in-size service. CALRIRIX.Business names no member of it.
    /// </summary>
    public enum EStopTypes
    {
    }
}
