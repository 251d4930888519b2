/*
 * Holds the band tables and warning texts for price-distance checks, two static checks that apply
 * an IPriceDistanceRules, and three rule types. Equity rules measure the gap as a percentage of
 * the current price. Non-equity and US-account rules measure it in absolute points. Each rule type
 * appends its unit to DistanceText. CheckPriceDistanceForInstrument gets the allowed band, stores
 * it as text and compares the gap against it. CheckNotionalValue can only pass for rules that also
 * implement INotionalRule.
 */
using System;
using System.Globalization;
using System.Linq;



namespace CALRIRIX.Business.OrderManager.PriceDistanceRules
{
    public static class DistanceRulesValues
    {
        public const String PriceWarningText = "Price more than {0} away. \nProceed?";
        public const String LastTradedPriceWarningText = "The price entered is more than\n{0} away from the last traded price.\nDo you want to continue?";
        public const string StopLossMoreThan50PctAwayText = "Stoploss more than 50% away. Authorise?";
        
        public static readonly String[] UsValues = { "0:50" };
        /// <summary>
        /// Limits must rise from one entry to the next, with the limit-0 fallback last, because the
        /// lookup takes the first limit above the price. Here a price under 20 may move 25%, and
        /// one of 6000 only 1%.
        /// </summary>
        public static readonly String[] EquityValues = { "20:25", "100:10", "500:7", "1000:5", "5000:2", "0:1" };
        /// <summary>
        /// Used as points: a price of 300 may move 20, 800 may move 75, and anything from 15000 up
        /// may move 250.
        /// </summary>
        public static readonly String[] NonEquityValues = { "500:20", "15000:75", "0:250" };
        public static readonly String[] AuctionPeriodValues = { "0:40" };
        public static readonly String[] BrightPoolValues = { "20:15", "100:9", "500:6", "1000:4", "5000:1.5", "0:0.75" };
        public const String USAccountFollowupText = "US Account - please ensure accuracy. \nProceed?";
    }

    public static class DistanceRulesInjector
    {
        public static bool CheckPriceDistanceForInstrument(IPriceDistanceRules priceDistanceRules,
                                               double selectedPrice, double currentPrice)
        {
            var retVal = false;

            // Writing DistanceText here leaves the allowed band, with the rule's unit suffix such
            // as "7%", on the rules object after the call.
            var priceDistance = priceDistanceRules.DistanceAllowed(currentPrice);
            priceDistanceRules.DistanceText = priceDistance.ToString(CultureInfo.InvariantCulture);

            // A gap exactly equal to the allowed distance still passes.
            if (priceDistanceRules.CalculatePriceDistance(currentPrice, selectedPrice) <= priceDistance)
            {
                retVal = true;
            }

            return retVal;
        }
        

        /// <summary>
        /// Returns false for rules that do not implement INotionalRule and for a NaN notional.
        /// Otherwise the static BrightpoolDistanceRules.IsNotionalAllowed decides.
        /// </summary>
        public static bool CheckNotionalValue(IPriceDistanceRules priceDistanceRules, double price, decimal quantity, Currency currency)
        {
            var retVal = false;

            var brightpoolValidator = priceDistanceRules as INotionalRule;
            if (brightpoolValidator != null)
            {
                var notionalValue = brightpoolValidator.CalculateNotionalValueInEUR(currency, price, quantity);
                if (! Double.IsNaN(notionalValue))
                    if (BrightpoolDistanceRules.IsNotionalAllowed(notionalValue))
                        retVal = true;
            }
            return retVal;
        }
    }

    
    #region Equity Rules
    public class EquityPriceDistanceRules : PriceDistanceRulesBase
    {
        public EquityPriceDistanceRules(string[] values)
            : base(values)
        {
        }

        public override double CalculatePriceDistance(double currentPrice, double selectedPrice)
        {
            // Example: current price 200 and selected price 190 give (10 / 200) * 100 = 5.00. The
            // EquityValues band for 200 is 7, so the check passes. A current price of 0 produces
            // infinity or NaN, which fails the <= test.
            var result = Math.Round((currentPrice - selectedPrice) / currentPrice * 100, 2);

            // Made positive so prices above and below the current one are treated alike.
            result = result < 0 ? result * -1 : result;
            
            return result;
        }

        public override String DistanceText
        {
            get
            {
                return _distanceText;
            }
            set
            {
                // Each assignment starts from the new value, so the "%" suffix never stacks.
                _distanceText = value + "%";
            }
        }
    }
    #endregion
    #region NonEquity Rules
    public class NonEquityPriceDistanceRules : PriceDistanceRulesBase
    {
        public NonEquityPriceDistanceRules()
            : base(DistanceRulesValues.NonEquityValues)
        {
        }

        public NonEquityPriceDistanceRules(String[] rule)
            : base(rule)
        {
        }

        public override double CalculatePriceDistance(double currentPrice, double selectedPrice)
        {
            // Rounded to 4 places before the sign is dropped. For example, 99.25 against 100.5
            // gives 1.25 points.
            var result = Math.Round(currentPrice - selectedPrice, 4);

            result = result < 0 ? result * -1 : result;

            return result;
        }

        public override String DistanceText
        {
            get
            {
                return _distanceText;
            }
            set
            {
                _distanceText = value + " points";
            }
        }
    }
    #endregion
    #region US Account Rules
    public class USAccountPriceDistanceRules : PriceDistanceRulesBase
    {
        public USAccountPriceDistanceRules()
            : base(DistanceRulesValues.UsValues)
        {
        }

        public USAccountPriceDistanceRules(String[] values)
            : base(values)
        {
        }

        public override double CalculatePriceDistance(double currentPrice, double selectedPrice)
        {
            // Same measure as the non-equity rules, made positive with Math.Abs.
            var result = Math.Round(currentPrice - selectedPrice, 4);

            return Math.Abs(result);
        }

        public override String DistanceText
        {
            get { return _distanceText; }
            set { _distanceText = value + " points"; }
        }
    }
    #endregion
}
