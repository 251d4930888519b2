using System;
using System.Collections.Generic;
using CALRIRIX.Business.TradebookHistory;
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using CALRIRIX.Messaging;

namespace CALRIRIX.Business.TradeBook
{
    /// <summary>
    /// Loads the trade book from the trade server and keeps it up to date.
    /// Wire format (FIX, SOH separated):
    /// - orders of a day and history pages: OrderMassStatusRequest (35=AF) with MassStatusReqID (584)
    ///   = request token, MassStatusReqType (585) = 7 and Account, sent on group BlotterOrders to the
    ///   trade server. A day is TradeDate (75, yyyyMMdd); a history query has StartDate (916) and
    ///   EndDate (917) as FIX UTC times, filters as comma separated lists in Account, OrdType,
    ///   SecurityID (ISINs), Symbol, SenderCompID (clients), Side, OrdStatus (statuses to include),
    ///   ExcludeOrdStatus, IncludeHFT (Y/N), and LastUpdateTime (779) to continue after a page.
    /// - trades of an order: 35=AD with ClOrdID and MassStatusReqID, on BlotterOrders.
    /// - replies arrive on BlotterOrders, single or bulk (several messages joined by char 5, led by
    ///   two of them), each with the request's MassStatusReqID: execution reports (35=8) for orders,
    ///   trades marked LastFragment=Y. The last message of a reply carries LastMsgSeqNumProcessed=Y;
    ///   for a history page also LastRptRequested=N when more pages follow, and LastUpdateTime to
    ///   continue from.
    /// - live execution reports of every user's orders are broadcast on AllBlotterOrders; those of
    ///   orders the book already holds are also taken from Transactional (replies to this client).
    /// - cancel: OrderCancelRequest (35=F) on Transactional; the answer (35=8 or 35=9) carries the
    ///   cancel's ClOrdID.
    /// </summary>
    public sealed class OrderLoader : IDisposable
    {
        private const string TodayToken = "TODAY";
        private const string OrderMassStatusRequest = "AF";
        private const string TradeCaptureReportRequest = "AD";
        private const string OrderCancelRequest = "F";
        private const string ExecutionReport = "8";
        private const string OrderCancelReject = "9";

        private readonly OrderRepository _repository;
        private readonly object _sync = new object();
        private readonly Dictionary<string, TwoParamsDelegate<string, HistoryResponseArgs>> _historyRequests = new Dictionary<string, TwoParamsDelegate<string, HistoryResponseArgs>>();
        private readonly Dictionary<string, List<FixSimpleEntrySortedDictionary>> _historyResults = new Dictionary<string, List<FixSimpleEntrySortedDictionary>>();
        private readonly HashSet<string> _dayRequests = new HashSet<string>();
        private readonly Dictionary<string, string> _tradeRequests = new Dictionary<string, string>();
        private readonly Dictionary<string, List<Execution>> _tradeResults = new Dictionary<string, List<Execution>>();
        private readonly Dictionary<string, TwoParamsDelegate<string, CancelResponseArgs>> _cancelRequests = new Dictionary<string, TwoParamsDelegate<string, CancelResponseArgs>>();
        private bool _started;
        private volatile bool _isTodayDataDownloaded;

        internal OrderLoader(OrderRepository repository)
        {
            _repository = repository;
        }

        public event EventHandler<OrdersDownloadCompletedEventArgs> OrdersDownloadCompleted;

        public event EventHandler<TradesDownloadCompletedEventArgs> TradesDownloadCompleted;

        /// <summary>
        /// True once today's orders have all arrived.
        /// </summary>
        public bool IsTodayDataDownloaded
        {
            get { return _isTodayDataDownloaded; }
        }

        /// <summary>
        /// Subscribes to the order groups and requests today's orders.
        /// </summary>
        public void Start()
        {
            lock (_sync)
            {
                if (_started)
                    return;
                _started = true;
            }

            SecomConnection.Instance.AddInterest(InterestGroupName.BlotterOrders, InterestGroupType.Transactional, OnBlotterMessage);
            SecomConnection.Instance.AddInterest(InterestGroupName.AllBlotterOrders, InterestGroupType.X, OnOrderBroadcast);
            SecomConnection.Instance.AddInterest(InterestGroupName.Transactional, InterestGroupType.TX, OnTransactionalMessage);

            _isTodayDataDownloaded = false;
            RequestOrders(DateTime.Today, TodayToken);
        }

        public void Stop()
        {
            lock (_sync)
            {
                if (!_started)
                    return;
                _started = false;
            }

            SecomConnection.Instance.RemoveInterest(InterestGroupName.BlotterOrders, OnBlotterMessage);
            SecomConnection.Instance.RemoveInterest(InterestGroupName.AllBlotterOrders, OnOrderBroadcast);
            SecomConnection.Instance.RemoveInterest(InterestGroupName.Transactional, OnTransactionalMessage);
        }

        /// <summary>
        /// Requests the orders of one day; OrdersDownloadCompleted carries the token when they are in.
        /// </summary>
        public void RequestOrders(DateTime date, string token)
        {
            var msg = NewRequest(OrderMassStatusRequest, token);
            msg.Set(FixTag.TradeDate, date.ToString("yyyyMMdd"));

            lock (_sync)
                _dayRequests.Add(token);

            Send(msg, InterestGroupName.BlotterOrders);
        }

        /// <summary>
        /// Requests the trades of an order; TradesDownloadCompleted follows when they are in, and
        /// OrderRepository.GetExecutions then holds them.
        /// </summary>
        public void RequestTrades(string clientOrderId)
        {
            var token = Guid.NewGuid().ToString();
            var msg = NewRequest(TradeCaptureReportRequest, token);
            msg.Set(FixTag.ClOrdID, clientOrderId);

            lock (_sync)
            {
                _tradeRequests[token] = clientOrderId;
                _tradeResults[token] = new List<Execution>();
            }

            Send(msg, InterestGroupName.BlotterOrders);
        }

        /// <summary>
        /// Requests one page of order history; the callback gets the token and the page.
        /// </summary>
        public void RequestHistoricalDate(HistoricalQuery query, string token, TwoParamsDelegate<string, HistoryResponseArgs> callback)
        {
            var msg = NewRequest(OrderMassStatusRequest, token);
            msg.Set(FixTag.StartDate, FixValueConvert.From(query.DayTimeFrom.ToUniversalTime()));
            msg.Set(FixTag.EndDate, FixValueConvert.From(query.DayTimeTo.ToUniversalTime()));
            if (!string.IsNullOrEmpty(query.LastUpdateTime))
                msg.Set(FixTag.LastUpdateTime, query.LastUpdateTime);
            SetList(msg, FixTag.Account, query.Accounts);
            SetList(msg, FixTag.OrdType, query.Types);
            SetList(msg, FixTag.SecurityID, query.ISINs);
            SetList(msg, FixTag.Symbol, query.Symbols);
            SetList(msg, FixTag.SenderCompID, query.ClientIDs);
            if (!string.IsNullOrEmpty(query.Direction))
                msg.Set(FixTag.Side, SideFromDirection(query.Direction));
            if (query.Statuses != null)
            {
                SetList(msg, FixTag.OrdStatus, query.Statuses.IncludeList);
                SetList(msg, FixTag.ExcludeOrdStatus, query.Statuses.ExcludeList);
            }
            msg.Set(FixTag.IncludeHFT, query.IncludeHFT ? "Y" : "N");

            lock (_sync)
            {
                _historyRequests[token] = callback;
                _historyResults[token] = new List<FixSimpleEntrySortedDictionary>();
            }

            Send(msg, InterestGroupName.BlotterOrders);
        }

        /// <summary>
        /// Sends a cancel for the order; the callback gets the order id and the server's answer.
        /// </summary>
        public void CancelOrder(string clOrdId, string orderId, string symbolSfx, string symbol, string securityId, string idSource, string size,
            string securityType, string client, string senderSubId, string side, string parentId, string tradeType, string currency,
            string account, string price, TwoParamsDelegate<string, CancelResponseArgs> callback)
        {
            var cancelId = AccountManager.Instance.NewClientOrderID;

            var msg = new FixMessage();
            msg.Set(FixTag.MsgType, OrderCancelRequest);
            msg.Set(FixTag.ClOrdID, cancelId);
            msg.Set(FixTag.OrigClientOrderID, clOrdId);
            SetIfAny(msg, FixTag.OrderID, orderId);
            SetIfAny(msg, FixTag.Exchange, symbolSfx);
            SetIfAny(msg, FixTag.Symbol, symbol);
            SetIfAny(msg, FixTag.SecurityID, securityId);
            SetIfAny(msg, FixTag.IDSource, idSource);
            SetIfAny(msg, FixTag.OrderQty, size);
            SetIfAny(msg, FixTag.SecurityType, securityType);
            SetIfAny(msg, FixTag.SenderCompID, client);
            SetIfAny(msg, FixTag.SenderSubID, senderSubId);
            SetIfAny(msg, FixTag.Side, side);
            SetIfAny(msg, FixTag.ParentClOrdID, parentId);
            SetIfAny(msg, FixTag.TradeReportSubType, tradeType);
            SetIfAny(msg, FixTag.Currency, currency);
            SetIfAny(msg, FixTag.Account, account);
            SetIfAny(msg, FixTag.Price, price);
            msg.Set(FixTag.TransactTime, FixValueConvert.From(DateTime.UtcNow));

            lock (_sync)
                _cancelRequests[cancelId] = (id, args) =>
                {
                    args.OrderID = orderId;
                    callback?.Invoke(clOrdId, args);
                };

            Send(msg, InterestGroupName.Transactional);
        }

        #region Messages

        private FixMessage NewRequest(string msgType, string token)
        {
            var msg = new FixMessage();
            msg.Set(FixTag.MsgType, msgType);
            msg.Set(FixTag.MassStatusReqID, token);
            msg.Set(FixTag.MassStatusReqType, "7");
            SetIfAny(msg, FixTag.Account, AccountManager.Instance.Account);
            return msg;
        }

        private static void Send(FixMessage msg, string group)
        {
            TradeBook.WriteDebugLine("Send " + msg.Get(FixTag.MsgType) + " on " + group);
            SecomConnection.Instance.SendMessage(msg.ToString(), group, AccountManager.Instance.TradeServerName);
        }

        private static void SetIfAny(FixMessage msg, FixTag tag, string value)
        {
            if (!string.IsNullOrEmpty(value))
                msg.Set(tag, value);
        }

        private static void SetList(FixMessage msg, FixTag tag, List<string> values)
        {
            if (values != null && values.Count > 0)
                msg.Set(tag, string.Join(",", values));
        }

        private static string SideFromDirection(string direction)
        {
            switch (direction.ToUpperInvariant())
            {
                case "BUY": return "1";
                case "SELL": return "2";
                default: return direction;
            }
        }

        /// <summary>
        /// Replies to requests: single or bulk messages, routed by MassStatusReqID.
        /// </summary>
        private void OnBlotterMessage(string text, string group, int msgId, string fromUser)
        {
            var parts = DataModel.Utils.IsBulkMessage(text) ? DataModel.Utils.GetMessagesFromBulk(text) : new[] { text };
            foreach (var part in parts)
            {
                if (string.IsNullOrEmpty(part))
                    continue;

                try
                {
                    OnReply(new FixMessage(part));
                }
                catch (Exception ex)
                {
                    Logger.LogError("OrderLoader - cannot process blotter message", ex);
                }
            }
        }

        private void OnReply(FixMessage msg)
        {
            msg.TryGet(FixTag.MassStatusReqID, out var token);
            if (token == null)
                return;

            TwoParamsDelegate<string, HistoryResponseArgs> historyCallback = null;
            List<FixSimpleEntrySortedDictionary> historyResult = null;
            string tradesOf = null;
            bool isDay;
            lock (_sync)
            {
                isDay = _dayRequests.Contains(token);
                if (_historyRequests.TryGetValue(token, out historyCallback))
                    historyResult = _historyResults[token];
                _tradeRequests.TryGetValue(token, out tradesOf);
            }

            var end = DataModel.Utils.IsEndOfBulkMessage(msg);

            if (isDay)
            {
                if (msg.Get(FixTag.MsgType) == ExecutionReport)
                    _repository.AddOrder(msg);

                if (end)
                {
                    lock (_sync)
                        _dayRequests.Remove(token);
                    if (token == TodayToken)
                        _isTodayDataDownloaded = true;
                    OrdersDownloadCompleted?.Invoke(this, new OrdersDownloadCompletedEventArgs(token));
                }
            }
            else if (historyCallback != null)
            {
                if (msg.Get(FixTag.MsgType) == ExecutionReport)
                    historyResult.Add(ToEntries(msg));

                if (end)
                {
                    lock (_sync)
                    {
                        _historyRequests.Remove(token);
                        _historyResults.Remove(token);
                    }

                    msg.TryGet(FixTag.LastRptRequested, out var lastReport);
                    msg.TryGet(FixTag.LastUpdateTime, out var lastUpdateTime);
                    historyCallback(token, new HistoryResponseArgs
                    {
                        Orders = historyResult,
                        IncompleteResponse = lastReport == "N",
                        LastUpdateTime = lastUpdateTime
                    });
                }
            }
            else if (tradesOf != null)
            {
                var order = _repository.GetOrder(tradesOf);
                if (order != null && DataModel.Utils.IsTradeMessage(msg))
                    lock (_sync)
                        _tradeResults[token].Add(new Execution(order, msg));

                if (DataModel.Utils.IsTradeMessageEnd(msg))
                {
                    List<Execution> executions;
                    lock (_sync)
                    {
                        _tradeRequests.Remove(token);
                        executions = _tradeResults[token];
                        _tradeResults.Remove(token);
                    }
                    _repository.SetExecutions(tradesOf, executions);
                    TradesDownloadCompleted?.Invoke(this, new TradesDownloadCompletedEventArgs(tradesOf));
                }
            }
        }

        private static FixSimpleEntrySortedDictionary ToEntries(FixMessage msg)
        {
            var entries = new FixSimpleEntrySortedDictionary();
            foreach (var entry in msg.Entries)
                if (entry.Value is FixSimpleEntry)
                    entries.Set(entry.Key, entry.Value.Value);
            return entries;
        }

        /// <summary>
        /// Live execution reports of the user's orders.
        /// </summary>
        private void OnOrderBroadcast(string text, string group, int msgId, string fromUser)
        {
            try
            {
                var msg = new FixMessage(text);
                // Every user's orders are broadcast; the book takes those of the user's accounts.
                if (msg.Get(FixTag.MsgType) == ExecutionReport && AccountManager.Instance.HasAccount(msg.Get(FixTag.Account)))
                    _repository.AddOrder(msg);
            }
            catch (Exception ex)
            {
                Logger.LogError("OrderLoader - cannot process order update", ex);
            }
        }

        /// <summary>
        /// Answers to cancels sent by CancelOrder, matched on the cancel's ClOrdID; other execution
        /// reports update the orders the book holds.
        /// </summary>
        private void OnTransactionalMessage(string text, string group, int msgId, string fromUser)
        {
            FixMessage msg;
            try
            {
                msg = new FixMessage(text);
            }
            catch (Exception)
            {
                return;
            }

            var msgType = msg.Get(FixTag.MsgType);
            if (msgType != ExecutionReport && msgType != OrderCancelReject)
                return;

            TwoParamsDelegate<string, CancelResponseArgs> callback = null;
            var cancelId = msg.Get(FixTag.ClOrdID);
            lock (_sync)
            {
                if (cancelId != null && _cancelRequests.TryGetValue(cancelId, out callback))
                    _cancelRequests.Remove(cancelId);
            }

            if (callback == null)
            {
                // An execution report of an order the book holds (sent from this client).
                if (msgType == ExecutionReport && _repository.GetOrder(DataModel.Utils.GetCurrentClientOrderId(msg)) != null)
                    _repository.AddOrder(msg);
                return;
            }

            msg.TryGet(FixTag.Text, out var reason);
            var status = msg.Get(FixTag.OrdStatus);
            callback(cancelId, new CancelResponseArgs
            {
                FixMessage = msg,
                Success = msgType == ExecutionReport && status != "8",
                Reason = reason
            });
        }

        #endregion

        public void Dispose()
        {
            Stop();
        }
    }
}
