/*
 * Requests an account's streaming figures from a configured server and gives each caller a
 * subscription built from the snapshot reply. BeginSubscribe queues the request and starts a
 * background thread that runs SubscribeInternal. That method takes the oldest queued request,
 * records it in the pending map under its request id and sends a FIX message to the server. The
 * reply comes back through the interest handler as a FID message whose e56 tag names the request
 * id, and every request waiting under that id is completed with a new
 * StreamingFiguresSubscription. The queue and the pending map each have their own lock, because
 * caller, worker and reply threads all use them.
 */
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fid;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Generics;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using CALRIRIX.Messaging;
using System;
using System.Collections.Generic;
using System.Threading;

namespace CALRIRIX.Business.AccountStreamingFigures
{
    public sealed class StreamingFiguresService : IStreamingFiguresService, IDisposable
    {
        #region Member variables
        private readonly object _queueLock = new object();
        private readonly object _requestsLock = new object();

        // Constants
        private const int MillisecondsTimeout = 30000;
        private const string StreamingFiguresMessageType = "V";
        private const string AccountGroupPrefix = "ACC";

        private readonly string _streamingFiguresServer;
        private readonly IUserManager _userManager;
        private readonly InterestHandler _interestHandler;
        private readonly Queue<IStreamingFiguresRequest> _queue;
        /// <summary>
        /// Maps a request id to every request waiting on it, so duplicate requests with the same id
        /// share one reply; the entry is removed when its reply is handled.
        /// </summary>
        private readonly Dictionary<string, List<IStreamingFiguresRequest>> _requests;
        private readonly AutoResetEvent _autoResetEvent;

        // Dispose pattern
        private bool _isDisposed;
        #endregion

        #region Construction
        public StreamingFiguresService() : this(UserManager.Instance)
        {
        }

        /// <summary>
        /// The server name is read once here, while the user name is read again on each send.
        /// </summary>
        public StreamingFiguresService(IUserManager userManager)
        {
            _streamingFiguresServer = userManager.StreamingFiguresServerName;
            _userManager = userManager;
            _queue = new Queue<IStreamingFiguresRequest>();
            _requests = new Dictionary<string, List<IStreamingFiguresRequest>>();
            _autoResetEvent = new AutoResetEvent(true);
            _interestHandler = new InterestHandler(InterestGroup.PricingSnapshotResponse);
            _interestHandler.UpdateEvent += InterestHandlerOnUpdateEvent;
        }
        #endregion

        #region Event handling
        private void InterestHandlerOnUpdateEvent(IL2Message l2Message)
        {
            var fidMessage = l2Message as FidMessage;
            if (fidMessage == null) return;

            Logger.LogDebug($"StreamingFigureService.InterestHandlerOnUpdateEvent {fidMessage}");

            string requestId;
            // A message without the e56 tag, or whose id has no pending entry, is ignored.
            if (!fidMessage.TryGet(FidTag.e56, out requestId))
                return;

            PerformanceTracker.Instance.AddStreamingFiguresResponse(requestId);

            lock (_requestsLock)
            {
                // The entry is removed before its requests are completed, so a later reply with
                // the same id finds nothing and is dropped.
                List<IStreamingFiguresRequest> requestList;
                if (!_requests.TryGetValue(requestId, out requestList))
                    return;

                // Remove the entry from _requests
                _requests.Remove(requestId);

                // Parse the streaming figures from the FID-message
                var streamingFigures = StreamingFiguresParser.Parse(fidMessage);

                // Return the result by means of IAsyncResult
                foreach (var item in requestList)
                {
                    // One parsed snapshot is shared by every subscription created for this reply,
                    // and each subscription gets its own request's account.
                    var streamingFiguresSubscription = new StreamingFiguresSubscription(item.Account, streamingFigures);
                    item.AsyncResult.SetOperationResult(streamingFiguresSubscription, false);
                }
            }
        }
        #endregion

        #region Subscribing
        public IAsyncResult BeginSubscribe(string account, AsyncCallback asyncCallback, object state)
        {
            var asyncResult = new AsyncResult<IStreamingFiguresSubscription>(asyncCallback, state);
            var streamingFiguresRequest = new StreamingFiguresRequest(account, asyncResult);

            // Add the request to the queue.
            lock (_queueLock)
            {
                _queue.Enqueue(streamingFiguresRequest);
            }

            // Each call starts its own background thread, which does not keep the process alive.
            // The thread takes whichever request is oldest, which need not be the one this call
            // queued, but every call enqueues one request and every thread dequeues one.
            var thread = new Thread(SubscribeInternal);
            thread.Name = account;
            thread.IsBackground = true;
            thread.Start();

            return asyncResult;
        }

        private void SubscribeInternal()
        {
            // Without a user name or server no request is sent and the queued request is
            // completed with no subscription.
            if (string.IsNullOrEmpty(_userManager.UserName))
            {
                CompleteNextWithoutReply();
                return;
            }

            if (string.IsNullOrEmpty(_streamingFiguresServer))
            {
                CompleteNextWithoutReply();
                return;
            }

            IStreamingFiguresRequest streamingFiguresRequest;
            lock (_queueLock)
            {
                streamingFiguresRequest = _queue.Dequeue();
            }

            lock (_requestsLock)
            {
                // The request is recorded before the message is sent, so a fast reply finds it
                // waiting.
                if (!_requests.ContainsKey(streamingFiguresRequest.RequestId))
                {
                    _requests.Add(streamingFiguresRequest.RequestId, new List<IStreamingFiguresRequest>());
                }

                _requests[streamingFiguresRequest.RequestId].Add(streamingFiguresRequest);
            }

            // Streaming figures header
            FixMessage fixMessage = new FixMessage();
            fixMessage.Set(FixTag.eMessageType, StreamingFiguresMessageType);
            fixMessage.Set(FixTag.eSenderCompID, _userManager.UserName);
            fixMessage.Set(FixTag.eSenderSubID, streamingFiguresRequest.RequestId);
            // Subscription request type and market depth are sent as fixed "1" values; the request
            // id is used as sender sub-id, request id and symbol.
            fixMessage.Set(FixTag.eSubscriptionRequestType, "1");
            fixMessage.Set(FixTag.eMarketDepth, "1");
            fixMessage.Set(FixTag.eMDReqID, streamingFiguresRequest.RequestId);

            // NoRelatedSym (146)
            FixComplexEntry noRelatedSym = new FixComplexEntry(FixTag.eNoRelatedSym);
            // A single repeating-group entry pairs the request id, as symbol, with the "ACC"
            // suffix.
            FixSimpleEntrySortedDictionary noRelatedSymItem1 = new FixSimpleEntrySortedDictionary();
            noRelatedSymItem1.Dictionary.Add(FixTag.eSymbol, new FixSimpleEntry(FixTag.eSymbol, streamingFiguresRequest.RequestId));
            noRelatedSymItem1.Dictionary.Add(FixTag.eSymbolSfx, new FixSimpleEntry(FixTag.eSymbolSfx, AccountGroupPrefix));
            noRelatedSym.Add(noRelatedSymItem1);
            fixMessage.Set(noRelatedSym);

            string message = fixMessage.ToString();
            PerformanceTracker.Instance.AddStreamingFiguresRequest(streamingFiguresRequest.RequestId);
            SecomConnection.Instance.SendMessage(message, InterestGroupName.Transactional, _streamingFiguresServer);
        }

        private void CompleteNextWithoutReply()
        {
            IStreamingFiguresRequest streamingFiguresRequest;
            lock (_queueLock)
            {
                streamingFiguresRequest = _queue.Dequeue();
            }

            // The caller gets a null subscription instead of an error.
            streamingFiguresRequest.AsyncResult.SetOperationResult((IStreamingFiguresSubscription)null, false);
        }

        public IStreamingFiguresSubscription EndSubscribe(IAsyncResult asyncResult)
        {
            // The cast expects the IAsyncResult to come from BeginSubscribe; any other
            // implementation throws InvalidCastException.
            var asyncResultSpecific = (AsyncResult<IStreamingFiguresSubscription>)asyncResult;
            var subscription = asyncResultSpecific.GetOperationResult();

            return subscription;
        }

        public IStreamingFiguresSubscription Subscribe(string account)
        {
            // The synchronous form starts the request with no callback or state and returns what
            // EndSubscribe yields.
            var asyncResult = BeginSubscribe(account, null, null);
            return EndSubscribe(asyncResult);
        }
        #endregion

        #region Disposing
        /// <summary>
        /// Unhooks and disposes the interest handler so replies no longer reach this service; later
        /// calls return at once.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed) return;

            if (_interestHandler != null)
            {
                _interestHandler.UpdateEvent -= InterestHandlerOnUpdateEvent;
                _interestHandler.Dispose();
            }

            _isDisposed = true;
        }
        #endregion
    }
}
