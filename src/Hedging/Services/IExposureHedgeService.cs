/*
 * Locks a hedge order with the Begin/End asynchronous pattern; EndLockOrder takes the IAsyncResult
 * that BeginLockOrder returned.
 */
using System;

namespace CALRIRIX.Business.Hedging.Services
{
    public interface IExposureHedgeService
    {
        IAsyncResult BeginLockOrder(LockOrderRequest lockOrderRequest, AsyncCallback asyncCallback, object state);
        LockOrderResponse EndLockOrder(IAsyncResult asyncResult);
    }
}
