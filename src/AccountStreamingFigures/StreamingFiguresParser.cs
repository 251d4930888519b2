/*
 * Turns a sequence of field-tag and text pairs into a StreamingFigures value, with one property
 * per recognised tag. Parse walks the pairs once, reads each text as a decimal using the invariant
 * culture and NumberStyles.Number, and stores it on the matching property. Tags with no case are
 * skipped. Text that does not parse becomes null for most figures, but zero for unsettled debit
 * cash, unsettled credit cash and value of holdings.
 */
using System.Collections.Generic;
using System.Globalization;
using CALRIRIX.GeneralFunctionLibrary.Fid;

namespace CALRIRIX.Business.AccountStreamingFigures
{
  /// <summary>
  ///  This class parses the Field values in the account date into an IStreamingFigures strong type instance
  /// </summary>
  internal static class StreamingFiguresParser
  {
    /// <summary>
    /// Returns an IStreamingFigures whose properties stay null unless a matching tag was seen, so
    /// an empty sequence gives every figure null. Duplicate tags are not rejected: each pair
    /// overwrites the earlier one, so the last occurrence wins.
    /// </summary>
    internal static IStreamingFigures Parse(IEnumerable<KeyValuePair<FidTag,string>> keyValuePairs)
    {
      // Assigning the struct to the interface variable boxes it, so every setter call below
      // changes that one boxed instance, which is the object returned.
      IStreamingFigures retValue = new StreamingFigures();

      foreach (var keyValuePair in keyValuePairs)
      {
        // There is no default case, so pairs whose tag is not listed fall through and leave the
        // result unchanged.
        switch (keyValuePair.Key)
        {
          // NumberStyles.Number accepts surrounding whitespace, a leading or trailing sign, a
          // decimal point and thousands separators. It does not accept exponents, currency symbols
          // or parentheses, so "1.5E3" or "(10)" fail and give null, as does a null string.
          case FidTag.F_AVAILABLE_CASH:
            // TryParse uses the invariant culture. "1,234.5" reads as 1234.5 whatever the current
            // culture of the process.
            retValue.AvailableCash = decimal.TryParse(keyValuePair.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out var decimalTemp)
              ? new decimal?(decimalTemp)
              : null;
            break;
          case FidTag.F_TOTAL_DEPOSIT:
            retValue.TotalDeposit = decimal.TryParse(keyValuePair.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out var decimalTemp02)
              ? new decimal?(decimalTemp02)
              : null;
            break;
          case FidTag.F_EQUITY:
            retValue.Equity = decimal.TryParse(keyValuePair.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out var decimalTemp04)
              ? new decimal?(decimalTemp04)
              : null;
            break;
          case FidTag.F_TOTAL_GAIN_LOSS:
            retValue.TotalGainLoss = decimal.TryParse(keyValuePair.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out var decimalTemp08)
              ? new decimal?(decimalTemp08)
              : null;
            break;
          case FidTag.F_EQUITY_PERCENTAGE:
            retValue.EquityPercentage = decimal.TryParse(keyValuePair.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out var decimalTemp10)
              ? new decimal?(decimalTemp10)
              : null;
            break;
          case FidTag.F_AVAILABLE_TO_WITHDRAW:
            retValue.AvailableToWithdraw = decimal.TryParse(keyValuePair.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out var decimalTemp12)
              ? new decimal?(decimalTemp12)
              : null;
            break;
          case FidTag.F_CONTROLLED_PROFIT_LOSS:
            retValue.ControlledProfitLoss = decimal.TryParse(keyValuePair.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out var decimalTemp14)
              ? new decimal?(decimalTemp14)
              : null;
            break;
          case FidTag.F_NON_CONTROLLED_PROFIT_LOSS:
            retValue.NonControlledProfitLoss = decimal.TryParse(keyValuePair.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out var decimalTemp16)
              ? new decimal?(decimalTemp16)
              : null;
            break;
          case FidTag.F_CONTROLLED_DEPOSIT:
            retValue.ControlledDeposit = decimal.TryParse(keyValuePair.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out var decimalTemp18)
              ? new decimal?(decimalTemp18)
              : null;
            break;
          case FidTag.F_NON_CONTROLLED_DEPOSIT:
            retValue.NonControlledDeposit = decimal.TryParse(keyValuePair.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out var decimalTemp20)
              ? new decimal?(decimalTemp20)
              : null;
            break;
          case FidTag.F_AVAILABLE_TO_DEAL:
            retValue.AvailableToDeal = decimal.TryParse(keyValuePair.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out var decimalTemp22)
              ? new decimal?(decimalTemp22)
              : null;
            break;
          case FidTag.F_TOTAL_AMOUNT_DUE:
            retValue.TotalAmountDue = decimal.TryParse(keyValuePair.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out var decimalTemp24)
              ? new decimal?(decimalTemp24)
              : null;
            break;
          case FidTag.F_CASH_IN_TRANSIT:
            retValue.CashInTransit = decimal.TryParse(keyValuePair.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out var decimalTemp26)
              ? new decimal?(decimalTemp26)
              : null;
            break;
          case FidTag.F_UNSETTLED_DEBIT_CASH:
            // Unlike the figures above, a failed parse here stores zero rather than null, so "n/a"
            // yields 0 and the property reads as having a value.
            retValue.UnsettledDebitCash = decimal.TryParse(keyValuePair.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out var decimalTemp28)
              ? decimalTemp28
              : decimal.Zero;
            break;
          case FidTag.F_UNSETTLED_CREDIT_CASH:
            retValue.UnsettledCreditCash = decimal.TryParse(keyValuePair.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out var decimalTemp30)
              ? decimalTemp30
              : decimal.Zero;
            break;
          case FidTag.F_VALUE_OF_HOLDINGS:
            retValue.ValueOfHoldings = decimal.TryParse(keyValuePair.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out var decimalTemp34)
              ? decimalTemp34
              : decimal.Zero;
            break;
          // Collateral goes back to the null-on-failure rule used by most figures.
          case FidTag.F_COLLATERAL:
            retValue.Collateral = decimal.TryParse(keyValuePair.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out var decimalTemp36)
              ? new decimal?(decimalTemp36)
              : null;
            break;
        }
      }

      // Figures whose tags never appeared remain null, including the three zero-fallback ones,
      // since the zero applies only when their tag is present but cannot be parsed.
      return retValue;
    }
  }
}
