/*
 * Holds the account, a request id derived from it, and the async result through which an
 * IStreamingFiguresSubscription is delivered.
 */
using CALRIRIX.GeneralFunctionLibrary.Generics;

namespace CALRIRIX.Business.AccountStreamingFigures
{
  internal sealed class StreamingFiguresRequest : IStreamingFiguresRequest
  {
    private const string AccountGroupPrefix = "ACC";
    private readonly string _account;
    private readonly string _requestId;
    private readonly AsyncResult<IStreamingFiguresSubscription> _asyncResult;

    internal StreamingFiguresRequest(string account, AsyncResult<IStreamingFiguresSubscription> asyncResult)
    {
      _account    = account;
      // The id is the prefix, a dot and the account, so account "12345" gives "ACC.12345".
      _requestId  = $"{AccountGroupPrefix}.{account}";
      _asyncResult = asyncResult;
    }

    public string RequestId => _requestId;
    public string Account   => _account;
    public AsyncResult<IStreamingFiguresSubscription> AsyncResult => _asyncResult;
  }
}
