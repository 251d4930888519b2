/*
 * Exposes a from/to currency pair, its rate, a validity flag, a style and a rate-update event.
 */
using System;
using CALRIRIX.GeneralFunctionLibrary;

namespace CALRIRIX.Business
{
	public interface ICurrencyConverter
	{
		Currency FromCurrency { get; }
		Currency ToCurrency { get; }
		int Style { get; }
		double Rate { get; }
		bool IsRateValid { get; }
		event EventHandler ExchangeRateUpdate;
	}
}
