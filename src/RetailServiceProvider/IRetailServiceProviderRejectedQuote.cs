/*
 * Adds a rejection status string and a reason string to the base quote.
 */
namespace CALRIRIX.Business.RetailServiceProvider
{
    public interface IRetailServiceProviderRejectedQuote : IRetailServiceProviderQuote
    {
        string QuoteRejectionStatus { get; }
        string QuoteRejectionReason { get; }
    }
}
