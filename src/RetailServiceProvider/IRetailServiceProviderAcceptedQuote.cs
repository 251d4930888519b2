/*
 * Adds a quote identifier, currency, direction, and read-only bid and offer price-volume quotes to
 * the base quote.
 */
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;

namespace CALRIRIX.Business.RetailServiceProvider
{
    public interface IRetailServiceProviderAcceptedQuote : IRetailServiceProviderQuote
    {
        string QuoteId { get; }
        string Currency { get; }
        TradeDirection Direction { get; }
        RetailServiceProviderPriceVolumeQuote Bid { get; }
        RetailServiceProviderPriceVolumeQuote Offer { get; }
    }
}
