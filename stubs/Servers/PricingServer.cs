// Stand-in for the pricing servers (not available here): the PRAM server and the price pusher it
// routes to, answering from stubs/data/prices.xml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using CALRIRIX.GeneralFunctionLibrary.Fid;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.StandIns
{
    /// <summary>
    /// The PRAM server (PramSvr): it routes price subscriptions to a price pusher. A request (35=V)
    /// holds NoRelatedMsg groups of MDReqID, Symbol, SymbolSfx, SubscriptionRequestType (1
    /// subscribe, 2 cancel) and PricingRole. Each subscription to a symbol the pusher prices gets
    /// its own reply on the sender's group: 35=W with the MDReqID, MDFeedPusher (the pusher's
    /// name), MDFeedInterestGroup (the group the symbol's updates go to), MDDataFeedOverride=N and
    /// a NoRelatedSym group with the symbol; an unknown symbol gets 35=Y with the MDReqID and a
    /// Text. A cancel ends the pusher's subscription of that MDReqID.
    /// </summary>
    public class PricingServer : StandInServer
    {
        public const string Name = "PramSvr";

        /// <summary>
        /// Tick interval of the pusher in milliseconds; 0 ticks only on PricePusherServer.Tick().
        /// </summary>
        public PricingServer(int tickMilliseconds = 0) : base(Name)
        {
            Feed = new PricePusherServer(tickMilliseconds);
        }

        public PricePusherServer Feed { get; }

        protected override void OnMessage(string text, string replyGroup)
        {
            var request = new FixMessage(text);
            if (request.Get(FixTag.MsgType) != "V")
                return;

            FixComplexEntry related = request.GetComplexEntry(FixTag.NoRelatedMsg);
            if (related == null)
                return;

            foreach (FixSimpleEntrySortedDictionary entry in related.Entries)
            {
                entry.TryGet(FixTag.MDReqID, out string requestId);
                entry.TryGet(FixTag.Symbol, out string symbol);
                entry.TryGet(FixTag.SubscriptionRequestType, out string type);
                entry.TryGet(FixTag.PricingRole, out string role);

                if (type == "2")
                {
                    Feed.Cancel(requestId);
                    continue;
                }

                var reply = new FixMessage();
                reply.Set(FixTag.MDReqID, requestId);
                if (!Feed.Prices(symbol))
                {
                    reply.Set(FixTag.MsgType, "Y");
                    reply.Set(FixTag.Text, "Unknown symbol " + symbol);
                    Reply(replyGroup, reply);
                    continue;
                }

                reply.Set(FixTag.MsgType, "W");
                reply.Set(FixTag.MDFeedPusher, PricePusherServer.Name);
                reply.Set(FixTag.MDFeedInterestGroup, PricePusherServer.FeedGroup(symbol, role));
                reply.Set(FixTag.MDDataFeedOverride, "N");
                var routed = new FixComplexEntry(FixTag.NoRelatedSym);
                var routedSymbol = new FixSimpleEntrySortedDictionary();
                routedSymbol.Dictionary.Add(FixTag.Symbol, new FixSimpleEntry(FixTag.Symbol, symbol));
                routed.Add(routedSymbol);
                reply.Set(routed);
                Reply(replyGroup, reply);
            }
        }

        /// <summary>
        /// Unregisters this server and its pusher.
        /// </summary>
        public new void Dispose()
        {
            Feed.Dispose();
            base.Dispose();
        }
    }

    /// <summary>
    /// The price pusher (PricingGateway1). A gateway request (35=V, NoRelatedMsg groups of MDReqID,
    /// Symbol, SymbolSfx, SubscriptionRequestType, PricingRole) gets, per group, a level 1 snapshot
    /// as a FID message on PricingSnapshotResponse: MDReqID, epic, bbid, bask, midp, ltde, cprc,
    /// bbvl, bavl, iscf (when the data has a scaling factor) and udtm, or for a heartbeat symbol
    /// MDReqID, epic and tist. Each Tick moves every subscribed symbol's bid, ask and last one
    /// step (up on odd ticks, back on even ones) and sends one FID update per symbol on its feed
    /// group (epic, bbid, bask, midp, ltde, udtm; a heartbeat sends epic and tist).
    /// </summary>
    public class PricePusherServer : StandInServer
    {
        public const string Name = "PricingGateway1";
        public const string SnapshotGroup = "PricingSnapshotResponse";

        private readonly object _sync = new object();
        private readonly Dictionary<string, XElement> _prices;
        private readonly Dictionary<string, string> _subscriptions = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _roles = new Dictionary<string, string>();
        private readonly Timer _timer;
        private int _ticks;

        public PricePusherServer(int tickMilliseconds) : base(Name)
        {
            _prices = XElement.Load(DataFile("prices.xml")).Elements()
                .ToDictionary(p => (string)p.Attribute("Symbol"), StringComparer.Ordinal);
            if (tickMilliseconds > 0)
                _timer = new Timer(state => Tick(), null, tickMilliseconds, tickMilliseconds);
        }

        /// <summary>
        /// The group a symbol's updates go out on, for a pricing role (1 level 1, 0 level 2).
        /// </summary>
        public static string FeedGroup(string symbol, string role)
        {
            return "MDFeed.L" + (role == "0" ? "2" : "1") + "." + symbol;
        }

        public bool Prices(string symbol)
        {
            return symbol != null && _prices.ContainsKey(symbol);
        }

        /// <summary>
        /// Whether any subscription of the symbol is open now.
        /// </summary>
        public bool IsSubscribed(string symbol)
        {
            lock (_sync) return _subscriptions.ContainsValue(symbol);
        }

        public void Cancel(string requestId)
        {
            lock (_sync)
            {
                if (requestId != null)
                {
                    _subscriptions.Remove(requestId);
                    _roles.Remove(requestId);
                }
            }
        }

        protected override void OnMessage(string text, string replyGroup)
        {
            var request = new FixMessage(text);
            FixComplexEntry related = request.GetComplexEntry(FixTag.NoRelatedMsg);
            if (request.Get(FixTag.MsgType) != "V" || related == null)
                return;

            foreach (FixSimpleEntrySortedDictionary entry in related.Entries)
            {
                entry.TryGet(FixTag.MDReqID, out string requestId);
                entry.TryGet(FixTag.Symbol, out string symbol);
                entry.TryGet(FixTag.PricingRole, out string role);
                if (requestId == null || !Prices(symbol))
                    continue;

                FidMessage snapshot;
                lock (_sync)
                {
                    _subscriptions[requestId] = symbol;
                    _roles[requestId] = role;
                    snapshot = Fields(symbol, true);
                }
                var message = new FidMessage();
                message.Set(FidTag.MDReqID, requestId);
                foreach (KeyValuePair<FidTag, string> field in snapshot)
                    message.Set(field.Key, field.Value);
                Broadcast(SnapshotGroup, message.ToString());
            }
        }

        /// <summary>
        /// One step of the feed: an update per subscribed symbol on its feed group.
        /// </summary>
        public void Tick()
        {
            var updates = new List<KeyValuePair<string, FidMessage>>();
            lock (_sync)
            {
                _ticks++;
                foreach (var feed in _subscriptions.Select(s => new { Symbol = s.Value, Group = FeedGroup(s.Value, _roles[s.Key]) }).Distinct())
                    updates.Add(new KeyValuePair<string, FidMessage>(feed.Group, Fields(feed.Symbol, false)));
            }

            foreach (KeyValuePair<string, FidMessage> update in updates)
                Broadcast(update.Key, update.Value.ToString());
        }

        /// <summary>
        /// The symbol's fields at the current tick: all of them for a snapshot, the moving ones
        /// for an update.
        /// </summary>
        private FidMessage Fields(string symbol, bool snapshot)
        {
            XElement data = _prices[symbol];
            var message = new FidMessage();
            message.Set(FidTag.Epic, symbol);
            if (data.Name.LocalName == "Heartbeat")
            {
                message.Set(FidTag.Timestamp, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString(CultureInfo.InvariantCulture));
                return message;
            }

            decimal step = _ticks % 2 == 1 ? (decimal)data.Attribute("Step") : 0m;
            decimal bid = (decimal)data.Attribute("Bid") + step;
            decimal ask = (decimal)data.Attribute("Ask") + step;
            message.Set(FidTag.BestBid, Text(bid));
            message.Set(FidTag.BestAsk, Text(ask));
            message.Set(FidTag.MidPrice, Text((bid + ask) / 2));
            message.Set(FidTag.LastTradePrice, Text((decimal)data.Attribute("Last") + step));
            if (snapshot)
            {
                message.Set(FidTag.ClosingPrice, (string)data.Attribute("Close"));
                message.Set(FidTag.BestBidVolume, (string)data.Attribute("BidVolume"));
                message.Set(FidTag.BestAskVolume, (string)data.Attribute("AskVolume"));
                if (data.Attribute("ScalingFactor") != null)
                    message.Set(FidTag.InternalScalingFactor, (string)data.Attribute("ScalingFactor"));
            }
            message.Set(FidTag.UpdateTime, DateTime.UtcNow.ToString("HH:mm:ss", CultureInfo.InvariantCulture));
            return message;
        }

        private static string Text(decimal value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public new void Dispose()
        {
            _timer?.Dispose();
            base.Dispose();
        }
    }
}
