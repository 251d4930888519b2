/*
 * Unknown is zero, so a defaulted status reads Unknown rather than Accepted.
 */
namespace CALRIRIX.Business.RetailServiceProvider
{
    public enum RetailServiceProviderQuoteStatus
    {
        Unknown = 0,
        Accepted = 1,
        Rejected = 2,
    }
}
