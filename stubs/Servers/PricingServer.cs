// Stand-in for the pricing servers (not available here): the PRAM server and the price pusher it
// routes to, answering from stubs/data/prices.xml, depth.xml and timeandsales.xml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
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
    /// a NoRelatedSym group with the symbol; an unknown symbol (or one the pusher has no depth book
    /// or trades of, for those roles) gets 35=Y with the MDReqID and a Text. A cancel ends the
    /// pusher's subscription of that MDReqID. ExpireSlot sends the slot-expired notice (35=Y with
    /// Text "Slot expired") for a symbol's open subscriptions, as the exchange does when another
    /// session takes the LSE slot, and ends them at the pusher.
    /// </summary>
    public class PricingServer : StandInServer
    {
        public const string Name = "PramSvr";
        public const string SlotExpiredText = "Slot expired";

        private readonly object _sync = new object();
        private readonly Dictionary<string, KeyValuePair<string, string>> _routes = new Dictionary<string, KeyValuePair<string, string>>();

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
                    lock (_sync)
                        _routes.Remove(requestId ?? string.Empty);
                    continue;
                }

                var reply = new FixMessage();
                reply.Set(FixTag.MDReqID, requestId);
                if (!Feed.Prices(symbol, role))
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
                if (requestId != null)
                    lock (_sync)
                        _routes[requestId] = new KeyValuePair<string, string>(symbol, replyGroup);
                Reply(replyGroup, reply);
            }
        }

        /// <summary>
        /// Sends the slot-expired notice for every open subscription of the symbol and ends them at
        /// the pusher. Returns how many there were.
        /// </summary>
        public int ExpireSlot(string symbol)
        {
            List<KeyValuePair<string, string>> expired;
            lock (_sync)
            {
                expired = _routes.Where(r => r.Value.Key == symbol)
                    .Select(r => new KeyValuePair<string, string>(r.Key, r.Value.Value)).ToList();
                foreach (KeyValuePair<string, string> route in expired)
                    _routes.Remove(route.Key);
            }

            foreach (KeyValuePair<string, string> route in expired)
            {
                Feed.Cancel(route.Key);
                var notice = new FixMessage();
                notice.Set(FixTag.MsgType, "Y");
                notice.Set(FixTag.MDReqID, route.Key);
                notice.Set(FixTag.Text, SlotExpiredText);
                Reply(route.Value, notice);
            }
            return expired.Count;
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
    /// Symbol, SymbolSfx, SubscriptionRequestType, PricingRole) gets, per group, a snapshot as FID
    /// messages. PricingRole 1 (level 1), on PricingSnapshotResponse: MDReqID, epic, bbid, bask,
    /// midp, ltde, cprc, bbvl, bavl, iscf (when the data has a scaling factor), the price-in-size
    /// ladder (LiquidityLadder, when the data has one) and udtm, or for a heartbeat symbol MDReqID,
    /// epic and tist. PricingRole 0 (depth), on PricingSnapshotResponse: MDReqID, mtyp=srsp, epic
    /// and the book's snapshot fields from stubs/data/depth.xml. PricingRole 2 (time and sales), on
    /// TradesSnapshotResponse: one message per trade of stubs/data/timeandsales.xml (MDReqID, epic,
    /// trid, date, time, ttyp, VN, ltde, ltvl, bbid, bask), then MDReqID with mtyp=srsp.
    /// Each Tick sends one update per subscribed symbol and role on its feed group: level 1 moves
    /// bid, ask and last one step (up on odd ticks, back on even ones; epic, bbid, bask, midp,
    /// ltde, udtm; a heartbeat sends epic and tist); depth sends epic and the book's next update;
    /// time and sales sends the symbol's next listed trade as a new one.
    /// </summary>
    public class PricePusherServer : StandInServer
    {
        public const string Name = "PricingGateway1";
        public const string SnapshotGroup = "PricingSnapshotResponse";
        public const string TradesSnapshotGroup = "TradesSnapshotResponse";

        private readonly object _sync = new object();
        private readonly Dictionary<string, XElement> _prices;
        private readonly Dictionary<string, XElement> _books;
        private readonly Dictionary<string, List<XElement>> _trades;
        private readonly Dictionary<string, int> _depthNext = new Dictionary<string, int>();
        private readonly Dictionary<string, int> _tradeCount = new Dictionary<string, int>();
        private readonly Dictionary<string, string> _subscriptions = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _roles = new Dictionary<string, string>();
        private readonly Timer _timer;
        private int _ticks;

        public PricePusherServer(int tickMilliseconds) : base(Name)
        {
            _prices = XElement.Load(DataFile("prices.xml")).Elements()
                .ToDictionary(p => (string)p.Attribute("Symbol"), StringComparer.Ordinal);
            _books = XElement.Load(DataFile("depth.xml")).Elements("Book")
                .ToDictionary(b => (string)b.Attribute("Symbol"), StringComparer.Ordinal);
            _trades = XElement.Load(DataFile("timeandsales.xml")).Elements("Symbol")
                .ToDictionary(t => (string)t.Attribute("Name"), t => t.Elements("Trade").ToList(), StringComparer.Ordinal);
            if (tickMilliseconds > 0)
                _timer = new Timer(state => Tick(), null, tickMilliseconds, tickMilliseconds);
        }

        /// <summary>
        /// The group a symbol's updates go out on, for a pricing role (1 level 1, 0 level 2, 2 time
        /// and sales).
        /// </summary>
        public static string FeedGroup(string symbol, string role)
        {
            if (role == "2")
                return "MDFeed.T." + symbol;
            return "MDFeed.L" + (role == "0" ? "2" : "1") + "." + symbol;
        }

        /// <summary>
        /// Whether the pusher serves the symbol in the role (level 1 by default).
        /// </summary>
        public bool Prices(string symbol, string role = "1")
        {
            if (symbol == null || !_prices.ContainsKey(symbol))
                return false;
            if (role == "0")
                return _books.ContainsKey(symbol);
            if (role == "2")
                return _trades.ContainsKey(symbol);
            return true;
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
                if (requestId == null || !Prices(symbol, role))
                    continue;

                if (role == "2")
                {
                    List<FidMessage> trades;
                    lock (_sync)
                    {
                        _subscriptions[requestId] = symbol;
                        _roles[requestId] = role;
                        trades = _trades[symbol].Select((t, i) => Trade(symbol, t, i + 1, false)).ToList();
                        _tradeCount[symbol] = trades.Count;
                    }
                    var end = new FidMessage();
                    end.Set(FidTag.MsgType, "srsp");
                    trades.Add(end);
                    foreach (FidMessage trade in trades)
                        Broadcast(TradesSnapshotGroup, WithRequest(requestId, trade).ToString());
                    continue;
                }

                FidMessage snapshot;
                lock (_sync)
                {
                    _subscriptions[requestId] = symbol;
                    _roles[requestId] = role;
                    if (role == "0")
                    {
                        snapshot = new FidMessage();
                        snapshot.Set(FidTag.MsgType, "srsp");
                        snapshot.Set(FidTag.Epic, symbol);
                        Copy(_books[symbol].Element("Snapshot"), snapshot);
                        _depthNext[symbol] = 0;
                    }
                    else
                        snapshot = Fields(symbol, true);
                }
                Broadcast(SnapshotGroup, WithRequest(requestId, snapshot).ToString());
            }
        }

        private static FidMessage WithRequest(string requestId, FidMessage fields)
        {
            var message = new FidMessage();
            message.Set(FidTag.MDReqID, requestId);
            foreach (KeyValuePair<FidTag, string> field in fields)
                message.Set(field.Key, field.Value);
            return message;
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
                foreach (var feed in _subscriptions.Select(s => new { Symbol = s.Value, Role = _roles[s.Key] == "0" || _roles[s.Key] == "2" ? _roles[s.Key] : "1" }).Distinct())
                {
                    FidMessage update;
                    if (feed.Role == "0")
                        update = DepthUpdate(feed.Symbol);
                    else if (feed.Role == "2")
                        update = NextTrade(feed.Symbol);
                    else
                        update = Fields(feed.Symbol, false);
                    updates.Add(new KeyValuePair<string, FidMessage>(FeedGroup(feed.Symbol, feed.Role), update));
                }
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
                if (data.Attribute("Ladder") != null)
                    message.Set(FidTag.LiquidityLadder, ((string)data.Attribute("Ladder")).Replace(';', '\u001e'));
            }
            message.Set(FidTag.UpdateTime, DateTime.UtcNow.ToString("HH:mm:ss", CultureInfo.InvariantCulture));
            return message;
        }

        /// <summary>
        /// The book's next update, in turn (epic first).
        /// </summary>
        private FidMessage DepthUpdate(string symbol)
        {
            List<XElement> steps = _books[symbol].Elements("Update").ToList();
            _depthNext.TryGetValue(symbol, out int next);
            _depthNext[symbol] = (next + 1) % steps.Count;

            var message = new FidMessage();
            message.Set(FidTag.Epic, symbol);
            Copy(steps[next], message);
            return message;
        }

        /// <summary>
        /// The symbol's next listed trade again, as a new trade traded now.
        /// </summary>
        private FidMessage NextTrade(string symbol)
        {
            List<XElement> trades = _trades[symbol];
            _tradeCount.TryGetValue(symbol, out int count);
            _tradeCount[symbol] = ++count;
            return Trade(symbol, trades[(count - 1) % trades.Count], count, true);
        }

        private static FidMessage Trade(string symbol, XElement trade, int number, bool now)
        {
            var message = new FidMessage();
            message.Set(FidTag.Epic, symbol);
            message.Set(FidTag.TR, symbol + "-" + number.ToString(CultureInfo.InvariantCulture));
            message.Set(FidTag.TD, DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            message.Set(FidTag.TM, now ? DateTime.UtcNow.ToString("HH:mm:ss", CultureInfo.InvariantCulture) : (string)trade.Attribute("Time"));
            message.Set(FidTag.TP, (string)trade.Attribute("Type"));
            message.Set(FidTag.VN, (string)trade.Attribute("Venue"));
            message.Set(FidTag.TRDPRC_1, (string)trade.Attribute("Price"));
            message.Set(FidTag.TRDVOL_1, (string)trade.Attribute("Volume"));
            message.Set(FidTag.BID, (string)trade.Attribute("Bid"));
            message.Set(FidTag.ASK, (string)trade.Attribute("Ask"));
            return message;
        }

        /// <summary>
        /// Copies the Field elements (Name, Value) into the message.
        /// </summary>
        private static void Copy(XElement fields, FidMessage message)
        {
            foreach (XElement field in fields.Elements("Field"))
                message.Set(Field((string)field.Attribute("Name")), (string)field.Attribute("Value"));
        }

        /// <summary>
        /// A field by name: a FidTags or InvisionMessageTag constant, else a FID code, number or
        /// FidTag name.
        /// </summary>
        private static FidTag Field(string name)
        {
            foreach (Type holder in new[] { typeof(FidTags), typeof(InvisionMessageTag) })
            {
                FieldInfo constant = holder.GetField(name, BindingFlags.Public | BindingFlags.Static);
                if (constant != null)
                    return (FidTag)constant.GetValue(null);
            }
            return FidMessage.StringToField(name);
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
