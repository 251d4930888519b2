/*
 * Creates streaming-figure subscriptions per account, either blocking or through a Begin/End pair;
 * the service is disposable.
 */
using System;

namespace CALRIRIX.Business.AccountStreamingFigures
{
    public interface IStreamingFiguresService
        : IDisposable
    {
        IAsyncResult BeginSubscribe(string account, AsyncCallback asyncCallback, object state);
        IStreamingFiguresSubscription EndSubscribe(IAsyncResult asyncResult);
        IStreamingFiguresSubscription Subscribe(string account);
    }
}
