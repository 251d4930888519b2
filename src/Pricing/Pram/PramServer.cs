/*
 * Manages market-data subscriptions for PramRequest objects and batches them into FIX messages.
 * Subscribe registers a request under a generated ID in the active map and queues a subscribe
 * entry. Unsubscribe and connection loss queue cancel entries, and requests made while logged off
 * wait in a pending list until the user manager reports a logon. A 500 ms timer runs CheckStatus,
 * which drains the send queue into FIX "V" batches of up to 100 groups for the pram server, and
 * also flushes the per-price-pusher queues that AddPricingGatewayRequest fills. Batch replies from
 * the pram handler are split per group and matched to active requests by MDReqID, while
 * notifications and update messages go to every active request.
 */
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CALRIRIX.Messaging;
using CALRIRIX.Business.Pricing.Common;

namespace CALRIRIX.Business.Pricing.Pram
{
    /// <summary>
    /// Implements IPramServer. The private constructor used by Instance starts the send timer, and
    /// the public one takes injected handlers.
    /// </summary>
    internal class PramServer : IPramServer, IDisposable
    {
        public const string Type = "PramServer";

        /// <summary>
        /// _pram carries the batched requests out and their replies in. _pramNotification only
        /// delivers messages that are fanned out to all active requests.
        /// </summary>
        private IInterestHandler _pram;
        private IInterestHandler _pramNotification;
        /// <summary>
        /// Drives CheckStatus and is created only by the private constructor.
        /// </summary>
        private System.Threading.Timer processSendRequestsTimer;
        /// <summary>
        /// MsgType value that marks a pram update to be broadcast to every active request instead
        /// of being routed by MDReqID.
        /// </summary>
        static private string PramUpdateRequest = "UY";

        /// <summary>
        /// Requests with a subscription in flight, keyed by MarketDataRequestID. Guarded by locking
        /// on the dictionary itself, and wherever both collections are locked, this one is locked
        /// before _pendingRequests.
        /// </summary>
        private readonly Dictionary<string, PramRequest> _activeRequests    = new Dictionary<string, PramRequest>();
        /// <summary>
        /// Requests waiting for the next logon; OnConnectionOpen resubscribes them and empties the
        /// list.
        /// </summary>
        private readonly List<PramRequest> _pendingRequests                 = new List<PramRequest>();
        /// <summary>
        /// Subscribe ("1") and cancel ("2") entries, drained in batches by CheckStatus.
        /// </summary>
        private ConcurrentQueue<QueuedPramRequest> _queuedSendMarketDataRequests      = new ConcurrentQueue<QueuedPramRequest>();
        /// <summary>
        /// One queue per price pusher. Adds happen under a lock on this dictionary, so CheckStatus
        /// can drop an empty queue without losing an add made at the same time.
        /// </summary>
        private readonly ConcurrentDictionary<string, ConcurrentQueue<QueuedPramRequest>> _queuedPricingGatwayRequests = new ConcurrentDictionary<string, ConcurrentQueue<QueuedPramRequest>>();
        private object sendisrunning = new object();

        /// <summary>
        /// Last logon status seen; it gates every send.
        /// </summary>
        private bool _logonState = false;
        /// <summary>
        /// Counters appended to generated request and batch IDs. They are incremented before use,
        /// so the first ID ends in 1.
        /// </summary>
        private int _reqID = 0;
        private int _batchReqID = 0; 

        private readonly IUserManager _userManager;
        private static readonly object _singletonPadlock = new object();
        private static volatile IPramServer _instance;

        /// <summary>
        /// Lazy singleton with double-checked locking. Because _instance is volatile, the outer
        /// null check sees a fully built server.
        /// </summary>
        public static IPramServer Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_singletonPadlock)
                    {
                        if (_instance == null)
                        {
                            _instance = new PramServer(UserManager.Instance);
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Queues a request for one price pusher; the next CheckStatus run sends it through
        /// SendToPricingGateway. The entry carries the request's MarketDataRequestID as it is at
        /// the time of the call.
        /// </summary>
        public void AddPricingGatewayRequest (string pricePusher, string subscriptionRequestType, PramRequest pramRequst)
        {
            ConcurrentQueue<QueuedPramRequest> currentValue = new ConcurrentQueue<QueuedPramRequest>();

            lock (_queuedPricingGatwayRequests)
            {
                if (!_queuedPricingGatwayRequests.TryGetValue(pricePusher, out currentValue))
                {
                    currentValue = new ConcurrentQueue<QueuedPramRequest>();
                }

                currentValue.Enqueue(new QueuedPramRequest(pramRequst.MarketDataRequestID,subscriptionRequestType, pramRequst));

                // Stores a newly created queue; for an existing queue this reassigns the same
                // instance.
                _queuedPricingGatwayRequests[pricePusher] = currentValue;
            }
        }

        /// <summary>
        /// Used only by Instance. It reads the current logon state, hooks the user manager and both
        /// interest handlers, and starts a timer that calls CheckStatus after 500 ms and every 500
        /// ms after that.
        /// </summary>
        private PramServer(IUserManager userManager)
        {
            _userManager = userManager;
            _logonState = _userManager.LogonStatus;
            _userManager.UpdateEvent += UserManager_UpdateEvent;

            _pram = new InterestHandler(InterestGroup.Pram);
            _pramNotification = new InterestHandler(InterestGroup.PramNotification);
            _pram.UpdateEvent += _pram_UpdateEvent;
            _pramNotification.UpdateEvent += _pramNotification_UpdateEvent;

            // Passed as the timer state; CheckStatus signals it at the end of each run.
            AutoResetEvent stateSaver = new AutoResetEvent(false);
            processSendRequestsTimer = new System.Threading.Timer(CheckStatus, stateSaver, 500, 500);

        }

        /// <summary>
        /// Takes injected handlers and creates no timer, so queued requests go out only when
        /// CheckStatus is called directly.
        /// </summary>
        public PramServer(IUserManager userManager, IInterestHandler pram, IInterestHandler pramNotification)
        {
			_userManager = userManager;
			_logonState = _userManager.LogonStatus;

			_pram = pram;
            _pramNotification = pramNotification;
            _pram.UpdateEvent += _pram_UpdateEvent;
            _pramNotification.UpdateEvent += _pramNotification_UpdateEvent;
        }

        /// <summary>
        /// Timer callback. It first drains the send queue in batches of up to 100 distinct entries
        /// until the queue is empty, then visits each price pusher queue, removing empty ones and
        /// flushing the rest.
        /// </summary>
        public void CheckStatus(object stateInfo)
        {
            AutoResetEvent stateSaver = (AutoResetEvent)stateInfo;
            QueuedPramRequest request;
            if (!_queuedSendMarketDataRequests.IsEmpty)
            {
                do
                {
                    Dictionary<string, QueuedPramRequest> requests = new Dictionary<string, QueuedPramRequest>();
                    // Entries are keyed by ID and type, so a subscribe and a cancel for one ID use
                    // separate keys. The count check runs before TryDequeue, so no dequeued entry
                    // is left out of a batch.
                    while (requests.Count < 100 && _queuedSendMarketDataRequests.TryDequeue(out request))
                    {
                        string key = request.MessageID + "-" + request.RequestType;
                        // A cancel that meets the subscribe for the same ID in this batch removes
                        // it and is dropped too, because that subscribe has not been sent yet.
                        // Example: "X-1" followed by a "2" for X leaves nothing for X, while a "2"
                        // for Y with no "Y-1" in the batch is kept as "Y-2".
                        if (request.RequestType == "2")
                        {
                            string kCancel = request.MessageID + "-1";
                            if (requests.ContainsKey(kCancel))
                            {
                                requests.Remove(kCancel);
                            }
                            else
                            {
                                requests.Add(key, request);
                            }
                        }
                        else
                        {
                            requests.Add(key, request);
                        }
                    }
                    // A batch can end up empty when cancels removed all of its subscribes; nothing
                    // is sent then.
                    if (requests.Count > 0)
                    {
                        sendFixMessage(requests.Values);
                    }
                }
                while (!_queuedSendMarketDataRequests.IsEmpty);
            }

            // ConcurrentDictionary enumeration tolerates the removals made inside this loop.
            foreach(var entry in _queuedPricingGatwayRequests)
            {
                if (entry.Value.IsEmpty)
                {
                    ConcurrentQueue<QueuedPramRequest> removed = null;

                    lock (_queuedPricingGatwayRequests)
                    {
                        // Rechecked under the lock: if AddPricingGatewayRequest enqueued since the
                        // first look, the queue is kept.
                        if (_queuedPricingGatwayRequests.TryGetValue(entry.Key, out removed) && removed.IsEmpty)
                        {
                            _queuedPricingGatwayRequests.TryRemove(entry.Key, out removed);
                        }
                    }
                }
                else
                {
                    SendToPricingGateway(entry.Key, entry.Value);
                }
            }

            // Signals the wait handle passed as the timer state.
            stateSaver.Set();
        }

        /// <summary>
        /// Sends the queue to the named price pusher as FIX "V" batches of up to 100 groups, each
        /// with its own ID "&lt;user&gt;_Batch_Pricing_Gateway_&lt;n&gt;". It stops as soon as the
        /// user is logged off and leaves the remaining entries queued.
        /// </summary>
        private void SendToPricingGateway(string PricePusher, ConcurrentQueue<QueuedPramRequest> requests)
        {
            while(_logonState && !requests.IsEmpty)
            {
                int i = 0;
                string batchID = _userManager.UserName + "_Batch_Pricing_Gateway_" + (++_batchReqID).ToString();

                if (_logonState)
                {
                    FixMessage batchrequest = new FixMessage();
                    batchrequest.Set(FixTag.MsgType, "V"); // Inside Market Data-Request
                    batchrequest.Set(FixTag.SenderCompID, _userManager.UserName);
                    batchrequest.Set(FixTag.MsgSeqNum, batchID);
                    batchrequest.Set(FixTag.RequestID, batchID);
                    FixComplexEntry relateMsg = new FixComplexEntry(FixTag.NoRelatedMsg);

                    QueuedPramRequest request = null;

                    // Unlike sendFixMessage, this uses the request's WorkingSymbol and dequeues
                    // directly, so no subscribe/cancel pairing is applied.
                    while (requests.TryDequeue(out request))
                    {
                        i++;
                        FixSimpleEntrySortedDictionary subGroup = new FixSimpleEntrySortedDictionary();
                        subGroup.Dictionary.Add(FixTag.MDReqID, new FixSimpleEntry(FixTag.MDReqID, request.MessageID));
                        subGroup.Dictionary.Add(FixTag.Symbol, new FixSimpleEntry(FixTag.Symbol, request.Request.WorkingSymbol));
                        subGroup.Dictionary.Add(FixTag.SymbolSfx, new FixSimpleEntry(FixTag.SymbolSfx, request.Request.SymbolSfx));
                        subGroup.Dictionary.Add(FixTag.SubscriptionRequestType, new FixSimpleEntry(FixTag.SubscriptionRequestType, request.RequestType));
                        subGroup.Dictionary.Add(FixTag.PricingRole, new FixSimpleEntry(FixTag.PricingRole, request.Request.RequestType));
                        relateMsg.Add(subGroup);

                        // Breaks after the 100th group, and the outer loop starts a new batch for
                        // what remains. Example: 250 entries give messages of 100, 100 and 50
                        // groups.
                        if (i >= 100)
                            break;
                    }

                    batchrequest.Set(relateMsg);

                    // Addressed to the price pusher by name through the shared Secom connection
                    // rather than through _pram.
                    SecomConnection.Instance.SendMessage(batchrequest.ToString(), InterestGroupName.Transactional, PricePusher);
                }

            }
        }

        /// <summary>
        /// Finalizer; it runs the same cleanup steps as Dispose.
        /// </summary>
        ~PramServer()
        {
            Dispose(false);
        }

        /// <summary>
        /// Called once _logonState is true. It resubscribes every pending request, giving each a
        /// new ID and a queued subscribe, then empties the list. It locks in the same order as
        /// Subscribe.
        /// </summary>
        private void OnConnectionOpen()
        {
            lock (_activeRequests)
            {
                lock (_pendingRequests)
                {
                    foreach (PramRequest requester in _pendingRequests)
                    {
                        privateSubscribeMarketData(requester);
                    }
                    _pendingRequests.Clear();
                }
            }
        }

        /// <summary>
        /// On logoff, queues a cancel marked "Connection Lost" for each active request, clears the
        /// request's ID and moves it to pending so OnConnectionOpen resubscribes it.
        /// </summary>
        private void OnConnectionClosed()
        {
            lock (_activeRequests)
            {
                foreach (var requester in _activeRequests.Values)
                {
                    privateUnsubscribeMarketData(requester, "Connection Lost");
                    // Cleared after the cancel was queued; the queued entry already holds the old
                    // ID string.
                    requester.MarketDataRequestID = "";
                    lock (_pendingRequests)
                    {
                        _pendingRequests.Add(requester);
                    }
                }
                _activeRequests.Clear();
            }
        }

        private void UserManager_UpdateEvent(IUpdate param)
        {
            if (param is UserDefinitionUpdate)
            {
                if (!_logonState && _userManager.LogonStatus)
                {
                    // Set before OnConnectionOpen, because its resubscribes do nothing unless
                    // _logonState is true.
                    _logonState = _userManager.LogonStatus;
                    OnConnectionOpen();
                }
                else if (_logonState && !_userManager.LogonStatus)
                {
                    OnConnectionClosed();
                }
                // This is updated after OnConnectionClosed runs, so it still sees the
                // logged-on state and its cancels get queued.
                _logonState = _userManager.LogonStatus;
            }
        }

        private void _pram_UpdateEvent(IL2Message arg)
        {
            // Messages that are not FIX messages are ignored.
            var fixMsg = arg as FixMessage;
            if (fixMsg != null)
            {
                string reqId;

                // A RequestID marks a reply to a batch. It is split into per-group messages, which
                // have no RequestID and come back through this method.
                if (fixMsg.TryGet(FixTag.RequestID, out reqId))
                {
                    ProcessFixBatchMessageResponse(fixMsg, reqId);
                    return;
                }

                PramRequest requester;

                // Replies for IDs that are no longer active are dropped.
                if (fixMsg.TryGet(FixTag.MDReqID, out reqId) && TryGetActiveRequest(reqId, out requester))
                {
                    string msgType = "";
                    fixMsg.TryGet(FixTag.MsgType, out msgType);
                    switch (msgType)
                    {
                        case "Y": // Market Data Request Reject
                            {
                                requester.MarketDataRequestReject(fixMsg);
                            } break;
                        default:
                            {
                                requester.MarketDataRequest(fixMsg);

                            } break;
                    }
                }
                else if (fixMsg.TryGet(FixTag.MsgType, out reqId) && reqId.Equals(PramUpdateRequest))
                {
                    // MsgType "UY" without a matched MDReqID is broadcast to all active requests;
                    // reqId holds the MsgType here. A snapshot is used so handlers run outside the
                    // lock.
                    List<PramRequest> requesters = GetActiveRequestsSnapshot();
                    foreach (var activeRequester in requesters)
                    {
                        activeRequester.PramUpdate(fixMsg);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds one FIX message per NoRelatedMsg group. Each copies the batch header fields,
        /// the group's ID, type and role, its symbol and suffix wrapped in a NoMDEntriesReq group,
        /// and any optional fields present, and is then dispatched through _pram_UpdateEvent.
        /// </summary>
        private void ProcessFixBatchMessageResponse(FixMessage msg, string batchID)
        {
            string status = string.Empty;

            // A top-level MDReqRejReason of "5" drops the whole batch reply; any other reason
            // still lets the groups be processed.
            if (msg.TryGet(FixTag.MDReqRejReason, out status))
            {
                if (status == "5")
                {
                    return;
                }
            }

            FixComplexEntry field = null;

            if (msg.TryGetComplexEntry(FixTag.NoRelatedMsg, ref field))
            {
                foreach (FixSimpleEntrySortedDictionary subGroup in field.Entries)
                {
                    var individualMsg = new FixMessage();
                    individualMsg.Set(msg.GetEntry(FixTag.MsgType));
                    individualMsg.Set(msg.GetEntry(FixTag.SenderCompID));
                    individualMsg.Set(msg.GetEntry(FixTag.MsgSeqNum));
                    individualMsg.Set(subGroup.Dictionary[FixTag.MDReqID]);
                    individualMsg.Set(subGroup.Dictionary[FixTag.SubscriptionRequestType]);

                    FixComplexEntry group2 = new FixComplexEntry(FixTag.NoMDEntriesReq);
                    FixSimpleEntrySortedDictionary subGroup2 = new FixSimpleEntrySortedDictionary();
                    subGroup2.Dictionary.Add(FixTag.Symbol, subGroup.Dictionary[FixTag.Symbol]);
                    subGroup2.Dictionary.Add(FixTag.SymbolSfx, subGroup.Dictionary[FixTag.SymbolSfx]);
                    group2.Add(subGroup2);
                    individualMsg.Set(group2);

                    individualMsg.Set(subGroup.Dictionary[FixTag.PricingRole]);

                    string text;
                    // Text is copied whenever the group has it; the reject branch below sets it
                    // again from the group entry.
                    if (subGroup.TryGet(FixTag.Text, out text))
                        individualMsg.Set(FixTag.Text, text);

                    if (subGroup.Exists(FixTag.MDReqRejReason))
                    {
                        individualMsg.Set(subGroup.Dictionary[FixTag.MDReqRejReason]);
                        if (subGroup.Exists(FixTag.Text))
                            individualMsg.Set(subGroup.Dictionary[FixTag.Text]);
                    }

                    if (subGroup.Exists(FixTag.MDUpdateType))
                    {
                        individualMsg.Set(subGroup.Dictionary[FixTag.MDUpdateType]);
                    }

                    if (subGroup.Exists(FixTag.NoMDEntryTypes))
                    {
                        individualMsg.Set(subGroup.Dictionary[FixTag.NoMDEntryTypes]);
                    }

                    if (subGroup.Exists(FixTag.MarketDepth))
                    {
                        individualMsg.Set(subGroup.Dictionary[FixTag.MarketDepth]);
                    }

                    if (subGroup.Exists(FixTag.SubscriptionRequestInstitution))
                    {
                        individualMsg.Set(subGroup.Dictionary[FixTag.SubscriptionRequestInstitution]);
                    }

                    if (subGroup.Exists(FixTag.SubscriptionRequestPriorityRule))
                    {
                        individualMsg.Set(subGroup.Dictionary[FixTag.SubscriptionRequestPriorityRule]);
                    }

                    if (subGroup.Exists(FixTag.SubscriptionRequestTimingRule))
                    {
                        individualMsg.Set(subGroup.Dictionary[FixTag.SubscriptionRequestTimingRule]);
                    }

                    if (subGroup.Exists(FixTag.MarketMakerID))
                    {
                        individualMsg.Set(subGroup.Dictionary[FixTag.MarketMakerID]);
                    }

                    if (subGroup.Exists(FixTag.DeliverToLocationID))
                    {
                        individualMsg.Set(subGroup.Dictionary[FixTag.DeliverToLocationID]);
                    }

                    // The rebuilt message has an MDReqID and no RequestID, so it takes the
                    // per-request branch.
                    _pram_UpdateEvent(individualMsg);
                }
            }
        }

        /// <summary>
        /// Every notification goes to every active request. A snapshot is taken so a handler that
        /// subscribes or unsubscribes does not change the collection being enumerated.
        /// </summary>
        private void _pramNotification_UpdateEvent(IL2Message Args)
        {
            var fixMsg = Args as FixMessage;
            if (fixMsg != null)
            {
                List<PramRequest> requesters = GetActiveRequestsSnapshot();
                foreach (var requester in requesters)
                {
                    requester.PramUpdate(fixMsg);
                }
            }
        }

        private bool TryGetActiveRequest(string reqId, out PramRequest requester)
        {
            lock (_activeRequests)
            {
                return _activeRequests.TryGetValue(reqId, out requester);
            }
        }

        /// <summary>
        /// The copy is made under the lock so callers can iterate without holding it.
        /// </summary>
        private List<PramRequest> GetActiveRequestsSnapshot()
        {
            lock (_activeRequests)
            {
                return new List<PramRequest>(_activeRequests.Values);
            }
        }

        /// <summary>
        /// Builds one FIX "V" batch with ID "&lt;user&gt;_Batch_&lt;n&gt;" and sends it to the pram
        /// server named in the user definition, or to "PramSvr" when none is set. The batch counter
        /// advances even when logged off. In that case nothing is sent, and the entries CheckStatus
        /// already dequeued are not put back.
        /// </summary>
        private void sendFixMessage(IEnumerable<QueuedPramRequest> requests)
        {
            int i = 0;
            string batchID = _userManager.UserName + "_Batch_" + (++_batchReqID).ToString();

            if (_logonState)
            {
                FixMessage batchrequest = new FixMessage();
                batchrequest.Set(FixTag.MsgType, "V"); // Inside Market Data-Request
                batchrequest.Set(FixTag.SenderCompID, _userManager.UserName);
                batchrequest.Set(FixTag.MsgSeqNum, batchID);
                batchrequest.Set(FixTag.RequestID, batchID);
                FixComplexEntry relateMsg = new FixComplexEntry(FixTag.NoRelatedMsg);

                foreach (QueuedPramRequest pramRequest in requests)
                {
                    i++;
                    // sendFixMessage is called only from CheckStatus, which passes at most 100
                    // entries, so this limit is not reached from there.
                    if (i > 100)
                    {
                        throw new NotSupportedException("More than 100 requests in a single fix bulk request is not currently supported");
                    }
                    FixSimpleEntrySortedDictionary subGroup = new FixSimpleEntrySortedDictionary();
                    subGroup.Dictionary.Add(FixTag.MDReqID, new FixSimpleEntry(FixTag.MDReqID, pramRequest.MessageID));
                    subGroup.Dictionary.Add(FixTag.Symbol, new FixSimpleEntry(FixTag.Symbol, pramRequest.Request.Symbol));
                    subGroup.Dictionary.Add(FixTag.SymbolSfx, new FixSimpleEntry(FixTag.SymbolSfx, pramRequest.Request.SymbolSfx));
                    subGroup.Dictionary.Add(FixTag.SubscriptionRequestType, new FixSimpleEntry(FixTag.SubscriptionRequestType, pramRequest.RequestType));
                    subGroup.Dictionary.Add(FixTag.PricingRole, new FixSimpleEntry(FixTag.PricingRole, pramRequest.Request.RequestType));
                    relateMsg.Add(subGroup);
                }

                batchrequest.Set(relateMsg);
                string pramServer = "PramSvr";
                if (_userManager.UserDefinition != null && _userManager.UserDefinition.PramServer != null)
                {
                    pramServer = _userManager.UserDefinition.PramServer;
                }

                // Sent through the pram interest handler to the chosen server name.
                _pram.SendMessage(batchrequest, pramServer, 1);
            }
        }

        /// <summary>
        /// Does nothing while logged off. Callers already hold the _activeRequests lock, and
        /// Monitor locks are reentrant, so the nested lock here does not block.
        /// </summary>
        private void privateSubscribeMarketData(PramRequest requester)
        {
            if (_logonState)
            {
                MakeNewRequestID(requester);
                requester.ForceSubscriptionState(SubscriptionDetails.InProgress);

                if (!string.IsNullOrEmpty(requester.MarketDataRequestID))
                {
                    lock (_activeRequests)
                    {
                        _activeRequests.Add(requester.MarketDataRequestID, requester);
                        // The ID is registered before its subscribe can be sent by CheckStatus, so
                        // replies to it can be matched.
                        _queuedSendMarketDataRequests.Enqueue(new QueuedPramRequest(requester.MarketDataRequestID, "1", requester));
                    }
                }
            }
        }

        /// <summary>
        /// Marks the request Failed with the given text and queues a cancel for its current ID.
        /// Removing it from _activeRequests is left to the caller. Does nothing while logged off.
        /// </summary>
        private void privateUnsubscribeMarketData(PramRequest requester, string msg)
        {
            if (_logonState)
            {

                requester.ForceSubscriptionState(new SubscriptionDetails(SubscriptionStatus.Failed, msg));
                _queuedSendMarketDataRequests.Enqueue(new QueuedPramRequest(requester.MarketDataRequestID, "2", requester));
            }
        }

        /// <summary>
        /// IDs take the form "&lt;user&gt;_&lt;symbol&gt;_&lt;type&gt;_&lt;n&gt;"; for example,
        /// user "u1", symbol "ABC", type "B" and a counter at 6 give "u1_ABC_B_7". The counter
        /// keeps IDs distinct across resubscribes of the same request.
        /// </summary>
        private void MakeNewRequestID(PramRequest requester)
        {
            string strReqId = _userManager.UserName;
            strReqId += "_";
            strReqId += requester.Symbol;
            strReqId += "_";
            strReqId += requester.RequestType;
            strReqId += "_";
            strReqId += ++_reqID;

            requester.UserName = _userManager.UserName;
            requester.MarketDataRequestID = strReqId;
        }
        #region Public Methods

        /// <summary>
        /// Subscribes to market data changes.
        /// </summary>
        /// <param name="requester">The object requesting subscription.</param>
        public void Subscribe(PramRequest requester)
        {
            // Cancels any active subscription first, so when logged on, resubscribing replaces the
            // old ID with a new one.
            Unsubscribe(requester);
            lock (_activeRequests)
            {
                privateSubscribeMarketData(requester);
                // An empty or inactive ID means nothing was sent, so the request waits for the next logon.
                if (string.IsNullOrEmpty(requester.MarketDataRequestID)
                    || !_activeRequests.ContainsKey(requester.MarketDataRequestID))
                {
                    lock (_pendingRequests)
                    {
                        _pendingRequests.Add(requester);
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when the request's ID is currently active; a request waiting in
        /// _pendingRequests stays there.
        /// </summary>
        public void Unsubscribe(PramRequest requester)
        {
            lock (_activeRequests)
            {
                if (!string.IsNullOrEmpty(requester.MarketDataRequestID)
                    && _activeRequests.ContainsKey(requester.MarketDataRequestID))
                {
                    _activeRequests.Remove(requester.MarketDataRequestID);
                    privateUnsubscribeMarketData(requester,"");
                }
            }
        }

        #endregion Public Methods
        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting resources.
        /// </summary>
        public void Dispose()
        {
            // SuppressFinalize keeps the finalizer from running the cleanup again.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool _disposed = false;

        /// <summary>
        /// Disposes of any managed or native resources.
        /// </summary>
        /// <param name="disposing">Set to <see langword="true" /> if managed objects are to be disposed; otherwise, set to <see langword="false" /> if not managed objects are to be disposed.</param>
        protected void Dispose(bool disposing)
        {
            // Guarded by _disposed, so a second call does nothing; the same steps run whether
            // disposing is true or false.
            if (!_disposed)
            {
                _disposed = true;
                if (processSendRequestsTimer != null)
                {
                    // Stops the timer from scheduling further CheckStatus calls.
                    processSendRequestsTimer.Dispose();
                }
            
                // Unhooks from the user manager so logon changes no longer reach this instance.
                _userManager.UpdateEvent -= UserManager_UpdateEvent;

                if (_pram != null)
                {
                    _pram.UpdateEvent -= _pram_UpdateEvent;
                    _pram.Dispose();
                    _pram = null;
                }

                if (_pramNotification != null)
                {
                    _pramNotification.UpdateEvent -= _pramNotification_UpdateEvent;
                    _pramNotification.Dispose();
                    _pramNotification = null;
                }
                // Once the maps are cleared, replies that arrive later find no active request.
                _activeRequests.Clear();
                _pendingRequests.Clear();
            }
        }

        #endregion IDisposable Members
    }
}
