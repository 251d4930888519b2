/*
 * Every quote carries these read-only values: sender and target component identifiers, a request
 * identifier, and a status.
 */
namespace CALRIRIX.Business.RetailServiceProvider
{
    public interface IRetailServiceProviderQuote
    {
        string SenderComponentId { get; }
        string TargetComponentId { get; }
        string QuoteRequestId { get; }
        RetailServiceProviderQuoteStatus QuoteStatus { get; }
    }
}
