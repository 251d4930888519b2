/*
 * Static helpers for instrument definitions: counting the decimal places of a price, choosing a
 * display symbol, classifying symbol suffixes, parsing expiry dates and reading a limited-risk
 * premium unit from text.
 */
using System;
using System.Globalization;
using CALRIRIX.Business.InstrumentDefinition.InstrumentTypes;
using CALRIRIX.GeneralFunctionLibrary.Extension;

namespace CALRIRIX.Business.InstrumentDefinition.Core.Misc
{
    public static class InstrumetHelperCls
    {
        /// <summary>
        /// Returns max when the price needs more than max places; otherwise returns the fewest
        /// places that reproduce it. For 1.25 with max 4, rounding to 4 places keeps 1.25, rounding
        /// to 0 or 1 place changes it and rounding to 2 does not, giving 2. For 1.23456 with max 3,
        /// rounding gives 1.235, which differs, so the result is 3.
        /// </summary>
        public static int CurDecimalPlaces(double price, int max)
        {
            double r = Math.Round(price, max);

            if (Math.Abs(r - price) > double.Epsilon)
            {
                return max;
            }

            int digits = 0;
            // Counts the fewest places at which r rounds to itself, never more than max.
            while (digits < max && Math.Round(r, digits) != r)
            {
                digits++;
            }

            return digits;
        }

        public static string GetDisplaySymbolFromInstrument(InstrumentDefinitionClass instrument)
        {
            if (instrument != null)
            {
                // Prefers SOR_Value and falls back to Symbol when SOR_Value is null or empty; a
                // null instrument gives empty text.
                return string.IsNullOrEmpty(instrument.SOR_Value) ? instrument.Symbol : instrument.SOR_Value;
            }

            return string.Empty;
        }

        public static bool IsOption(string symbolSfx)
        {
            return symbolSfx?.StartsWith("OPT_") == true;
        }

        public static bool IsTest(InstrumentDefinitionClass instrument)
        {
            return instrument != null && (instrument.SymbolSfx?.Contains("TST") == true || instrument is InstrumentDefinitionTEST);
        }

        public static bool IsBrightPoolExchange(string symbolSFX)
        {
            return !String.IsNullOrEmpty(symbolSFX) && symbolSFX.Equals("MTF_FEEDS", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsCurrencyExchange(string symbolSFX)
        {
            return !String.IsNullOrEmpty(symbolSFX) && symbolSFX.Equals("CUR", StringComparison.OrdinalIgnoreCase);
        }

        public static bool TryToGetExpireDate(string dateTxt, out DateTime expireDate)
        {
            // Accepts only the exact yyyy-MM-dd pattern under the current culture. On failure it
            // returns false and sets expireDate to DateTime.MinValue.
            return DateTime.TryParseExact(dateTxt, "yyyy-MM-dd", null, DateTimeStyles.None, out expireDate);
        }

        public static LimitedRiskPremiumFactorUnit StringToLRPremiumFactorUnit(string value)
        {
            LimitedRiskPremiumFactorUnit unit = LimitedRiskPremiumFactorUnit.None;
            if (!String.IsNullOrEmpty(value))
            {
                // The match ignores case: "PTS" or "pts" gives Pts, "PCT" gives Pct, and any other
                // value, null or empty gives None.
                switch (value.ToLower())
                {
                    case "pts":
                        unit = LimitedRiskPremiumFactorUnit.Pts;
                        break;
                    case "pct":
                        unit = LimitedRiskPremiumFactorUnit.Pct;
                        break;
                }
            }

            return unit;
        }
    }
}
