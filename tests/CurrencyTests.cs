/*
 * Checks currency lookups against the loaded currency configuration. A known minor-unit code
 * resolves to the same object through the factory and the map. Unknown or null codes fall back to
 * the shared empty currency.
 */
using Xunit;

namespace CALRIRIX.Business.Tests
{
    public class CurrencyTests
    {
        [Fact]
        public void InstrumentCurrencyCodesResolveThroughTheShippedConfig()
        {
            Currency pence = CurrencyMappingFactory.Instance.GetCurrency("GBX");

            Assert.Equal("GBX", pence.IsoCode);
            Assert.True(pence.IsMinor);
            Assert.Same(pence, CurrencyMap.Instance.GetCurrencyByName("GBX"));
            Assert.Equal("$", CurrencyMappingFactory.Instance.GetRealWorldCurrencySymbol("USD"));
            // For the minor code GBX, the factor between the minor unit and its consideration
            // currency is 100, and that consideration currency shows as the pound sign.
            Assert.Equal(100, Currency.ConsiderationFactor(pence));
            Assert.Equal("£", Currency.ConsiderationCurrency(pence));
        }

        [Fact]
        public void UnknownCodesGiveTheEmptyCurrency()
        {
            Assert.Same(Currency.Empty, CurrencyMappingFactory.Instance.GetCurrency("XXX"));
            Assert.Same(Currency.Empty, CurrencyMappingFactory.Instance.GetCurrency(null));
            // The factory answers an unknown code with Currency.Empty, but the map answers with
            // null, so callers of the map must check for null.
            Assert.Null(CurrencyMap.Instance.GetCurrencyByName("XXX"));
            Assert.Equal(Currency.Empty.Prefix, CurrencyMappingFactory.Instance.GetRealWorldCurrencySymbol("XXX"));
        }
    }
}
