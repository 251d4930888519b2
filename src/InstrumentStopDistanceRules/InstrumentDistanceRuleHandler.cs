/*
 * Works out the minimum deal size and its display text for an instrument and account.
 * GetDistanceRuleText falls back to a quantity of one with empty text in three cases: the
 * instrument is not OTC, neither a rule size nor an account exists, or the size does not parse.
 * For a CFD share on a CFD account, the rule size is converted by dividing it by the instrument's
 * lot size.
 */
using System.Globalization;
using CALRIRIX.Business.AccountManagement;
using CALRIRIX.Business.InstrumentDistanceRules;
using CALRIRIX.Business.Instruments;

namespace CALRIRIX.Business.InstrumentStopDistanceRules
{
    public class InstrumentDistanceRuleHandler
    {
        private readonly InstrumentDefinitionClass _instrument;
        private readonly IAllocationIdentifier _account;
        private readonly InstrumentDistanceRule _rule;
        private readonly IAccountDetails _accountDetails;

        public InstrumentDistanceRuleHandler(InstrumentDefinitionClass instrument, IAllocationIdentifier allocationIdentifier, 
            InstrumentDistanceRule rule, IAccountDetails accountDetails)
        {
            _instrument = instrument;
            _account = allocationIdentifier;
            _rule = rule;
            _accountDetails = accountDetails;
        }

        public MinDistanceText GetDistanceRuleText()
        {
            var otc = _instrument as InstrumentDefinitionOTC;

            if (otc == null)
                return GetDefaultMinDistance();

            // Missing account details are treated as a non-CFD account.
            var isCfd = _accountDetails != null && _accountDetails.IsCFDAccount;
            
            var minSize = _rule.MinDealSize;
            if ((_rule.MinDealSize == null) && (_account == null))
            {
                return GetDefaultMinDistance();
            }

            var text = string.Empty;
            if (otc.IsCFD && otc.IsShare)
            {
                // Example: MinDealSize "500" with LotSize 100 gives "5". A LotSize of zero throws
                // DivideByZeroException. If the rule size does not parse, the raw string is kept.
                if(isCfd && decimal.TryParse(_rule.MinDealSize, NumberStyles.Number, CultureInfo.InvariantCulture, out var actualValue))
                {
                    minSize = (actualValue/otc.LotSize).ToString(CultureInfo.InvariantCulture);
                }
            }

            // Built from the possibly converted size and the rule's unit, and returned only if
            // that size also parses below.
            text = $"(Min: {minSize} {_rule.MinDealSizeUnit})";

            // A null size with an account present reaches this point, fails to parse and returns
            // the default.
            if (decimal.TryParse(minSize, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal tempIntSize))
            {
                return new MinDistanceText(tempIntSize, text);
            }

            return GetDefaultMinDistance();
        }

        private MinDistanceText GetDefaultMinDistance()
        {
            return new MinDistanceText(decimal.One, string.Empty);
        }
    }

    /// <summary>
    /// Immutable pair of a numeric minimum size and its display text.
    /// </summary>
    public class MinDistanceText
    {
        public MinDistanceText(decimal quantity, string text)
        {
            Quantity = quantity;
            Text = text;
        }

        public decimal Quantity { get; }
        public string Text { get; }
    }
}
