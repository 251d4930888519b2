// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
using System;
using System.Globalization;

namespace CALRIRIX.GeneralFunctionLibrary
{
    /// <summary>
    /// Culture-independent parsing of the numbers and dates found in server messages.
    /// </summary>
    public static class CommonUtils
    {
        private static readonly string[] DateFormats =
        {
            "yyyyMMdd-HH:mm:ss.fff",
            "yyyyMMdd-HH:mm:ss",
            "yyyyMMdd HH:mm:ss.fff",
            "yyyyMMdd HH:mm:ss",
            "yyyyMMddHH:mm:ss.fff",
            "yyyyMMddHHmmss",
            "yyyyMMdd",
            "yyyy-MM-ddTHH:mm:ss.FFFFFFFK",
            "yyyy-MM-dd HH:mm:ss.FFFFFFF",
            "yyyy-MM-dd",
            "dd/MM/yyyy HH:mm:ss.FFF",
            "dd/MM/yyyy HH:mm:ss",
            "dd/MM/yyyy"
        };

        /// <summary>
        /// Parses a number written with '.' as the decimal point and an optional sign or exponent.
        /// Null, blank or malformed text gives false and zero.
        /// </summary>
        public static bool TryParseDecimal(string text, out decimal value)
        {
            value = 0m;
            if (string.IsNullOrWhiteSpace(text))
                return false;
            return decimal.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// Parses a date and time in the FIX forms (yyyyMMdd-HH:mm:ss[.fff], yyyyMMdd) or ISO and
        /// day/month/year forms. Text without a zone is taken as UTC and the result is UTC.
        /// Null, blank or malformed text gives false and DateTime.MinValue.
        /// </summary>
        public static bool TryParseDate(string text, out DateTime value)
        {
            value = DateTime.MinValue;
            if (string.IsNullOrWhiteSpace(text))
                return false;
            const DateTimeStyles styles = DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal;
            string trimmed = text.Trim();
            if (DateTime.TryParseExact(trimmed, DateFormats, CultureInfo.InvariantCulture, styles, out value))
                return true;
            if (DateTime.TryParse(trimmed, CultureInfo.InvariantCulture, styles, out value))
                return true;
            value = DateTime.MinValue;
            return false;
        }
    }
}
