using System;

namespace CALRIRIX.Business.Pricing.Common
{
    /// <summary>
    /// Reads the value of a price field (FID text) as a number or a market status.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// NaN for empty or unreadable text.
        /// </summary>
        public static double GetDouble(this string value)
        {
            return Utils.GetDouble(value);
        }

        /// <summary>
        /// Zero for empty or unreadable text.
        /// </summary>
        public static decimal GetDecimal(this string value)
        {
            return Utils.GetDecimal(value);
        }

        /// <summary>
        /// Zero for empty or unreadable text.
        /// </summary>
        public static long GetLong(this string value)
        {
            return Utils.GetLong(value);
        }

        /// <summary>
        /// The status number (or name) the feed sends; MarketStatus.Null when there is none.
        /// </summary>
        public static MarketStatus GetMarketStatus(this string value)
        {
            if (string.IsNullOrEmpty(value))
                return MarketStatus.Null;

            MarketStatus status;
            if (int.TryParse(value, out var number))
                return Enum.IsDefined(typeof(MarketStatus), number) ? (MarketStatus)number : MarketStatus.Null;

            return Enum.TryParse(value, true, out status) ? status : MarketStatus.Null;
        }

        /// <summary>
        /// True when the trading state the feed sends is "trade at last".
        /// </summary>
        public static bool GetMarketStatusTradeAtLast(this string value)
        {
            return GetMarketStatus(value) == MarketStatus.TradeAtLast;
        }
    }
}
