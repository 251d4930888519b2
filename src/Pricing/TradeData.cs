using System;
using System.Collections.Generic;
using CALRIRIX.Business.Pricing.Common;
using CALRIRIX.Business.Pricing.Trades;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using CALRIRIX.GeneralFunctionLibrary.Fid;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.Pricing
{
    /// <summary>
    /// Time and sales of one symbol, subscribed through PRAM with PricingRole "2". The snapshot
    /// arrives on TradesSnapshotResponse as FID messages carrying the request's MDReqID, one trade
    /// each (TR, TD, TM, TP, VN, TRDPRC_1, TRDVOL_1, BID, ASK); the one with mtyp "srsp" ends it.
    /// Each later trade comes as such a message on the feed's group. A new snapshot replaces the
    /// trades held; its trades, like later ones, are handed on by the next update.
    /// </summary>
    public class TradeData : PramRequest, ITradeData
    {
        private const int MAX_RECORDS = 1000;
        private const string SnapshotEnd = "srsp";

        private readonly object _sync = new object();
        private List<Trade> _trades = new List<Trade>();
        private List<Trade> _updateCache = new List<Trade>();
        private InterestHandler _snapshot;
        private bool _disposed;

        public event SingleParamDelegate<ISubscriptionDetails> UpdateEvent;

        public TradeData(string symbol, string symbolSfx)
            : base(symbol, symbolSfx)
        {
            End = MAX_RECORDS;
        }

        /// <summary>
        /// Index of the first trade (newest first) GetSnapshot returns.
        /// </summary>
        public int Begin { get; set; }

        /// <summary>
        /// Index after the last trade GetSnapshot returns.
        /// </summary>
        public int End { get; set; }

        public int MaxRecords
        {
            get { return MAX_RECORDS; }
        }

        /// <summary>
        /// Only trades dated today are returned by GetSnapshot.
        /// </summary>
        public bool Today { get; set; }

        internal override string RequestType
        {
            get { return "2"; }
        }

        protected override void RequestSnapshot()
        {
            lock (_sync)
            {
                if (_disposed)
                    return;

                if (_snapshot == null)
                {
                    _snapshot = new InterestHandler(global::CALRIRIX.Business.InterestGroup.TradesSnapshotResponse);
                    _snapshot.UpdateEvent += Snapshot_UpdateEvent;
                }

                _trades = new List<Trade>();
                _updateCache = new List<Trade>();
            }

            if (!string.IsNullOrEmpty(PricePusher))
                _pramServer.AddPricingGatewayRequest(PricePusher, "1", this);
        }

        private void Snapshot_UpdateEvent(IL2Message args)
        {
            var msg = args as FidMessage;
            if (msg == null || !msg.TryGet(FidTag.MDReqID, out var requestId) || requestId != MarketDataRequestID)
                return;

            ParseSnapshot(msg);
        }

        /// <summary>
        /// Takes one snapshot message: its trade, if any; the end marker makes the data live.
        /// </summary>
        public void ParseSnapshot(FidMessage Msg)
        {
            if (Msg.TryGet(FidTag.TR, out _))
                lock (_sync)
                {
                    var trade = new Trade(Symbol, Msg);
                    AddTrade(trade);
                    _updateCache.Add(trade);
                }

            if (Msg.TryGet(FidTag.MsgType, out var type) && type == SnapshotEnd)
                SnapshotResponse();
        }

        protected override void OnUpdate(FidMessage msg)
        {
            if (!msg.TryGet(FidTag.TR, out _))
                return;

            var trade = new Trade(Symbol, msg);
            lock (_sync)
            {
                AddTrade(trade);
                _updateCache.Add(trade);
            }

            FireUpdateNotification(SubscriptionState);
        }

        private void AddTrade(Trade trade)
        {
            _trades.Insert(0, trade);
            if (_trades.Count > MAX_RECORDS)
                _trades.RemoveRange(MAX_RECORDS, _trades.Count - MAX_RECORDS);
        }

        protected override void ParsePramResponse(FixMessage msg)
        {
            if (msg.TryGet(FixTag.MDDataFeedOverride, out var data))
                Override = data.ToUpper().Equals("Y");
            if (msg.TryGet(FixTag.MDFeedPusher, out data))
                PricePusher = data;
            if (msg.TryGet(FixTag.MDFeedInterestGroup, out data))
                InterestGroup = data;

            var related = msg.GetComplexEntry(FixTag.NoRelatedSym);
            if (related != null && related.Entries.Count > 0 && related.Entries[0].TryGet(FixTag.Symbol, out data))
                WorkingSymbol = data;
        }

        protected override void FireUpdateNotification(ISubscriptionDetails type)
        {
            UpdateEvent?.Invoke(type);
        }

        /// <summary>
        /// The trades from Begin to End (at most MaxRecords), newest first; null until the
        /// subscription is live.
        /// </summary>
        public List<Trade> GetSnapshot()
        {
            if (!SubscriptionState.Equals(SubscriptionDetails.Successful))
                return null;

            lock (_sync)
            {
                var result = new List<Trade>();
                var end = Math.Min(Math.Min(End, _trades.Count), Begin + MAX_RECORDS);
                for (var i = Math.Max(Begin, 0); i < end; i++)
                    if (!Today || IsToday(_trades[i]))
                        result.Add(_trades[i]);
                return result;
            }
        }

        private static bool IsToday(Trade trade)
        {
            return !DateTime.TryParse(trade.Date, out var date) || date.Date == DateTime.Today;
        }

        public TradeUpdate GetUpdateandClearUpdateCache()
        {
            var update = new TradeUpdate(Symbol, SubscriptionState);
            lock (_sync)
            {
                update.Trades.AddRange(_updateCache);
                _updateCache = new List<Trade>();
            }
            return update;
        }

        public void Clear()
        {
            lock (_sync)
            {
                _trades = new List<Trade>();
                _updateCache = new List<Trade>();
            }
        }

        public object Clone()
        {
            var clone = (TradeData)MemberwiseClone();
            lock (_sync)
            {
                clone._trades = new List<Trade>(_trades);
                clone._updateCache = new List<Trade>(_updateCache);
            }
            return clone;
        }

        protected override void Dispose(bool disposing)
        {
            lock (_sync)
            {
                if (!_disposed)
                {
                    _disposed = true;
                    if (_snapshot != null)
                    {
                        _snapshot.UpdateEvent -= Snapshot_UpdateEvent;
                        _snapshot.Dispose();
                        _snapshot = null;
                    }
                }
            }

            base.Dispose(disposing);
        }
    }
}
