using CALRIRIX.Business.Pricing.Common;
using CALRIRIX.Business.Pricing.Common.Interfaces;
using CALRIRIX.Business.Pricing.L1.Tier;
using CALRIRIX.GeneralFunctionLibrary.Fid;
using System;
using System.Linq;

namespace CALRIRIX.Business.Pricing.L1
{
    /// <summary>
    /// Level 1 Pricing representation
    /// </summary>
    public class PriceDataL1 : IPriceDataL1, IPriceData, ICloneable
    {

        /// <summary>
        /// _UnsolicitedFieldsCounter is a internal used static variable, that helps to control 
        /// how many unsolicited events those to be fired based on the Fid Count in the fix message
        /// </summary>
        public static long _UnsolicitedFieldsCounter = 0;


        #region Local Variables.

        /// <summary>
        /// Indicates the highest price that a buyer is willing to pay.
        /// </summary>
        private double _bestBid;

        /// <summary>
        /// Text form of the best bid price.
        /// </summary>
        private string _bestBidText;

        /// <summary>
        /// Indicates the lowest price that a seller is willing to accept.
        /// </summary>
        private double _bestAsk;

        /// <summary>
        /// Text form of the best ask price.
        /// </summary>
        private string _bestAskText;

        /// <summary>
        /// _MidPrice is the average of the best bid price and the best ask price.
        /// </summary>
        private double _midPrice;

        /// <summary>
        /// _TradeHigh is the highest price at which a security has traded in the time period covered
        /// </summary>
        private double _tradeHigh;

        /// <summary>
        /// _TradeLow is the lowest price at which a security has traded in the time period covered
        /// </summary>
        private double _tradeLow;

        /// <summary>
        /// _TradeTime is the time at which the trade took place.
        /// </summary>
        private string _tradeTime;

        /// <summary>
        /// _bestAskVolume
        /// </summary>
        private decimal _bestAskVolume;

        /// <summary>
        /// _bestBidVolume
        /// </summary>
        private decimal _bestBidVolume;

        /// <summary>
        /// Net price change of trade price from the previous closing price.
        /// </summary>
        private double _lastPriceNetChangeOnDay;

        /// <summary>
        /// _ClosingPrice for previous day
        /// </summary>
        private double _closingPrice;

        /// <summary>
        /// Opening price after the market has opened.
        /// </summary>
        private double _openingPrice;

        /// <summary>
        /// _ImpliedBestAskVolume implied
        /// </summary>
        private long _impliedBestAskVolume;

        /// <summary>
        /// Implied volume at the best bid price.
        /// </summary>
        private long _impliedBestBidVolume;

        /// <summary>
        /// Indiactes the implied best bid price.
        /// </summary>
        private double _impliedBestBid;

        /// <summary>
        /// Indicates the implied best ask price.
        /// </summary>
        private double _impliedBestAsk;

        /// <summary>
        /// Price of the most recent transaction.
        /// </summary>
        private double _lastTradePrice;

        /// <summary>
        /// Numbers of security traded in last trading.
        /// </summary>
        private long _lastTradeVolume;

        /// <summary>
        /// _TotalTradeVolume traded for this security
        /// </summary>
        private long _totalTradeVolume;

        /// <summary>
        /// Price change in percentage against closing price or trade price.
        /// </summary>
        private double _percentageNetChange;


        /// <summary>
        /// Indiactes the time at which the most recent quotation was firmed
        /// </summary>
        private string _updateTime;

        
        /// <summary>
        /// The SPS10 spread with the nominal price size.
        /// </summary>
        private double _publishedSpread;

        /// <summary>
        /// This is used to indicate the market status of the security in CROSSINGS, FIXEDPR, etc;..
        /// </summary>
        private long _nonControlledRiskDealFlag;

        /// <summary>
        /// _Base is The diff between Trade High-Low + the bid price
        /// </summary>
        private double _base;

        /// <summary>
        /// The sets trade high.
        /// </summary>
        private double _SetsTradeHigh;

        /// <summary>
        /// The sets trade low.
        /// </summary>
        private double _SetsTradeLow;

        /// <summary>
        /// The sets vol.
        /// </summary>
        private long _SETSVol;

        /// <summary>
        /// The match price.
        /// </summary>
        private double _matchPrice;

        /// <summary>
        /// The surplus volume.
        /// </summary>
        private long _surplusVolume;

        /// <summary>
        /// AuctionPrice
        /// </summary>
        private double _auctionPrice;

        /// <summary>
        /// AuctionVolume
        /// </summary>
        private long _auctionVolume;

        /// <summary>
        /// The date opening price.
        /// </summary>
        private string _DateOpeningPrice;

        /// <summary>
        /// The date closing price.
        /// </summary>
        private string _DateClosingPrice;

        /// <summary>
        /// The market status.
        /// </summary>
        private MarketStatus _MarketStatus;

        /// <summary>
        /// The trade at a last.
        /// </summary>
        private bool _tradeAtLast;

        /// <summary>
        /// The vwap.
        /// </summary>
        private double _VWAP;

        /// <summary>
        /// Sell Volume indicating the sell order market depth
        /// </summary>
        private long _sellVolume;

        /// <summary>
        /// Buy Volume indicating the buy order market depth
        /// </summary>
        private long _buyVolume;

        /// <summary>
        /// The timestamp.
        /// </summary>
        private long _timestamp;

        /// <summary>
        /// The ADF collection value.
        /// </summary>
        private string _adfcol1;

        /// <summary>
        /// The IPriceInSizeService.
        /// </summary>
        private readonly IPriceInSizeService priceInSizeService;

        /// <summary>
        /// The internal scaling factor.
        /// </summary>
        private double _internalScalingFactor;

        /// <summary>
        /// The scale factor.
        /// </summary>
        private decimal _scaleFactor;

        #endregion Local Variables.

        /// <summary>
        /// Only VWAP, market status and the two scaling factors get their unset markers here. Every
        /// other price starts at 0, not NaN, until Clear is called. UpdatePercentageNetChange
        /// treats 0 and NaN the same, so its result is the same in either case.
        /// </summary>
        public PriceDataL1(IPriceInSizeService priceInSizeService)
        {
            _VWAP = double.NaN;
            _MarketStatus = MarketStatus.Null;
            _internalScalingFactor = double.NaN;
            // new decimal(-1, -1, -1, true, 0) sets all 96 mantissa bits, negative, with scale 0,
            // which equals decimal.MinValue. Clear resets to the same value, so change both places
            // together if this marker changes.
            _scaleFactor = new decimal(-1, -1, -1, true, 0) ;
            this.priceInSizeService = priceInSizeService;
        }

        #region Properties
        /// <summary>
        /// Bid price.
        /// </summary>
        public double BestBid
        {
            get { return _bestBid; }
            set
            {
                _bestBid = value;
            }
        }

        public string BestBidText
        {
            get { return _bestBidText; }
            internal set { _bestBidText = value; }
        }

        /// <summary>
        /// Ask Price.
        /// </summary>
        public double BestAsk
        {
            get { return _bestAsk; }
            set
            {
                _bestAsk = value;
            }
        }

        public string BestAskText
        {
            get { return _bestAskText; }
            internal set { _bestAskText = value; }
        }

        /// <summary>
        /// Set only from the feed. When it is non-zero it takes precedence over
        /// LastPriceNetChangeOnDay in UpdatePercentageNetChange.
        /// </summary>
        public double MidPrice
        {
            get { return _midPrice; }
            internal set { _midPrice = value; }
        }

        /// <summary>
        /// Trade high.
        /// </summary>
        public double TradeHigh
        {
            get { return _tradeHigh; }
            internal set { _tradeHigh = value; }
        }

        /// <summary>
        /// Trade low.
        /// </summary>
        public double TradeLow
        {
            get { return _tradeLow; }
            internal set { _tradeLow = value; }
        }

        /// <summary>
        /// TradeTime is the time the trade took place
        /// </summary>
        public string TradeTime
        {
            get { return _tradeTime; }
            internal set { _tradeTime = value; }
        }

        /// <summary>
        /// Ask size.
        /// </summary>
        public decimal BestAskVolume
        {
            get { return _bestAskVolume; }
            set { _bestAskVolume = value; }
        }

        /// <summary>
        /// Bid Volume.
        /// </summary>
        public decimal BestBidVolume
        {
            get { return _bestBidVolume; }
            set { _bestBidVolume = value; }
        }


        /// <summary>
        /// Net price change of trade price from the previous closing price.
        /// </summary>
        public double LastPriceNetChangeOnDay
        {
            get { return _lastPriceNetChangeOnDay; }
            set { _lastPriceNetChangeOnDay = value; }
        }


        /// <summary>
        /// Adjusted close.
        /// </summary>
        public double AdjustedClose { get; set; }

        /// <summary>
        /// Closing price.
        /// </summary>
        public double ClosingPrice
        {
            get { return _closingPrice; }
            set { _closingPrice = value; }
        }

        /// <summary>
        /// Opening price.
        /// </summary>
        public double OpeningPrice
        {
            get { return _openingPrice; }
            internal set { _openingPrice = value; }
        }

        /// <summary>
        /// Implied ask size.
        /// </summary>
        public long ImpliedBestAskVolume
        {
            get { return _impliedBestAskVolume; }
            internal set { _impliedBestAskVolume = value; }
        }

        /// <summary>
        /// Implied bid size.
        /// </summary>
        public long ImpliedBestBidVolume
        {
            get { return _impliedBestBidVolume; }
            internal set { _impliedBestBidVolume = value; }
        }

        /// <summary>
        /// Implied bid price.
        /// </summary>
        public double ImpliedBestBid
        {
            get { return _impliedBestBid; }
            internal set { _impliedBestBid = value; }
        }

        /// <summary>
        /// Implied ask price.
        /// </summary>
        public double ImpliedBestAsk
        {
            get { return _impliedBestAsk; }
            internal set { _impliedBestAsk = value; }
        }

        /// <summary>
        /// Last trade price.
        /// </summary>
        public double LastTradePrice
        {
            get { return _lastTradePrice; }
            set { _lastTradePrice = value; }
        }

        /// <summary>
        /// Last trade volume.
        /// </summary>
        public long LastTradeVolume
        {
            get { return _lastTradeVolume; }
            set { _lastTradeVolume = value; }
        }

        public long TotalTradeVolume
        {
            get { return _totalTradeVolume; }
            internal set { _totalTradeVolume = value; }
        }

        /// <summary>
        /// Written only by UpdatePercentageNetChange. The value is already a percentage, so 2.5
        /// means 2.5%, not 0.025.
        /// </summary>
        public double PercentageNetChange
        {
            get { return _percentageNetChange; }
            internal set { _percentageNetChange = value; }
        }
        


        /// <summary>
        /// UpdateTime
        /// </summary>
        public string UpdateTime
        {
            get { return _updateTime; }
            internal set { _updateTime = value; }
        }

        /// <summary>
        /// Spread computed by Level 1 pricing.
        /// </summary>
        public double PublishedSpread
        {
            get { return _publishedSpread; }
            internal set { _publishedSpread = value; }
        }

        /// <summary>
        /// This is used to indicate the market status of the security in CROSSINGS, FIXEDPR, etc;..
        /// </summary>
        public long NonControlledRiskDealFlag
        {
            get { return _nonControlledRiskDealFlag; }
            internal set { _nonControlledRiskDealFlag = value; }
        }

        /// <summary>
        /// Volume weighted average price.
        /// </summary>
        public double VWAP
        {
            get { return _VWAP; }
            internal set { _VWAP = value; }
        }

        /// <summary>
        /// _Base is The diff between Trade High-Low + the bid price
        /// </summary>
        public double Base
        {
            get { return _base; }
            internal set { _base = value; }
        }

        /// <summary>
        /// Trade high since last SETS Auction.
        /// </summary>
        public double SETSTradeHigh
        {
            get { return _SetsTradeHigh; }
            internal set { _SetsTradeHigh = value; }
        }

        /// <summary>
        /// Trade low since last SETS Auction.
        /// </summary>
        public double SETSTradeLow
        {
            get { return _SetsTradeLow; }
            internal set { _SetsTradeLow = value; }
        }

        /// <summary>
        /// Total volume traded owned by SETS.
        /// </summary>
        public long SETSVol
        {
            get { return _SETSVol; }
            internal set { _SETSVol = value; }
        }

        /// <summary>
        /// Get the net change from the provided price to current trade high.
        /// </summary>
        /// <param name="startPrice"></param>
        /// <returns></returns>
        public double HiNetchange(double startPrice,bool sets)
        {
            // The sets flag selects the SETS high instead of the overall high. For example, a high
            // of 105 and a start of 100 gives 5.
            var currentPrice = sets == true ? SETSTradeHigh : TradeHigh;

            // A high of zero or below counts as no trade yet and gives 0. A NaN high passes this
            // test, since NaN <= 0 is false, and the result is NaN.
            if (currentPrice <= 0.0)
                return 0.0;

            // A start price of exactly zero gives NaN rather than the whole high.
            return startPrice == 0.0 ? Double.NaN : currentPrice - startPrice;
        }

        /// <summary>
        /// Get the net change from the provided price to current trade low.
        /// </summary>
        /// <param name="startPrice"></param>
        /// <returns></returns>
        public double LoNetchange(double startPrice, bool sets)
        {
            // For example, a low of 95 and a start of 100 gives -5.
            var currentPrice = sets == true ? SETSTradeLow : TradeLow;
            if (currentPrice <= 0.0)
                return 0.0;

            // Math.Abs(x) < Double.Epsilon holds only for 0 and -0, so this is the same zero test
            // as in HiNetchange.
            return Math.Abs(startPrice - 0.0) < Double.Epsilon ? Double.NaN : currentPrice - startPrice;
        }
        
        /// <summary>
        /// Match price.
        /// </summary>
        public double MatchPrice
        {
            get { return _matchPrice; }
            set { _matchPrice = value; }
        }

        /// <summary>
        /// Volume of surplus match.
        /// </summary>
        public long SurplusVolume
        {
            get { return _surplusVolume; }
            set { _surplusVolume = value; }
        }

        public double AuctionPrice
        {
            get { return _auctionPrice; }
            set { _auctionPrice = value; }
        }

        public long AuctionVolume
        {
            get { return _auctionVolume; }
            set { _auctionVolume = value; }
        }

        /// <summary>
        /// Date of the previous opening price.
        /// </summary>
        public string DateOpeningPrice
        {
            get { return _DateOpeningPrice; }
            internal set { _DateOpeningPrice = value; }
        }

        /// <summary>
        /// Date of the previous closing price.
        /// </summary>
        public string DateClosingPrice
        {
            get { return _DateClosingPrice; }
            internal set { _DateClosingPrice = value; }
        }

        /// <summary>
        /// Status of the market.
        /// </summary>
        public MarketStatus MarketStatus
        {
            get { return _MarketStatus; }
            internal set { _MarketStatus = value; }
        }

        /// <summary>
        /// whether the last trade occurred at last.
        /// </summary>
        public bool TradeAtLast
        {
            get { return _tradeAtLast; }
            set { _tradeAtLast = value; }
        }

        #endregion

        #region Methods

        #region ICloneable Members

        public object Clone()
        {
            // This is a shallow copy. All price fields are value types or immutable strings, so
            // the copy does not follow later feed updates. The price-in-size service reference is
            // shared between the copies.
            return this.MemberwiseClone();
        }

        #endregion

        #region IPriceData Members

        /// <summary>
        /// Updates the supplied information into this price data.
        /// </summary>
        /// <param name="field"></param>
        /// <param name="value"></param>
        /// <param name="epic">The epic.</param>
        /// <returns>true, if the data was successfully updated.</returns>
        public bool Update(FidTag field, string value, string epic)
        {
            return UpdateInternal(field, value, epic);
        }

        /// <summary>
        /// UpdateInternal
        /// </summary>
        /// <param name="field"></param>
        /// <param name="value"></param>
        /// <param name="epic">The epic.</param>
        /// <returns></returns>
        private bool UpdateInternal(FidTag field, string value, string epic)
        {
            // Returns true whenever the tag is recognised, even if the value did not change, and
            // false for any other tag. Callers OR these results to decide whether to notify, so a
            // new case here also makes that tag trigger notifications.
            switch (field)
            {
                case FidTag.BestBid:
                    // Both the parsed number and the feed text are kept, so the price can be shown
                    // exactly as it was sent.
                    BestBid = value.GetDouble();
                    BestBidText = value;
                    return true;
                case FidTag.BestAsk:
                    BestAsk = value.GetDouble();
                    BestAskText = value;
                    return true;
                case FidTag.MidPrice:
                    MidPrice = value.GetDouble();
                    return true;
                case FidTag.TradeHigh:
                    TradeHigh = value.GetDouble();
                    return true;
                case FidTag.TradeLow:
                    TradeLow = value.GetDouble();
                    return true;
                case FidTag.TradeTime:
                    TradeTime = value;
                    return true;
                case FidTag.BestAskVolume:
                    BestAskVolume = value.GetDecimal();
                    return true;
                case FidTag.BestBidVolume:
                    BestBidVolume = value.GetDecimal();
                    return true;
                case FidTag.LastPriceNetChangeOnDay:
                    LastPriceNetChangeOnDay = value.GetDouble();
                    return true;
                case FidTag.AdjustedClose:
                    AdjustedClose = value.GetDouble();
                    return true;
                case FidTag.ClosingPrice:
                    ClosingPrice = value.GetDouble();
                    return true;
                case FidTag.DateClosingPrice:
                    DateClosingPrice = value;
                    return true;
                case FidTag.OpeningPrice:
                    OpeningPrice = value.GetDouble();
                    return true;
                case FidTag.DateOpeningPrice:
                    DateOpeningPrice = value;
                    return true;
                case FidTag.ImpliedBestBidVolume:
                    ImpliedBestBidVolume = value.GetLong();
                    return true;
                case FidTag.ImpliedBestAskVolume:
                    ImpliedBestAskVolume = value.GetLong();
                    return true;
                case FidTag.ImpliedBestAsk:
                    ImpliedBestAsk = value.GetDouble();
                    return true;
                case FidTag.ImpliedBestBid:
                    ImpliedBestBid = value.GetDouble();
                    return true;
                case FidTag.LastTradePrice:
                    LastTradePrice = value.GetDouble();
                    return true;
                case FidTag.LastTradeVolume:
                    LastTradeVolume = value.GetLong();
                    return true;
                case FidTag.UpdateTime:
                    UpdateTime = value;
                    return true;
                case FidTag.TradeVolume:
                    // The TradeVolume tag fills TotalTradeVolume, not LastTradeVolume.
                    TotalTradeVolume = value.GetLong();
                    return true;
                case FidTag.PublishedSpread:
                    PublishedSpread = value.GetDouble();
                    return true;
                case FidTag.NonControlledRiskDealFlag:
                    NonControlledRiskDealFlag = value.GetLong();
                    // This tag also overwrites MarketStatus by casting the flag. MarketState
                    // writes MarketStatus as well, so whichever of the two is applied later in a
                    // message wins.
                    MarketStatus = (MarketStatus)(int)NonControlledRiskDealFlag;
                    return true;
                case FidTag.VWAP:
                    VWAP = value.GetDouble();
                    return true;
                case FidTag.SETSVol:
                    SETSVol = value.GetLong();
                    return true;
                case FidTag.SETSBase:
                    Base = value.GetDouble();
                    return true;
                case FidTag.MarketState:
                    MarketStatus = value.GetMarketStatus();
                    return true;
                case FidTag.TradingState:
                    TradeAtLast = value.GetMarketStatusTradeAtLast();
                    return true;
                case FidTag.MatchPrice:
                    MatchPrice = value.GetDouble();
                    return true;
                case FidTag.SurplusVolume:
                    SurplusVolume = value.GetLong();
                    return true;
                case FidTag.AuctionPrice:
                    AuctionPrice = value.GetDouble();
                    return true;
                case FidTag.AuctionVolume:
                    AuctionVolume = value.GetLong();
                    return true;
                case FidTag.SellVolume:
                    SellVolume = value.GetLong();
                    return true;
                case FidTag.BuyVolume:
                    BuyVolume = value.GetLong();
                    return true;
                case FidTag.SETSTradeHigh:
                    SETSTradeHigh = value.GetDouble();
                    return true;
                case FidTag.SETSTradeLow:
                    SETSTradeLow = value.GetDouble();
                    return true;
                case FidTag.ScaleFactor:
                    ScaleFactor = value.GetDecimal();
                    return true;
                case FidTag.InternalScalingFactor:
                    InternalScalingFactor = value.GetDouble();
                    return true;
                case FidTag.Timestamp:
                    Timestamp = value.GetLong();
                    return true;
                case FidTag.ADFCOL1:
                    ADFCOL1 = value;
                    return true;
                case FidTag.LiquidityLadder:
                    // The ladder is not stored in this object. It is passed to the price-in-size
                    // service together with the epic read from the same message.
                    priceInSizeService.UpdatePriceInSizeTierLadder(value, epic);
                    return true;
            }

            // Unknown tags leave every field as it was.
            return false;
        }

        #endregion

        /// <summary>
        /// Recomputes PercentageNetChange from the current fields and returns true only when the
        /// value changed. Call it after all fields of a message have been applied, so it works from
        /// the final prices.
        /// </summary>
        public bool UpdatePercentageNetChange()
        {
            // percentage change of last trade
            double newpercent = 0;


            double baseprice = 0;

            // double.Equals returns true for NaN, whereas == is false for NaN. Zero also counts as
            // unset. The base is the close if set, otherwise the open, otherwise 0.
            if (ClosingPrice.Equals(double.NaN) || ClosingPrice == 0)
            {
                if (false == OpeningPrice.Equals(double.NaN) && OpeningPrice != 0)
                {
                    baseprice = OpeningPrice;
                }
            }
            else
                baseprice = ClosingPrice;


            // The mid price is used when it is set. For example, a close of 200 and a mid of 205
            // gives (205 - 200) / 200 * 100 = 2.5.
            if (MidPrice.Equals(double.NaN) || MidPrice == 0)
            {
                // Without a mid price the net change is used. For example, a close of 200 and a
                // net change of -4 gives -4 / 200 * 100 = -2. When neither is set, the result
                // stays 0.
                if (false == LastPriceNetChangeOnDay.Equals(double.NaN) && LastPriceNetChangeOnDay != 0)
                {
                    newpercent = LastPriceNetChangeOnDay / baseprice * 100.0;
                }
            }
            else
                newpercent = (MidPrice - baseprice) / baseprice * 100.0;


            // Clear leaves the stored value as NaN, and NaN != 0 is true, so the first call after
            // Clear always reports a change.
            if (newpercent != PercentageNetChange)
            {
                PercentageNetChange = newpercent;

                return true;
            }

            return false;

        }

        #endregion

        #region Global Methods inherited from IPriceData

        /// <summary>
        /// Clear all price fields
        /// </summary>
        public void Clear()
        {
            // Prices are reset to NaN and volumes to 0. Base, auction price and volume, the two
            // date strings, TradeAtLast, ADFCOL1 and AdjustedClose keep their values.
            _bestBid = double.NaN;
            _bestAsk = double.NaN;
            _bestBidVolume = 0;
            _bestAskVolume = 0;
            _closingPrice = double.NaN;
            _impliedBestAsk = double.NaN;
            _impliedBestAskVolume = 0;
            _impliedBestBid = double.NaN;
            _impliedBestBidVolume = 0;
            _lastPriceNetChangeOnDay = double.NaN;
            _lastTradePrice = double.NaN;
            _lastTradeVolume = 0;
            _MarketStatus = MarketStatus.Null;
            _matchPrice = double.NaN;
            _midPrice = double.NaN;
            _nonControlledRiskDealFlag = 0;
            _openingPrice = double.NaN;
            _percentageNetChange = double.NaN;
            _publishedSpread = double.NaN;
            _SetsTradeHigh = double.NaN;
            _SetsTradeLow = double.NaN;
            _SETSVol = 0;
            _surplusVolume = 0;
            _totalTradeVolume = 0;
            _tradeHigh = double.NaN;
            _tradeLow = double.NaN;
            _tradeTime = null;
            _updateTime = null;
            _VWAP = double.NaN;
            _buyVolume = 0;
            _sellVolume = 0;
            // This is the same marker as in the constructor, decimal.MinValue.
            _scaleFactor = new decimal(-1, -1, -1, true, 0);
            _internalScalingFactor = double.NaN;
            _timestamp = 0;
        }

        /// <summary>
        /// Sell Volume.
        /// </summary>
        public long SellVolume
        {
            get { return _sellVolume; }
            set { _sellVolume = value; }
        }

        /// <summary>
        /// Buy Volume.
        /// </summary>
        public long BuyVolume
        {
            get { return _buyVolume; }
            set { _buyVolume = value; }
        }

        /// <summary>
        /// Internal Scaling Factor
        /// </summary>
        public double InternalScalingFactor
        {
            get { return _internalScalingFactor; }
            set { _internalScalingFactor = value; }
        }

        /// <summary>
        /// Scaling Factor
        /// </summary>
        public decimal ScaleFactor
        {
            get { return _scaleFactor; }
            set { _scaleFactor = value; }
        }
        /// <summary>
        /// Timestamp
        /// </summary>
        public long Timestamp
        {
            get { return _timestamp; }
            set { _timestamp = value; }
        }

        /// <summary>
        /// ADF Collection
        /// </summary>
        public string ADFCOL1
        {
            get { return _adfcol1; }
            set { _adfcol1 = value; }
        }

        #endregion
    }
}
