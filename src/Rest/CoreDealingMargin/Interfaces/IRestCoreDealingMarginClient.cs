/*
 * Returns a margin result of reference type T for an account and client, either synchronously or
 * asynchronously with cancellation. The client is disposable.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CALRIRIX.Business.Rest.CoreDealingMargin.Interfaces
{
    public interface IRestCoreDealingMarginClient<T> : IDisposable where T : class
    {
        T GetCoreDealingMargin(string accountId, string clientID);
        Task<T> GetCoreDealingMarginAsync(string accountId, string clientID, CancellationToken token);
    }
}
