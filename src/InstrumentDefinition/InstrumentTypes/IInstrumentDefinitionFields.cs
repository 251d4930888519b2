/*
 * Core instrument fields. Exchange and Currency are read-only; symbol, Isin, source, security
 * type, exchange code, strategy description, RSP flag, name and site type are settable.
 */
namespace CALRIRIX.Business.InstrumentDefinition.InstrumentTypes
{
    public interface IInstrumentDefinitionFields
    {
        ExchangeDefinition Exchange { get; }
        string Symbol { get; set; }
        string Isin { get; set; }
        string IDSource { get; set; }
        string SecurityType { get; set; }
        string SecurityExchange { get; set; }
        string StrategyDescription { get; set; }
        bool IsEnabledForRSP { get; set; }
        Currency Currency { get; }
        string Name { get; set; }
        string SiteType { get; set; }
    }
}
