/*
 * Gets an account's margin snapshot in one of three ways: blocking, as a Task, or through a
 * callback that receives the result. Implementations are disposable.
 */
using System;
using System.Threading.Tasks;
using CALRIRIX.Business.Deposit.Model;

namespace CALRIRIX.Business.BetInputAccountService
{
    public interface ICoreDealingAccountMarginService : IDisposable
    {
        AccountMarginData GetAccountMarginSnapshot(string account);
        Task<AccountMarginData> GetAccountMarginSnapshotAsync(string account);
        void GetAccountMarginSnapshotAsync(string account, Action<AccountMarginData> callback);
    }
}
