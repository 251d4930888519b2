/*
 * Requests tiered margin data per account and epic over the instrument-data FIX channel and caches
 * the answers. GetTieredMargin serves a cached parsed result, or parses cached raw text, or queues
 * a MarginRequest and sends it; a second caller for a request that is still pending has its
 * callback combined onto that request. SendTieredMarginsRequest moves queued requests to the sent
 * list under _dataPadLock and sends them after releasing it. Replies arrive through the
 * InterestHandler and are processed on the thread pool. Each is matched to a sent request by
 * account and epic and then cached, and the callbacks run on the thread pool, outside the lock.
 */
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Messaging;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business.BetInputAccountService
{
    internal class AccountTieredMarginsRequesterService
    {
        private static readonly object _singletonPadlock = new object();
        private static AccountTieredMarginsRequesterService _instance;
        /// <summary>
        /// Lazily creates one shared instance bound to UserManager.Instance, checking again inside
        /// the lock so two racing threads still create only one.
        /// </summary>
        public static AccountTieredMarginsRequesterService Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_singletonPadlock)
                    {
                        if (_instance == null)
                            _instance = new AccountTieredMarginsRequesterService(UserManager.Instance);
                    }
                }

                return _instance;
            }
        }

        private readonly InterestHandler _instrumentDataHandler = new InterestHandler(InterestGroup.InstrumentData, true);

        /// <summary>
        /// Used both as the MSGTYPE of outgoing requests and to pick replies out of all
        /// instrument-data messages.
        /// </summary>
        public static readonly string TieredMarginMessageType = "Utm";

        private readonly IUserManager _userManager;

        private object _dataPadLock = new object();
        /// <summary>
        /// These four collections are read and changed only while _dataPadLock is held.
        /// </summary>
        private List<ParsedMessage> _parsedMessages = new List<ParsedMessage>();
        /// <summary>
        /// Raw reply text keyed by account and epic, without lot size, so one reply can be parsed
        /// again for any lot size.
        /// </summary>
        private CALRIRIX.GeneralFunctionLibrary.TwoKeyedDictionary<string, string, string> _baseMessageCache = new TwoKeyedDictionary<string, string, string>();
        private List<MarginRequest> _marginRequestsToSend = new List<MarginRequest>();
        /// <summary>
        /// Requests already sent and awaiting a reply; a matching reply removes its request.
        /// </summary>
        private List<MarginRequest> _marginRequestsSent = new List<MarginRequest>();

        public AccountTieredMarginsRequesterService(IUserManager userManager)
        {
            _userManager = userManager;
            _instrumentDataHandler.UpdateEvent += InstrumentDataHandlerOnUpdateEvent;
        }

        private void InstrumentDataHandlerOnUpdateEvent(IL2Message l2Message)
        {
            // Parsing and lock waits happen on a thread-pool work item rather than on the thread
            // raising the update.
            WaitCallback cb = (a) => { ProcessMarginMessage(l2Message); };
            ThreadPool.UnsafeQueueUserWorkItem(cb, null);
        }

        private void ProcessMarginMessage(IL2Message l2Message)
        {
            try
            {
                FixMessage message = l2Message as FixMessage;

                // Non-FIX messages, and FIX messages missing MSGTYPE, ACCOUNT, TEXT or SYMBOL, are
                // ignored without logging.
                if (message == null) return;

                string msgType;
                if (message.TryGet(CALRIRIX.GeneralFunctionLibrary.Fix.FixTag.MSGTYPE, out msgType))
                {
                    if (msgType == TieredMarginMessageType)
                    {
                        string account;
                        if (message.TryGet(CALRIRIX.GeneralFunctionLibrary.Fix.FixTag.ACCOUNT, out account))
                        {
                            string dataMessage;
                            if (message.TryGet(CALRIRIX.GeneralFunctionLibrary.Fix.FixTag.TEXT, out dataMessage))
                            {
                                string epic;
                                if (message.TryGet(CALRIRIX.GeneralFunctionLibrary.Fix.FixTag.SYMBOL, out epic))
                                {
                                    MarginRequest req = null;
                                    AccountTieredMarginsV2 preParsedMargins = null;
                                    lock (_dataPadLock)
                                    {
                                        // Replies carry no lot size, so the earliest-added sent
                                        // request with the same account and epic is the one
                                        // matched.
                                        foreach (MarginRequest sentRequest in _marginRequestsSent)
                                        {
                                            if (sentRequest.Account == account && sentRequest.Epic == epic)
                                            {
                                                req = sentRequest;

                                                PerformanceTracker.Instance.AddUTMResponse(account, epic);

                                                break;
                                            }
                                        }

                                        // A reply with no matching sent request is dropped, and
                                        // its text is not cached.
                                        if (req != null)
                                        {
                                            _marginRequestsSent.Remove(req);
                                            _baseMessageCache.TryAdd(req.Account, req.Epic, dataMessage);
                                            preParsedMargins = new AccountTieredMarginsV2(req.Account, dataMessage);
                                            // Stored under the request's lot size so that
                                            // GetParsedMessage finds it on the next call.
                                            _parsedMessages.Add(new ParsedMessage(req.Account, req.Epic, req.LotSize, preParsedMargins));
                                        }
                                    }

                                    if (req != null)
                                    {
                                        // Runs outside the lock on its own work item; Callback may
                                        // hold several combined delegates, so every caller that
                                        // joined this request is answered.
                                        ThreadPool.UnsafeQueueUserWorkItem(state =>
                                        {
                                            req.Callback(req.Account, req.Epic, preParsedMargins);
                                        }
                                        , null);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged together with the raw message and not rethrown.
                Logger.Log(LogLevel.FATAL, "Error in fix message", ex);
                if (l2Message != null)
                {
                    Logger.LogError("Input message : " + l2Message);
                }
            }
        }

        public void SendTieredMarginsRequest()
        {
            // With no entry assembly, nothing is sent and queued requests stay queued.
            if (Assembly.GetEntryAssembly() == null)
                return;

            // A blank user name logs a fatal entry and also leaves every queued request queued for
            // a later call.
            if (!string.IsNullOrEmpty(_userManager.UserName))
            {
                List<CALRIRIX.GeneralFunctionLibrary.Fix.FixMessage> reqsToSend = new List<CALRIRIX.GeneralFunctionLibrary.Fix.FixMessage>();

                lock (_dataPadLock)
                {
                    // Every queued request is sent, not just the one that led to this call, and
                    // each moves to the sent list as its message is built.
                    foreach (MarginRequest req in _marginRequestsToSend)
                    {
                        var fixMessage = new CALRIRIX.GeneralFunctionLibrary.Fix.FixMessage();
                        fixMessage.Set(CALRIRIX.GeneralFunctionLibrary.Fix.FixTag.MSGTYPE, TieredMarginMessageType);
                        fixMessage.Set(CALRIRIX.GeneralFunctionLibrary.Fix.FixTag.SENDERCOMPID, _userManager.UserName);
                        fixMessage.Set(CALRIRIX.GeneralFunctionLibrary.Fix.FixTag.SYMBOL, req.Epic);
                        fixMessage.Set(CALRIRIX.GeneralFunctionLibrary.Fix.FixTag.ACCOUNT, req.Account);
                        fixMessage.Set(CALRIRIX.GeneralFunctionLibrary.Fix.FixTag.CSTMAPPLVERID, "2.0");
                        reqsToSend.Add(fixMessage);

                        _marginRequestsSent.Add(req);
                    }

                    _marginRequestsToSend.Clear();
                }

                // Messages are sent after the lock is released, so sending does not hold up
                // GetTieredMargin callers.
                foreach (CALRIRIX.GeneralFunctionLibrary.Fix.FixMessage message in reqsToSend)
                {
                    _instrumentDataHandler.SendMessage(message, _userManager.InstrumentServerName, 1u);

                    PerformanceTracker.Instance.AddUTMRequest(message[CALRIRIX.GeneralFunctionLibrary.Fix.FixTag.ACCOUNT], message[CALRIRIX.GeneralFunctionLibrary.Fix.FixTag.SYMBOL]);
                }
            }
            else
            {
                Logger.Log(LogLevel.FATAL, "AccountTieredMarginsRequesterService:: UserManager UserName is blank or NULL.");
            }
        }

        public void GetTieredMargin(string account, string epic, string lotSize, AccountTieredMarginsRequester.OnTieredMarginsRequestResponseDel marginResponse)
        {
            AccountTieredMarginsV2 preParsedMargins = null;
            string dataMessage;
            bool sendMessage = false;
            lock (_dataPadLock)
            {
                // Lookup order: parsed result for this exact lot size, then raw text for the
                // account and epic, then a pending request, and only then a new request.
                ParsedMessage parsedMessage = GetParsedMessage(account, epic, lotSize);
                if (parsedMessage != null)
                {
                    preParsedMargins = parsedMessage.Margins;
                }
                else
                {
                    if (_baseMessageCache.TryGetValue(account, epic, out dataMessage))
                    {
                        // Parsing cached text needs no network round trip, and the new parse is
                        // stored under this lot size.
                        preParsedMargins = new AccountTieredMarginsV2(account, dataMessage);
                        _parsedMessages.Add(new ParsedMessage(account, epic, lotSize, preParsedMargins));
                    }
                    else
                    {
                        MarginRequest req = GetMarginRequest(account, epic, lotSize);
                        if (req == null)
                        {
                            req = new MarginRequest(account, epic, lotSize, marginResponse);
                            _marginRequestsToSend.Add(req);
                            sendMessage = true;
                        }
                        else
                        {
                            // Joins the pending request: its callback is combined with this one,
                            // so a single reply answers both and no extra message is sent.
                            req.Callback += marginResponse;
                        }
                    }
                }
            }

            // Cached results are also delivered on the thread pool, so callers receive answers
            // asynchronously, just as they do for network replies.
            if (preParsedMargins != null)
            {
                ThreadPool.UnsafeQueueUserWorkItem(state =>
                {
                    marginResponse(account, epic, preParsedMargins);
                }
                , null);
            }
            else
            {
                // Only a newly created request triggers a send; a joined request is already queued
                // or sent.
                if (sendMessage)
                {
                    SendTieredMarginsRequest();
                }
            }
        }

        private ParsedMessage GetParsedMessage(string account, string epic, string lotSize)
        {
            foreach (ParsedMessage parsedMessage in _parsedMessages)
            {
                if (parsedMessage.Account == account && parsedMessage.Epic == epic && parsedMessage.LotSize == lotSize)
                {
                    return parsedMessage;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches queued requests before sent ones, and both must match account, epic and lot
        /// size.
        /// </summary>
        private MarginRequest GetMarginRequest(string account, string epic, string lotSize)
        {
            foreach (MarginRequest req in _marginRequestsToSend)
            {
                if (req.Account == account && req.Epic == epic && req.LotSize == lotSize)
                {
                    return req;
                }
            }

            foreach (MarginRequest sentReq in _marginRequestsSent)
            {
                if (sentReq.Account == account && sentReq.Epic == epic && sentReq.LotSize == lotSize)
                {
                    return sentReq;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// One parsed margin result, cached per account, epic and lot size.
    /// </summary>
    internal class ParsedMessage
    {
        public ParsedMessage(string account, string epic, string lotSize, AccountTieredMarginsV2 preParsedMargins)
        {
            Account = account;
            Epic = epic;
            LotSize = lotSize;
            Margins = preParsedMargins;
        }

        public string Account { get; set; }
        public string Epic { get; set; }
        public string LotSize { get; set; }
        public AccountTieredMarginsV2 Margins { get; set; }
    }

    internal class MarginRequest
    {
        public MarginRequest(string account, string epic, string lotSize, AccountTieredMarginsRequester.OnTieredMarginsRequestResponseDel marginResponse)
        {
            Account = account;
            Epic = epic;
            LotSize = lotSize;
            Callback = marginResponse;
        }

        public string Account { get; private set; }
        public string Epic { get; private set; }
        public string LotSize { get; private set; }
        /// <summary>
        /// Settable so later callers can combine their delegates onto a pending request.
        /// </summary>
        public AccountTieredMarginsRequester.OnTieredMarginsRequestResponseDel Callback { get; set; }

    }
}
