/*
 * A read-only description of a quote request that is internal to this assembly. Apart from the
 * user names and the request identifier, its fields match the parameters of the quote service's
 * GetQuotes methods.
 */
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;

namespace CALRIRIX.Business.RetailServiceProvider
{
    internal interface IRetailServiceProviderQuoteRequest
    {
        string L2UserName { get; }
        string UserName { get; }
        string QuoteRequestId { get; }
        string Identifier { get; }
        TradeDirection Direction { get; }
        decimal Volume { get; }
        string Currency { get; }
        string Country { get; }
        string Symbol { get; }
        string SecurityExchange { get; }
        string SecurityIdSource { get; }
        string SecurityId { get; }
        string SiteType { get; }
    }
}
