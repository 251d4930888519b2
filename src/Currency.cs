/*
 * Immutable description of a currency: id, display name, ISO code, display prefix and postfix, and
 * a minor-unit flag. Every instance is made through Create, and Currency.Empty is built once in
 * the static constructor. GetName forms the "BASE/COUNTER" keys that the exchange classes use for
 * legs and chains. The two Consideration helpers choose a display symbol, and a factor of 100 for
 * GBX and ZAR. Equality is not overridden, so == between currencies compares references, and the
 * conversion code only matches pairs that share the same instances.
 */
using System.Windows.Forms;
using CALRIRIX.Business.Instruments;
using CALRIRIX.Business.Pricing.Common;
using CALRIRIX.Business.Pricing.L1;
using CALRIRIX.GeneralFunctionLibrary.Fid;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business
{
    /// <summary>
    /// Represents an ISO fiat currency.
    /// The static field Currency.Empty can be used instead of null.
    /// </summary>
    public class Currency
    {
	    private readonly int _id;
	    private readonly string _displayName;
	    private readonly string _isoCode;
	    private readonly string _prefix;
	    private readonly string _postfix;
        private readonly bool _isMinor; //minor unit (eg cents/pence)

        /// <summary>
        /// Sentinel with id 0 and prefix "?", set up once by the static constructor.
        /// </summary>
        public static readonly Currency Empty;

        static Currency()
        {
            Empty = Create(0, "Empty Currency", string.Empty, "?", string.Empty, false);
        }

	    private Currency(int id, string displayName, string isoCode,
            string prefix, string postfix, bool isMinor)
        {
            _id = id;
            _displayName = displayName;
            _isoCode = isoCode;
            _prefix = prefix;
            _postfix = postfix;
            _isMinor = isMinor;
        }

        public int Id
	    {
	        get { return _id; }
        }

	    public string DisplayName
	    {
	        get { return _displayName; }
        }

	    public string IsoCode
	    {
	        get { return _isoCode; }
        }

        public string Prefix
	    {
	        get { return _prefix; }
        }

        public string Postfix
        {
            get { return _postfix; }
        }

        public bool IsMinor
	    {
	        get { return _isMinor; }
        }

        public static Currency Create(int id, string displayName, string isoCode, string prefix, string postFix, bool minor)
        { 
            return new Currency(id, displayName, isoCode, prefix, postFix, minor);
        }

        public override string ToString()
        {
            return _isoCode;
        }

        /// <summary>
        /// Joins the two ISO codes with a slash, so GBP and USD give "GBP/USD". Both arguments must
        /// be non-null.
        /// </summary>
        internal static string GetName(Currency baseCurrency, Currency counterCurrency)
        {
            return string.Format("{0}/{1}", baseCurrency.IsoCode, counterCurrency.IsoCode);
        }

        /// <summary>
        /// Null and GBX both fall back to "£", so a GBX amount is labelled with the pound sign. ZAR
        /// gives "R", and any other currency returns its own Prefix.
        /// </summary>
        public static string ConsiderationCurrency(Currency currency)
        {
            if (currency == null)
                return "£";
            else if (currency.IsoCode == "GBX") // note, always showing prefix, if GBX use GBP
            {
                return "£";
            }
            else if (currency.IsoCode == "ZAR")
            {
                return "R";
            }
            return currency.Prefix;
        }

        /// <summary>
        /// Returns 100 for GBX and ZAR and 1 for every other currency, null included. It pairs with
        /// ConsiderationCurrency, which picks the major-unit symbol for the same two codes.
        /// </summary>
        public static int ConsiderationFactor(Currency currency)
        {
            if (currency != null)
            {
                if (currency.IsoCode == "GBX" || currency.IsoCode == "ZAR")
                {
                    return 100;
                }
            }
            return 1;
        }
    }
}
