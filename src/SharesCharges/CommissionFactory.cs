using System.Globalization;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.SharesCharges
{
    /// <summary>
    /// Reads a commission reply ("Utc"): Account, Symbol, Commission (12), CommType (13) and the
    /// commission currency (CommCurrency, or Currency when absent).
    /// </summary>
    public static class CommissionFactory
    {
        public static CommissionValues BuildCommissonValues(FixMessage message)
        {
            return new CommissionValues
            {
                Account = Get(message, FixTag.Account),
                Symbol = Get(message, FixTag.Symbol),
                Currency = Get(message, FixTag.CommCurrency) ?? Get(message, FixTag.Currency),
                Commission = GetDecimal(message, FixTag.Commission),
                CommissionType = Get(message, FixTag.CommType),
            };
        }

        internal static string Get(FixMessage message, FixTag tag)
        {
            string value;
            return message.TryGet(tag, out value) ? value : null;
        }

        /// <summary>
        /// Invariant number text; missing or not a number gives 0.
        /// </summary>
        internal static decimal GetDecimal(FixMessage message, FixTag tag)
        {
            return ParseDecimal(Get(message, tag));
        }

        internal static decimal ParseDecimal(string text)
        {
            decimal value;
            return decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out value) ? value : decimal.Zero;
        }
    }
}
