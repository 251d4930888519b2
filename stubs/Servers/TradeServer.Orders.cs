// Stand-in for the trade server (not available here), its order entry: new orders, amends, order
// lists, client trade bookings, position changes and cap checks, against the prices of
// stubs/data/prices.xml, the positions of stubs/data/positions.xml and the cap limits of
// stubs/data/caplimits.xml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.StandIns
{
    /// <summary>
    /// The trade server's order entry (requests on Transactional; every execution report goes to
    /// the request's group and is broadcast on AllBlotterOrders, so the trade book follows it).
    /// Orders that name a strategy (StrategyId) are algorithmic orders, left to TradeServer.Algos.cs.
    /// - New order (35=D): acknowledged (35=8 ExecType=0 OrdStatus=0, an OrderID given) and held
    ///   under its ClOrdID; a child names its parent (ParentClOrdID) in OrigClientOrderID of its
    ///   reports. A market order, or a limit order at or through the touch (a buy at or above the
    ///   data's ask, a sell at or below its bid), is then filled at the data's price (ask for a
    ///   buy, bid for a sell): in one fill, or, when it is larger than the size shown at the
    ///   touch, a partial fill of that size (OrdStatus=1) then the rest (OrdStatus=2). Other orders
    ///   stay working. An order on an instrument with no price, on an exchange the data marks as
    ///   not tradable (exchanges.xml Tradable=N), for an unknown account, or for an account that
    ///   does not trade the instrument's segment or exchange (users.xml Exchanges; any account
    ///   deals the house's OTC markets) is rejected: 35=8 OrdStatus=8 with the reason in Text.
    /// - Amend (35=G, OrigClientOrderID the order's ClOrdID): a working order of the account takes
    ///   the request's OrderQty (not below the size filled), OrdType, Price, StopPx and TimeInForce
    ///   and keeps its ClOrdID: 35=8 ExecType=5, then fills as a new order would; otherwise 35=9
    ///   with the amend's ClOrdID and the reason in Text. An OTC order is amended by a new order
    ///   (35=D) naming the order's OrderID, and cancelled so when it also carries EF_RfqReqID=1.
    /// - A position's amend, split or delete (35=D naming the deal in OrderID): see AnswerPositionChange.
    /// - Client trade booking (35=8 with ExecType U4 or U2): see AnswerBooking.
    /// - Order list (35=E, ListID, a NoOrders group): each entry (ClOrdID, Account, AllocQty,
    ///   Symbol, Side, OrdType, Price, Currency, TimeInForce) is a new order as above, carrying
    ///   the ListID.
    /// - Cap check (35=UCAP, SenderSubID the cap id; one order's Account and OrderQty, or a
    ///   NoOrders group of Account and AllocQty): the size asked for each account against its
    ///   MaxQuantity in caplimits.xml. Reply 35=UCAP with TargetSubID the cap id and a CapCheck
    ///   group of CapCheckEntryName / CapCheckEntryValue pairs: PASSED Y or N, a DESC per account
    ///   over its limit, an ERROR for an account with no limits.
    /// </summary>
    public partial class TradeServer
    {
        private readonly Dictionary<string, XElement> _prices = XElement.Load(DataFile("prices.xml")).Elements("Price")
            .GroupBy(p => (string)p.Attribute("Symbol")).ToDictionary(g => g.Key, g => g.First());
        private readonly Dictionary<string, string> _instrumentExchanges = XElement.Load(DataFile("instruments.xml")).Descendants("Instrument")
            .GroupBy(i => (string)i.Attribute("Symbol")).ToDictionary(g => g.Key, g => (string)g.First().Attribute("SecurityExchange"));
        private readonly HashSet<string> _closedExchanges = new HashSet<string>(XElement.Load(DataFile("exchanges.xml")).Elements("Exchange")
            .Where(e => (string)e.Attribute("Tradable") == "N").Select(e => (string)e.Attribute("ID")));
        private readonly Dictionary<string, decimal> _capLimits = XElement.Load(DataFile("caplimits.xml")).Elements("Limit")
            .ToDictionary(l => (string)l.Attribute("Account"), l => (decimal)l.Attribute("MaxQuantity"));
        private int _orderIds;

        /// <summary>
        /// The open positions (account and size) by deal id: positions.xml's, then as the position
        /// keeper sends them (OnPositions).
        /// </summary>
        private readonly Dictionary<string, (string Account, decimal Size)> _deals = XElement.Load(DataFile("positions.xml")).Descendants("Op")
            .ToDictionary(o => (string)o.Attribute("A10"), o => ((string)o.Parent.Attribute("ID"), (decimal)o.Attribute("A28")));

        /// <summary>
        /// The house's OTC markets, which every account deals in.
        /// </summary>
        private const string OtcExchange = "OTC";

        /// <summary>
        /// The fields of a request an order keeps (and its execution reports carry).
        /// </summary>
        private static readonly FixTag[] OrderFields =
        {
            FixTag.Account, FixTag.Symbol, FixTag.SymbolSfx, FixTag.SecurityID, FixTag.Side, FixTag.OrdType, FixTag.Price,
            FixTag.StopPx, FixTag.OrderQty, FixTag.Currency, FixTag.SenderCompID, FixTag.TimeInForce, FixTag.ExpireDate, FixTag.ExpireTime, FixTag.ListID,
            FixTag.Commission, FixTag.CommType,
        };

        partial void OnOrderMessage(FixMessage request, string replyGroup)
        {
            // Algorithmic orders (a strategy named) are TradeServer.Algos.cs's.
            if (request.Exists(FixTag.StrategyId))
                return;
            switch (request.Get(FixTag.MsgType))
            {
                case "D" when TryFindOtcOrder(request):
                    // An OTC amend or cancel: a new-order message naming the held order's OrderID.
                    if (request.Get(FixTag.EF_RfqReqID) == "1")
                        AnswerCancel(request, replyGroup);
                    else
                        AnswerAmend(request, replyGroup);
                    break;
                case "D" when request.Exists(FixTag.OrderID) && (request.Get(FixTag.OrdType) == "SL" || request.Get(FixTag.OrdType) == "UX" || request.Exists(FixTag.BetSplits)):
                    AnswerPositionChange(request, replyGroup);
                    break;
                case "D":
                    var fields = OrderFields.Where(request.Exists).ToDictionary(t => t, request.Get);
                    // A position's close names its deal in OrderID; the fills carry it as Dealid.
                    if (request.Exists(FixTag.OrderID))
                        fields[FixTag.Dealid] = request.Get(FixTag.OrderID);
                    NewOrder(fields, request.Get(FixTag.ClOrdID), request.Get(FixTag.ParentClOrdID), replyGroup);
                    break;
                case "G":
                    AnswerAmend(request, replyGroup);
                    break;
                case "8" when request.Get(FixTag.ExecType) == "U4" || request.Get(FixTag.ExecType) == "U2":
                    AnswerBooking(request, replyGroup);
                    break;
                case "E":
                    AnswerList(request, replyGroup);
                    break;
                case "UCAP":
                    AnswerCapCheck(request, replyGroup);
                    break;
            }
        }

        /// <summary>
        /// True when the request names (OrderID) an order held here; its ClOrdID is then put in
        /// OrigClientOrderID, as an amend or cancel names it.
        /// </summary>
        private bool TryFindOtcOrder(FixMessage request)
        {
            string orderId = request.Get(FixTag.OrderID);
            if (string.IsNullOrEmpty(orderId))
                return false;
            Dictionary<FixTag, string> order;
            lock (_sync)
                order = _orders.FirstOrDefault(o => o[FixTag.OrderID] == orderId);
            if (order == null)
                return false;
            request.Set(FixTag.OrigClientOrderID, order[FixTag.ClOrdID]);
            return true;
        }

        private void NewOrder(Dictionary<FixTag, string> order, string clientOrderId, string parentId, string replyGroup)
        {
            if (string.IsNullOrEmpty(clientOrderId))
                return;

            order[FixTag.ClOrdID] = clientOrderId;
            if (!string.IsNullOrEmpty(parentId))
                order[FixTag.OrigClientOrderID] = parentId;
            string symbol = order.TryGetValue(FixTag.Symbol, out string s) ? s : string.Empty;
            if (_instrumentExchanges.TryGetValue(symbol, out string exchange))
                order[FixTag.Exchange] = exchange;

            string reason = RejectReason(order, symbol, exchange);
            FixMessage report;
            lock (_sync)
            {
                order[FixTag.OrderID] = "TN" + (++_orderIds).ToString(CultureInfo.InvariantCulture);
                order[FixTag.CumQty] = "0";
                order[FixTag.AvgPx] = "0";
                order[FixTag.LeavesQty] = reason == null ? order[FixTag.OrderQty] : "0";
                order[FixTag.OrdStatus] = reason == null ? "0" : "8";
                if (reason != null)
                    order[FixTag.Text] = reason;
                _orders.Add(order);
                _times[clientOrderId] = DateTime.Now;
                _trades[clientOrderId] = new List<Dictionary<FixTag, string>>();
                report = ExecutionReport(order);
                report.Set(FixTag.ExecType, order[FixTag.OrdStatus]);
            }
            Send(replyGroup, report);
            if (reason == null)
                FillIfMarketable(order, replyGroup);
        }

        /// <summary>
        /// Why an order cannot be taken, or null when it can.
        /// </summary>
        private string RejectReason(Dictionary<FixTag, string> order, string symbol, string exchange)
        {
            if (!_prices.ContainsKey(symbol))
                return "No price for " + symbol;
            if (exchange != null && _closedExchanges.Contains(exchange))
                return "Exchange " + exchange + " is not tradable";
            if (!order.TryGetValue(FixTag.OrderQty, out string size) || !decimal.TryParse(size, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal quantity) || quantity <= 0)
                return "No order size";
            order.TryGetValue(FixTag.Account, out string account);
            order.TryGetValue(FixTag.SymbolSfx, out string segment);
            XElement entry = _users.Descendants("Account").FirstOrDefault(a => (string)a.Attribute("ID") == account);
            if (entry == null)
                return "Unknown account " + account;
            if (exchange == OtcExchange)
                return null;
            string[] traded = ((string)entry.Attribute("Exchanges") ?? string.Empty).Split(',');
            if (!traded.Contains(segment) && !traded.Contains(exchange))
                return "Account " + account + " does not trade " + (segment ?? exchange);
            return null;
        }

        /// <summary>
        /// Fills a working market order, or a limit order at or through the touch, at the data's
        /// price: what the touch shows first when the order is larger, then the rest.
        /// </summary>
        private void FillIfMarketable(Dictionary<FixTag, string> order, string replyGroup)
        {
            XElement price = _prices[order[FixTag.Symbol]];
            bool buy = order[FixTag.Side] == "1";
            decimal touch = (decimal)price.Attribute(buy ? "Ask" : "Bid");
            decimal shown = (decimal?)price.Attribute(buy ? "AskVolume" : "BidVolume") ?? 0m;

            var fills = new List<FixMessage>();
            lock (_sync)
            {
                string type = order[FixTag.OrdType];
                bool marketable = type == "1"
                    || (type == "2" && order.TryGetValue(FixTag.Price, out string limit) && (buy ? Number(limit) >= touch : Number(limit) <= touch));
                if (!marketable || !IsWorking(order))
                    return;

                decimal left = Number(order[FixTag.LeavesQty]);
                if (shown > 0 && left > shown)
                    fills.Add(FillAt(order, shown, touch));
                fills.Add(FillAt(order, Number(order[FixTag.LeavesQty]), touch));
                foreach (FixMessage fill in fills)
                    fill.Set(FixTag.ExecType, "F");
            }
            foreach (FixMessage fill in fills)
                Send(replyGroup, fill);
        }

        private void AnswerAmend(FixMessage request, string replyGroup)
        {
            var accounts = Accounts(request);
            string id = request.Get(FixTag.OrigClientOrderID) ?? string.Empty;
            Dictionary<FixTag, string> order;
            FixMessage report = null;
            string reason;
            lock (_sync)
            {
                order = Find(id);
                decimal size = request.Exists(FixTag.OrderQty) ? Number(request.Get(FixTag.OrderQty)) : 0m;
                reason = order == null || !accounts.Contains(order[FixTag.Account]) ? "Unknown order"
                    : !IsWorking(order) ? "Order not working"
                    : size <= 0 ? "No order size"
                    : size < Number(order[FixTag.CumQty]) ? "Size below the size filled"
                    : null;
                if (reason == null)
                {
                    foreach (FixTag tag in new[] { FixTag.OrdType, FixTag.Price, FixTag.StopPx, FixTag.TimeInForce })
                    {
                        if (request.Exists(tag))
                            order[tag] = request.Get(tag);
                        else
                            order.Remove(tag);
                    }
                    order[FixTag.OrderQty] = request.Get(FixTag.OrderQty);
                    order[FixTag.LeavesQty] = (size - Number(order[FixTag.CumQty])).ToString(CultureInfo.InvariantCulture);
                    if (size == Number(order[FixTag.CumQty]))
                        order[FixTag.OrdStatus] = "2";
                    _times[id] = DateTime.Now;
                    report = ExecutionReport(order);
                    report.Set(FixTag.ExecType, "5");
                }
            }

            if (reason != null)
            {
                var reject = new FixMessage();
                reject.Set(FixTag.MsgType, "9");
                reject.Set(FixTag.ClOrdID, request.Get(FixTag.ClOrdID));
                reject.Set(FixTag.OrdStatus, order == null ? "8" : order[FixTag.OrdStatus]);
                reject.Set(FixTag.Text, reason);
                Reply(replyGroup, reject);
                return;
            }
            Send(replyGroup, report);
            FillIfMarketable(order, replyGroup);
        }

        /// <summary>
        /// A position's amend (OrdType SL), split (a BetSplits group) or delete (OrdType UX), each
        /// naming the deal in OrderID, is done at once: the request comes back as 35=8 ExecType=5
        /// OrdStatus=2 with the deal in Dealid, for the position keeper to follow. A deal not held
        /// for the request's accounts, or a split whose sizes do not add up to the position's, is
        /// rejected as an order is (ExecType=8 OrdStatus=8, the reason in Text).
        /// </summary>
        private void AnswerPositionChange(FixMessage request, string replyGroup)
        {
            string dealId = request.Get(FixTag.OrderID);
            var accounts = Accounts(request);
            string reason;
            lock (_sync)
                reason = !_deals.TryGetValue(dealId, out var deal) || !accounts.Contains(deal.Account) ? "Unknown deal " + dealId
                    : request.TryGetComplexEntry(FixTag.BetSplits, out FixComplexEntry splits) && splits.Entries.Sum(e => Number(e.Get(FixTag.BetSplitSize))) != deal.Size
                        ? "Split sizes do not add up to the position's size of " + deal.Size.ToString(CultureInfo.InvariantCulture)
                    : null;
            var report = new FixMessage(request.ToString());
            report.Set(FixTag.MsgType, "8");
            report.Set(FixTag.Dealid, dealId);
            lock (_sync)
                report.Set(FixTag.OrderID, "TN" + (++_orderIds).ToString(CultureInfo.InvariantCulture));
            report.Set(FixTag.ExecType, reason == null ? "5" : "8");
            report.Set(FixTag.OrdStatus, reason == null ? "2" : "8");
            report.Set(FixTag.LeavesQty, "0");
            if (reason != null)
                report.Set(FixTag.Text, reason);
            Send(replyGroup, report);
        }

        /// <summary>
        /// The position keeper's records (35=UP on POS_&lt;account&gt;): an open position is held
        /// with its size, a deleted one (A0=1) dropped.
        /// </summary>
        private void OnPositions(string text, string group, int number, string fromUser)
        {
            var update = new FixMessage(text);
            if (update.Get(FixTag.MsgType) != "UP")
                return;
            XElement pos = XElement.Parse(update.Get(FixTag.XMLData));
            lock (_sync)
                foreach (XElement record in pos.Elements("Op"))
                {
                    if ((string)record.Attribute("A0") == "1")
                        _deals.Remove((string)record.Attribute("A10"));
                    else
                        _deals[(string)record.Attribute("A10")] = ((string)pos.Attribute("A1"), (decimal)record.Attribute("A28"));
                }
        }

        /// <summary>
        /// A client trade booking (35=8, ExecType and OrdStatus U4 booked by hand or U2 booked,
        /// naming the order's deal, or else its OrderID, in OrderID): an order of the request's
        /// accounts takes the booking's status, sizes and average price, and its execution report
        /// goes out with the booking's ExecType; otherwise 35=9 with the reason in Text.
        /// </summary>
        private void AnswerBooking(FixMessage request, string replyGroup)
        {
            var accounts = Accounts(request);
            string id = request.Get(FixTag.OrderID);
            FixMessage report = null;
            lock (_sync)
            {
                var order = _orders.FirstOrDefault(o => (o.TryGetValue(FixTag.Dealid, out string deal) ? deal : o[FixTag.OrderID]) == id);
                if (order != null && accounts.Contains(order[FixTag.Account]))
                {
                    foreach (FixTag tag in new[] { FixTag.OrdStatus, FixTag.CumQty, FixTag.LeavesQty, FixTag.AvgPx })
                        order[tag] = request.Get(tag);
                    _times[order[FixTag.ClOrdID]] = DateTime.Now;
                    report = ExecutionReport(order);
                    report.Set(FixTag.ExecType, request.Get(FixTag.ExecType));
                }
            }
            if (report != null)
            {
                Send(replyGroup, report);
                return;
            }
            var reject = new FixMessage();
            reject.Set(FixTag.MsgType, "9");
            reject.Set(FixTag.ClOrdID, request.Get(FixTag.ClOrdID));
            reject.Set(FixTag.OrdStatus, "8");
            reject.Set(FixTag.Text, "Unknown order");
            Reply(replyGroup, reject);
        }

        private void AnswerList(FixMessage request, string replyGroup)
        {
            if (!request.TryGetComplexEntry(FixTag.NoOrders, out FixComplexEntry group) || group == null)
                return;
            foreach (FixSimpleEntrySortedDictionary entry in group.Entries)
            {
                var order = new Dictionary<FixTag, string>();
                foreach (FixTag tag in new[] { FixTag.Account, FixTag.Symbol, FixTag.Side, FixTag.OrdType, FixTag.Price, FixTag.Currency, FixTag.TimeInForce })
                {
                    string value = entry.Get(tag);
                    if (!string.IsNullOrEmpty(value))
                        order[tag] = value;
                }
                order[FixTag.OrderQty] = entry.Get(FixTag.AllocQty);
                order[FixTag.SenderCompID] = request.Get(FixTag.SenderCompID);
                order[FixTag.ListID] = request.Get(FixTag.ListID);
                NewOrder(order, entry.Get(FixTag.ClOrdID), null, replyGroup);
            }
        }

        private void AnswerCapCheck(FixMessage request, string replyGroup)
        {
            var sizes = new Dictionary<string, decimal>();
            if (request.TryGetComplexEntry(FixTag.NoOrders, out FixComplexEntry group) && group != null)
            {
                foreach (FixSimpleEntrySortedDictionary entry in group.Entries)
                    AddSize(sizes, entry.Get(FixTag.Account), entry.Get(FixTag.AllocQty));
            }
            else
            {
                AddSize(sizes, request.Get(FixTag.Account), request.Get(FixTag.OrderQty));
            }

            var pairs = new List<KeyValuePair<string, string>>();
            bool passed = true;
            foreach (var size in sizes)
            {
                if (!_capLimits.TryGetValue(size.Key, out decimal limit))
                {
                    pairs.Add(new KeyValuePair<string, string>("ERROR", "No cap limits for account " + size.Key));
                    passed = false;
                }
                else if (size.Value > limit)
                {
                    pairs.Add(new KeyValuePair<string, string>("DESC", string.Format(CultureInfo.InvariantCulture,
                        "Account {0}: size {1} is over its cap of {2}", size.Key, size.Value, limit)));
                    passed = false;
                }
            }
            pairs.Insert(0, new KeyValuePair<string, string>("PASSED", passed ? "Y" : "N"));

            var results = new FixComplexEntry(FixTag.CapCheck, pairs.Count.ToString(CultureInfo.InvariantCulture));
            foreach (var pair in pairs)
            {
                var entry = new FixSimpleEntrySortedDictionary();
                entry.Set(FixTag.CapCheckEntryName, pair.Key);
                entry.Set(FixTag.CapCheckEntryValue, pair.Value);
                results.Add(entry);
            }
            var reply = new FixMessage();
            reply.Set(FixTag.MsgType, "UCAP");
            reply.Set(FixTag.TargetSubID, request.Get(FixTag.SenderSubID));
            reply.Set(results);
            Reply(replyGroup, reply);
        }

        private static void AddSize(Dictionary<string, decimal> sizes, string account, string quantity)
        {
            decimal.TryParse(quantity, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal size);
            account = account ?? string.Empty;
            sizes[account] = (sizes.TryGetValue(account, out decimal before) ? before : 0m) + size;
        }

        /// <summary>
        /// An execution report to the requester and to the trade book.
        /// </summary>
        private void Send(string replyGroup, FixMessage report)
        {
            Reply(replyGroup, report);
            Broadcast(OrderBroadcastGroup, report.ToString());
        }
    }
}
