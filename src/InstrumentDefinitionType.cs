/*
 * Instrument definition kinds, plus string constants for two tradeable instrument type names.
 */
namespace CALRIRIX.Business
{
    public enum InstrumentDefinitionType
    {
        Unknown,
        Share,
        Future,
        Forex,
        OTC_Contract,
        CurrencyPair,
        HedgeStreet
    }

    /// <summary>
    /// These are const, so callers compile the values in and must be rebuilt if a value changes.
    /// </summary>
    public static class InstrumentTypeConstants
    {
        public const string ConstantLeverage = "ConstantLeverageTradeable";
        public const string CoveredWarrant = "CoveredWarrantTradeable";  
    }
    
}
