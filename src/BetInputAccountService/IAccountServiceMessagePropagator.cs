/*
 * Broadcasts the start, success and failure of account lookups as events built on the requester
 * delegate types.
 */
namespace CALRIRIX.Business.BetInputAccountService
{
    public interface IAccountServiceMessagePropagator
    {
        event AccountRequesterResultDelegate AccountLookupComplete;

        event AccountRequesterFailedResultDelegate AccountLookupFailed;

        event AccountRequesterSearchInitiatedDelegate AccountLookupInitiated;
    }
}
