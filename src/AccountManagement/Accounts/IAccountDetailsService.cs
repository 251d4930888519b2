/*
 * Declares an account lookup service with a blocking AccountLookup and a Begin/End asynchronous
 * pair, and it is disposable.
 */
using System;

namespace CALRIRIX.Business.AccountManagement.Accounts
{
    public interface IAccountDetailsService
        : IDisposable
    {
        IAsyncResult BeginAccountLookup(string account, AsyncCallback asyncCallback, object state);
        IAccountDetails EndAccountLookup(IAsyncResult asyncResult);
        IAccountDetails AccountLookup(string account);
    }
}
