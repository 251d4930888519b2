/*
 * Holds a Currency together with an OTC currency string; both are set once at creation and only
 * read afterwards.
 */
namespace CALRIRIX.Business
{
	public class CurrencyIdentifier
	{
		private readonly Currency _currency;
		private readonly string _OTCCurrency;

		private CurrencyIdentifier(Currency ccy, string otcCurrency)
		{
			_currency = ccy;
			_OTCCurrency = otcCurrency;
		}

		/// <summary>
		/// Sole way to create instances, because the constructor is private.
		/// </summary>
		public static CurrencyIdentifier BuildCurrencyIdentifier(Currency ccy, string OTCCurrency)
		{
			return new CurrencyIdentifier(ccy, OTCCurrency);
		}

		public Currency Currency
		{
			get { return _currency; }
		}

		public string OTCCurrency
		{
			get { return _OTCCurrency; }
		}
	}
}
