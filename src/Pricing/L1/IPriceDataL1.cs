/*
 * Level-1 quote data for one instrument: best bid and ask with their text and volume forms,
 * implied prices, opening, closing, auction and trade figures, several volumes, market status,
 * scaling factors and timestamps. Update applies one FID field's string value for an epic and
 * returns a bool. HiNetchange and LoNetchange take a start price and a sets flag.
 */
using CALRIRIX.Business.Pricing.Common;
using CALRIRIX.Business.Pricing.Common.Interfaces;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fid;

namespace CALRIRIX.Business.Pricing.L1
{
    public interface IPriceDataL1 : IPriceData
    {

        string ADFCOL1
        {
            get;
            set;
        }

        double AdjustedClose
        {
            get;
            set;
        }
        double AuctionPrice
        {
            get; set;
        }
        long AuctionVolume
        {
            get; set;
        }

        double Base
        {
            get;
        }

        /// <summary>
        /// BestAsk can be set directly, but its text and volume forms have no setter.
        /// </summary>
        double BestAsk
        {
            get; set;
        }
        string BestAskText
        {
            get;
        }

        /// <summary>
        /// The best ask and bid volumes are decimal, while the other volumes here are long.
        /// </summary>
        decimal BestAskVolume
        {
            get;
        }
        double BestBid
        {
            get; set;
        }

        string BestBidText
        {
            get;
        }

        decimal BestBidVolume
        {
            get;
        }

        long BuyVolume
        {
            get; set;
        }

        double ClosingPrice
        {
            get;
        }

        /// <summary>
        /// The closing and opening price dates are strings, not DateTime values.
        /// </summary>
        string DateClosingPrice
        {
            get;
        }

        string DateOpeningPrice
        {
            get;
        }

        double ImpliedBestAsk
        {
            get;
        }

        long ImpliedBestAskVolume
        {
            get;
        }

        double ImpliedBestBid
        {
            get;
        }

        long ImpliedBestBidVolume
        {
            get;
        }

        /// <summary>
        /// InternalScalingFactor is a double and ScaleFactor is a decimal; they are two separate
        /// properties.
        /// </summary>
        double InternalScalingFactor
        {
            get; set;
        }

        double LastPriceNetChangeOnDay
        {
            get;
        }

        double LastTradePrice
        {
            get;
        }

        long LastTradeVolume
        {
            get;
        }

        /// <summary>
        /// MarketStatus includes negative values (Null at int.MinValue, Xcon at -2 and Universe at
        /// -1), so a status is not always zero or above.
        /// </summary>
        MarketStatus MarketStatus
        {
            get;
        }

        double MatchPrice
        {
            get; set;
        }

        double MidPrice
        {
            get;
        }

        // NCRD flag.  Set this to 1 to have the FX Calculator only consider controlled risk deals.
        long NonControlledRiskDealFlag
        {
            get;
        }

        double OpeningPrice
        {
            get;
        }

        double PercentageNetChange
        {
            get;
        }

        double PublishedSpread
        {
            get;
        }

        // Temporary variable to hold the Scale Factor for Lead month VFT stocks.
        decimal ScaleFactor
        {
            get; set;
        }

        long SellVolume
        {
            get; set;
        }

        double SETSTradeHigh
        {
            get;
        }

        double SETSTradeLow
        {
            get;
        }

        long SETSVol
        {
            get;
        }

        long SurplusVolume
        {
            get; set;
        }

        long Timestamp
        {
            get; set;
        }

        long TotalTradeVolume
        {
            get;
        }

        /// <summary>
        /// This bool is separate from the TradeAtLast value of MarketStatus.
        /// </summary>
        bool TradeAtLast
        {
            get; set;
        }

        double TradeHigh
        {
            get;
        }

        double TradeLow
        {
            get;
        }

        /// <summary>
        /// TradeTime and UpdateTime are strings as well.
        /// </summary>
        string TradeTime
        {
            get;
        }

        string UpdateTime
        {
            get;
        }

        double VWAP
        {
            get;
        }

        double HiNetchange(double startPrice, bool sets);


        double LoNetchange(double startPrice, bool sets);

        /// <summary>
        /// The FidTag selects the field, value is the raw string to apply, and epic names the
        /// instrument; the result is a bool.
        /// </summary>
        bool Update(FidTag field, string value, string epic);
    }
}
