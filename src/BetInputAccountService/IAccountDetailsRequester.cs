/*
 * Declares the callback delegates that account lookups report through. The requester takes one
 * success callback and one failure callback instead of returning details.
 */
using CALRIRIX.Business.AccountManagement;

namespace CALRIRIX.Business.BetInputAccountService
{
    public delegate void AccountRequesterResultDelegate(AccountDetails theDeets);

    public delegate void AccountRequesterFailedResultDelegate(string theAccount);

    public delegate void AccountRequesterSearchInitiatedDelegate(string theAccount);

    public delegate void AccountRequesterSequentialResponseDelegate();

    public interface IAccountRequester
    {
        /// <summary>
        /// The found callback receives AccountDetails; the failure callback receives only the
        /// account string.
        /// </summary>
        void GetDetailsForAccount(string account, AccountRequesterResultDelegate accountFoundDel, AccountRequesterFailedResultDelegate accountNotFoundDel);
    
    }
}
