/*
 * Turns a list of "limit:distance" strings into a table of price bands and answers how far an
 * entered price may sit from the current one. The constructor fills the table once.
 * DistanceAllowed picks the band for a current price, and CalculatePriceDistance gives the gap
 * that callers compare against it. Subclasses override the gap calculation and the unit appended
 * to DistanceText.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace CALRIRIX.Business.OrderManager.PriceDistanceRules
{
    public class PriceDistanceRulesBase : IPriceDistanceRules
    {
        protected string _distanceText;
        private readonly Dictionary<Int32, Decimal> _dicValues;
        private double _marketPrice;

        public PriceDistanceRulesBase(String[] values)
        {
            _dicValues = new Dictionary<Int32, Decimal>();

            LoadValues(values);
        }

        public virtual string DistanceText
        {
            get { return _distanceText; }
            set { _distanceText = value; }
        }

        public double MarketPrice
        {
            get { return _marketPrice; }
            set { _marketPrice = value; }
        }

        /// <summary>
        /// Starts from the limit-0 entry, then scans entries in the order the strings were added
        /// and takes the first limit above the current price. With EquityValues and a price of 150,
        /// limits 20 and 100 fail and 500 matches, so 7 is returned. A price of 6000 passes every
        /// limit and keeps the limit-0 value, 1. A table with no limit-0 entry throws
        /// KeyNotFoundException here.
        /// </summary>
        public virtual double DistanceAllowed(double currentPrice)
        {
            var distance = _dicValues[0];

            foreach (var item in _dicValues)
            {
                if (currentPrice < item.Key)
                {
                    distance = item.Value;
                    break;
                }
            }

            return Convert.ToDouble(distance);
        }

        /// <summary>
        /// The gap is signed, so a selected price above the current price gives a negative gap,
        /// which always passes the &lt;= test in CheckPriceDistanceForInstrument.
        /// </summary>
        public virtual double CalculatePriceDistance(double currentPrice, double selectedPrice)
        {
            return currentPrice - selectedPrice;
        }

        private void LoadValues(String[] cValues)
        {
            foreach (var value in cValues)
            {
                // Each entry has the form "limit:distance", written with a '.' decimal point
                // (e.g. "5000:1.5"). A repeated limit keeps its first value.
                var kvp = value.Split(':');
                // A limit that is not an integer throws FormatException, and an entry with no ':'
                // fails on kvp[1].
                if (! _dicValues.ContainsKey( Convert.ToInt32( kvp[0] )))
                {
                    _dicValues.Add(Convert.ToInt32(kvp[0]), Convert.ToDecimal(kvp[1], CultureInfo.InvariantCulture));
                }
            }
        }
    }
}
