/*
 * Turns a charges reply into a CommissionCharges: the top-level commission fields are read with
 * CommissionFactory's helpers, then each fee group entry becomes one CommissionCharge, appended in
 * the order the message lists them.
 */
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.SharesCharges
{
    /// <summary>
    /// Reads a charges reply ("Utc2"): the commission fields of a "Utc" reply plus a NoMiscFees
    /// group, one entry per charge (MiscFeeType, MiscFeeAmt, MiscFeeCurr).
    /// </summary>
    public static class ChargesFactory
    {
        public static CommissionCharges BuildDynamicCommissonValues(FixMessage message)
        {
            // Currency is set here before the fees are read, because each fee without its own
            // currency falls back to it.
            CommissionCharges charges = new CommissionCharges
            {
                Account = CommissionFactory.Get(message, FixTag.Account),
                Symbol = CommissionFactory.Get(message, FixTag.Symbol),
                Currency = CommissionFactory.Get(message, FixTag.CommCurrency) ?? CommissionFactory.Get(message, FixTag.Currency),
                Commission = CommissionFactory.GetDecimal(message, FixTag.Commission),
            };

            FixComplexEntry fees;
            // A reply with no fee group, or a null one, gives the commission with an empty Charges
            // list.
            if (message.TryGetComplexEntry(FixTag.NoMiscFees, out fees) && fees != null)
            {
                foreach (FixSimpleEntrySortedDictionary entry in fees.Entries)
                {
                    // A fee amount that is missing or not an invariant number becomes 0, so the
                    // entry is still added.
                    charges.Charges.Add(new CommissionCharge
                    {
                        Type = entry.Get(FixTag.MiscFeeType),
                        Amount = CommissionFactory.ParseDecimal(entry.Get(FixTag.MiscFeeAmt)),
                        Currency = entry.Get(FixTag.MiscFeeCurr) ?? charges.Currency,
                    });
                }
            }

            return charges;
        }
    }
}
