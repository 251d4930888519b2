// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
using System;
using System.Globalization;

namespace CALRIRIX.GeneralFunctionLibrary
{
    /// <summary>
    /// Reads the period (maturity) of an OTC instrument from its strategy description, a
    /// '#'-separated list whose fourth field is the period ("a#b#c#JUN-24#e#S"). Text with no '#'
    /// is taken as the period itself.
    /// </summary>
    public static class PeriodFormatter
    {
        private static readonly string[] MonthFormats =
        {
            "MMMyy", "MMM-yy", "MMM yy", "MMMyyyy", "MMM-yyyy", "MMM yyyy", "yyyyMM", "yyyy-MM"
        };

        private static readonly string[] DayFormats =
        {
            "yyyyMMdd", "yyyy-MM-dd", "dd-MMM-yy", "dd-MMM-yyyy", "ddMMMyy", "dd MMM yy", "dd/MM/yyyy"
        };

        /// <summary>
        /// The period for display: a month code becomes "Jun-24", a day becomes "21-Jun-24", and
        /// anything else (DFB, UNDATED, ...) is returned as written. Empty when there is no period.
        /// </summary>
        public static string ParseAndFormatPeriod(string strategyDescription)
        {
            string period = ExtractPeriod(strategyDescription);
            if (period.Length == 0)
                return period;

            DateTime date;
            const DateTimeStyles styles = DateTimeStyles.AllowWhiteSpaces;
            if (DateTime.TryParseExact(period, DayFormats, CultureInfo.InvariantCulture, styles, out date))
                return date.ToString("dd-MMM-yy", CultureInfo.InvariantCulture);
            if (DateTime.TryParseExact(period, MonthFormats, CultureInfo.InvariantCulture, styles, out date))
                return date.ToString("MMM-yy", CultureInfo.InvariantCulture);
            return period;
        }

        /// <summary>
        /// The period only, as written in the description, in upper case. Empty when there is none.
        /// </summary>
        public static string ParseAndFormatPeriodSimple(string strategyDescription)
        {
            return ExtractPeriod(strategyDescription).ToUpperInvariant();
        }

        private static string ExtractPeriod(string strategyDescription)
        {
            if (string.IsNullOrWhiteSpace(strategyDescription))
                return string.Empty;
            if (strategyDescription.IndexOf('#') < 0)
                return strategyDescription.Trim();
            string[] fields = strategyDescription.Split('#');
            return fields.Length > 3 ? fields[3].Trim() : string.Empty;
        }
    }
}
