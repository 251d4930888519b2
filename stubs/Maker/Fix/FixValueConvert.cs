// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
using System;
using System.Globalization;

namespace CALRIRIX.GeneralFunctionLibrary.Fix
{
    /// <summary>
    /// Formats values as FIX field text (invariant culture).
    /// </summary>
    public static class FixValueConvert
    {
        /// <summary>
        /// A FIX UTC timestamp, e.g. 20240315-14:05:09.123.
        /// </summary>
        public static string From(DateTime value)
        {
            return value.ToString("yyyyMMdd-HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A FIX boolean: "Y"/"N", or "1"/"0" when numeric is true.
        /// </summary>
        public static string From(bool value, bool numeric)
        {
            if (numeric)
            {
                return value ? "1" : "0";
            }
            return value ? "Y" : "N";
        }

        public static string From(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Number text rewritten in invariant form ("1,5" typed in a comma culture gives "1.5"); text
        /// that is not a number is returned unchanged.
        /// </summary>
        public static string From(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            double number;
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number)
                || double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out number))
            {
                return From(number);
            }
            return value;
        }
    }
}
