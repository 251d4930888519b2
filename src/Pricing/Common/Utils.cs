using System;
using System.Globalization;
using System.Threading;

namespace CALRIRIX.Business.Pricing.Common
{
    /// <summary>
    /// Reads numbers from feed and FIX text, which always uses '.' as the decimal point.
    /// </summary>
    public static class Utils
    {
        private static readonly CultureInfo GB = CultureInfo.GetCultureInfo("en-GB");

        /// <summary>
        /// Zero for empty or unreadable text.
        /// </summary>
        public static decimal GetDecimal(string value)
        {
            decimal result;
            return decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : decimal.Zero;
        }

        /// <summary>
        /// NaN for empty or unreadable text.
        /// </summary>
        public static double GetDouble(string value)
        {
            double result;
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : double.NaN;
        }

        /// <summary>
        /// The whole part of the number; zero for empty or unreadable text.
        /// </summary>
        public static long GetLong(string value)
        {
            long result;
            if (long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
                return result;

            decimal number;
            if (decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number) && number >= long.MinValue && number <= long.MaxValue)
                return (long)decimal.Truncate(number);

            return 0;
        }

        /// <summary>
        /// Makes the current thread format and parse numbers and dates the GB way.
        /// </summary>
        public static void SetLocaleToGB()
        {
            Thread.CurrentThread.CurrentCulture = GB;
        }
    }
}
