/*
 * Maps universe currency codes to Currency values and to real-world symbols.
 */
using CALRIRIX.GeneralFunctionLibrary;

namespace CALRIRIX.Business
{
	public interface ICurrencyMappingFactory
	{
		string GetRealWorldCurrencySymbol(string value);
		Currency GetCurrency(string universeCurrency);
	}
}
