/*
 * Internal request record holding its id, account, and an AsyncResult typed to the subscription.
 */
using CALRIRIX.GeneralFunctionLibrary.Generics;

namespace CALRIRIX.Business.AccountStreamingFigures
{
    internal interface IStreamingFiguresRequest
    {
        string RequestId { get; }
        string Account { get; }
        AsyncResult<IStreamingFiguresSubscription> AsyncResult { get; }
    }
}
