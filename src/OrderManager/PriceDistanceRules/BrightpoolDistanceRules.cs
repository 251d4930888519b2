using System;
using System.Collections.Generic;

namespace CALRIRIX.Business.OrderManager.PriceDistanceRules
{
    /// <summary>
    /// Price distance rules for Brightpool orders: the equity rules (percent away from the current
    /// price) over the Brightpool table, and a minimum order value in EUR.
    /// </summary>
    public class BrightpoolDistanceRules : EquityPriceDistanceRules, INotionalRule
    {
        /// <summary>
        /// The smallest order value, in EUR, Brightpool accepts.
        /// </summary>
        public const double MinimumNotionalInEUR = 10000;

        private const string Euro = "EUR";
        private const int MidRateStyle = 0;

        /// <summary>
        /// One converter per currency for the whole process: a converter keeps its rates subscribed,
        /// so the rate of a currency checked once is live for the next check.
        /// </summary>
        private static readonly Dictionary<string, CurrencyConverter> Converters = new Dictionary<string, CurrencyConverter>();

        public BrightpoolDistanceRules()
            : base(DistanceRulesValues.BrightPoolValues)
        {
        }

        public static bool IsNotionalAllowed(double notionalValueInEUR)
        {
            return notionalValueInEUR >= MinimumNotionalInEUR;
        }

        /// <summary>
        /// Price times size in EUR, at the mid rate. A price in a minor unit is first taken to its
        /// major currency (pence to pounds). NaN when the currency is unknown or its rate to EUR has
        /// not been received yet.
        /// </summary>
        public double CalculateNotionalValueInEUR(Currency currency, double price, decimal size)
        {
            if (currency == null || string.IsNullOrEmpty(currency.IsoCode))
                return double.NaN;

            double notional = price * Convert.ToDouble(size) / Currency.ConsiderationFactor(currency);

            Currency major = currency;
            if (currency.IsoCode == "GBX")
                major = CurrencyMap.Instance.GetCurrencyByName("GBP");
            if (major == null)
                return double.NaN;

            if (major.IsoCode == Euro)
                return notional;

            Currency euro = CurrencyMap.Instance.GetCurrencyByName(Euro);
            if (euro == null)
                return double.NaN;

            CurrencyConverter converter;
            lock (Converters)
            {
                if (!Converters.TryGetValue(major.IsoCode, out converter))
                {
                    converter = new CurrencyConverter(major, euro, MidRateStyle);
                    Converters.Add(major.IsoCode, converter);
                }
            }

            double rate = converter.Rate;
            if (!converter.IsRateValid || rate <= 0)
                return double.NaN;

            return notional * rate;
        }
    }
}
