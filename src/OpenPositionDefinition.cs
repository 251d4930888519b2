using System;
using System.Globalization;
using EnumTypes = CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.Business.Positions.XMLBinding;
using CALRIRIX.Business.ScaleFactor;

namespace CALRIRIX.Business
{
    /// <summary>
    /// device structure for open positions: the level, size, stop and limit are the position's
    /// open level, open size, stop loss and limit. Prices give its current price, consideration and
    /// profit and loss.
    /// </summary>
    public class OpenPositionDefinition : PositionDefinition, IOpenPositionDefinition
    {
        public OpenPositionDefinition(string strDealID, string strAccount, PosKeeperEntry entry, IUserManager userManager,
                                      IScaleFactorService scaleFactorService) : base(strDealID, strAccount, entry, userManager, scaleFactorService)
        {
        }

        #region Properties
        public override string Name
        {
            get { return GetAttribute("MarketName"); }
        }

        public override string Price
        {
            get { return GetAttribute("OpenLevel"); }
        }

        public override string StopPrice
        {
            get { return GetAttribute("StopLoss"); }
        }

        public override string LimitPrice
        {
            get { return GetAttribute("Limit"); }
        }

        public override string Quantity
        {
            get { return GetAttribute("OpenSize"); }
        }

        /// <summary>
        /// Zero when the open size is missing or not numeric.
        /// </summary>
        public decimal QuantityDecimal
        {
            get { return ParseOrZero(Quantity); }
        }

        public override string DealType
        {
            get { return GetAttribute("Unit"); }
        }

        public string LotSize
        {
            get { return GetAttribute("LotSize"); }
        }

        public string Prompt
        {
            get { return GetAttribute("Prompt"); }
        }

        public string MarketCommodity
        {
            get { return GetAttribute("MarketCommodity"); }
        }

        public string LRPremiumFactor
        {
            get { return GetAttribute("LRPremiumFactor"); }
        }

        public string Knockout
        {
            get { return DisplayKnockoutLevel; }
        }

        #endregion Properties

        /// <summary>
        /// No stop level (missing or "0") means no stop. Otherwise transaction type 3 is a
        /// guaranteed stop, a positive trailing increment a trailing stop, anything else a
        /// non-guaranteed stop.
        /// </summary>
        public override string StopType
        {
            get
            {
                if (ParseOrZero(StopPrice) == decimal.Zero)
                    return string.Empty;

                if (GetAttribute("TransactionType") == "3")
                    return "G";

                double dblTrailingStepIncrement;
                if (double.TryParse(TrailingStopIncrement, NumberStyles.Float, CultureInfo.InvariantCulture, out dblTrailingStepIncrement) &&
                    dblTrailingStepIncrement > 0.0)
                    return "T";

                return "N";
            }
        }

        /// <summary>
        /// The distance from the open level to the stop level; zero with no stop.
        /// </summary>
        public override decimal StopDistance
        {
            get
            {
                if (StopTypeEx == Business.StopType.None)
                    return decimal.Zero;

                decimal stopLevel = ParseOrZero(StopPrice);
                decimal openLevel = OpenLevelDecimal;
                return openLevel == decimal.MaxValue ? Math.Abs(stopLevel) : Math.Abs(openLevel - stopLevel);
            }
        }

        /// <summary>
        /// The open size, negative for a sell.
        /// </summary>
        public override decimal DepositSize
        {
            get { return bDirection ? QuantityDecimal : -QuantityDecimal; }
        }

        /// <summary>
        /// Contract deals count the lot size per contract; other deals count their size as it is.
        /// </summary>
        private decimal SizeMultiplier
        {
            get
            {
                decimal lotSize = ParseOrZero(LotSize);
                return IsContract && lotSize > 0 ? lotSize : 1m;
            }
        }

        #region Price updates
        protected override void UpdateCurrentPrice()
        {
            // A long (CALL) position is valued at the bid and a short (PUT) at the ask, each
            // multiplied by the instrument scale factor; MaxValue means no quote yet.
            var strTradeDir = Direction;
            if (strTradeDir == EnumHelper.GetEnumDescription(EnumTypes.TradeDirectionSymbol.CALL))
            {
                if (Bid != decimal.MaxValue)
                    CurrentPrice = Bid * ScaleFactor;
            }
            else if (strTradeDir == EnumHelper.GetEnumDescription(EnumTypes.TradeDirectionSymbol.PUT))
            {
                if (Ask != decimal.MaxValue)
                    CurrentPrice = Ask * ScaleFactor;
            }
        }

        protected override void UpdateConsideration()
        {
            if (CurrentPrice == decimal.MaxValue)
                return;

            Consideration = CurrentPrice * QuantityDecimal * SizeMultiplier;
            BaseCurrencyConsideration = ToBaseCurrency(Consideration);
        }

        /// <summary>
        /// The move since the previous close; for a position opened today, the move since opening.
        /// </summary>
        protected override void UpdateDailyPL()
        {
            decimal reference = Date == DateTime.Today ? OpenLevelDecimal :
                (ClosingPrice == decimal.MaxValue ? decimal.MaxValue : ClosingPrice * ScaleFactor);

            if (CurrentPrice == decimal.MaxValue || reference == decimal.MaxValue)
                return;

            DailyProfitLoss = (CurrentPrice - reference) * DepositSize * SizeMultiplier;
            BaseCurrencyDailyProfitLoss = ToBaseCurrency(DailyProfitLoss);
        }

        protected override void UpdatePL()
        {
            decimal openLevel = OpenLevelDecimal;
            if (CurrentPrice == decimal.MaxValue || openLevel == decimal.MaxValue)
                return;

            ProfitLoss = (CurrentPrice - openLevel) * DepositSize * SizeMultiplier;
            BaseCurrencyProfitLoss = ToBaseCurrency(ProfitLoss);
        }

        /// <summary>
        /// Profit and loss as a percentage of the opening value.
        /// </summary>
        protected override void UpdatePLPerc()
        {
            decimal openValue = Math.Abs(OpenLevelDecimal * QuantityDecimal * SizeMultiplier);
            if (ProfitLoss == decimal.MaxValue || OpenLevelDecimal == decimal.MaxValue || openValue == decimal.Zero)
                return;

            ProfitLossPerc = ProfitLoss / openValue * 100m;
        }
        #endregion Price updates

        /// <summary>
        /// Converts an amount in the order currency to the account's base currency; MaxValue while
        /// no valid rate is known.
        /// </summary>
        private decimal ToBaseCurrency(decimal amount)
        {
            if (OrderCurrencyName != null && OrderCurrencyName == BaseCurrencyName)
            {
                _isBaseCurrencyConversionValid = true;
                return amount;
            }

            var converter = OrderToBaseCurrencyConverter;
            _isBaseCurrencyConversionValid = converter != null && converter.IsRateValid;
            return _isBaseCurrencyConversionValid ? amount * (decimal)converter.Rate : decimal.MaxValue;
        }

        private static decimal ParseOrZero(string text)
        {
            decimal value;
            return decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : decimal.Zero;
        }
    }
}
