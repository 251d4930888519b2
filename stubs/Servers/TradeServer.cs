// Stand-in for the trade server (not available here): the trade book's orders from stubs/data/orders.xml,
// for the users and accounts in stubs/data/users.xml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Messaging;

namespace CALRIRIX.StandIns
{
    /// <summary>
    /// The trade server (TradeSvr), for the trade book. Requests name accounts by Account: the
    /// user's main account stands for all its accounts, other accounts (comma separated) for
    /// themselves; only the accounts of the user who sent the request (users.xml) are answered.
    /// - Orders of a day (35=AF with TradeDate) and history pages (35=AF with StartDate/EndDate,
    ///   list filters Account, OrdType, SecurityID, Symbol, SenderCompID, Side, OrdStatus,
    ///   ExcludeOrdStatus, and LastUpdateTime to continue after) are answered on the request's
    ///   group in one bulk message (char 5 separated, led by two): an execution report (35=8) per
    ///   order, each with the request's MassStatusReqID, the last with LastMsgSeqNumProcessed=Y; an
    ///   empty answer is one 35=AF with only the marker. A history page holds PageSize orders by
    ///   time, each report with the order's UTC date (TransactDate) and time of day (TransactTime);
    ///   when more follow, its last message has LastRptRequested=N and LastUpdateTime.
    /// - Trades of an order (35=AD with ClOrdID), those of orders.xml and the fills made since: a
    ///   bulk message of trade reports (35=AE, LastFragment=Y, with the order's ClOrdID, Account,
    ///   Side and Currency, and the trade's ExecID, TransactTime, Price and ContraTradeQty), then
    ///   the end (LastMsgSeqNumProcessed=Y).
    /// - Cancel (35=F, OrigClientOrderID): a working order of the user is cancelled: 35=8
    ///   ExecType=4 OrdStatus=4 with the cancel's ClOrdID on the request's group, and the order's new
    ///   execution report broadcast on AllBlotterOrders; otherwise 35=9 with the reason in Text.
    /// - Fill: a live fill of an order held, broadcast as its execution report on AllBlotterOrders.
    /// New orders, amends, order lists and cap checks: TradeServer.Orders.cs.
    /// </summary>
    public partial class TradeServer : StandInServer
    {
        public const string Name = "TradeSvr";
        public const string OrderBroadcastGroup = "AllBlotterOrders";
        public const int PageSize = 3;

        private const char RecordSeparator = (char)5;
        private const string LocalTimeFormat = "HH:mm:ss";

        private readonly XElement _users;
        private readonly List<Dictionary<FixTag, string>> _orders = new List<Dictionary<FixTag, string>>();
        private readonly Dictionary<string, List<Dictionary<FixTag, string>>> _trades = new Dictionary<string, List<Dictionary<FixTag, string>>>();
        private readonly Dictionary<string, DateTime> _times = new Dictionary<string, DateTime>();
        private readonly object _sync = new object();
        private int _execIds;

        public TradeServer() : base(Name)
        {
            _users = XElement.Load(DataFile("users.xml"));
            foreach (XElement o in XElement.Load(DataFile("orders.xml")).Elements("Order"))
            {
                DateTime day = DateTime.Today.AddDays((int)o.Attribute("Day"));
                var order = Fields(o);
                string id = order[FixTag.ClOrdID];
                _orders.Add(order);
                _times[id] = LocalTime(day, (string)o.Attribute("Time"));
                _trades[id] = o.Elements("Trade").Select(t =>
                {
                    var trade = Fields(t);
                    trade[FixTag.TransactTime] = FixValueConvert.From(LocalTime(day, (string)t.Attribute("Time")).ToUniversalTime());
                    return trade;
                }).ToList();
            }
            // The positions a position change names, as the position keeper sends them.
            foreach (XElement account in _users.Elements("User").Elements("Account"))
                SecomConnection.Instance.AddInterest(PositionKeeperServer.PositionGroup((string)account.Attribute("ID")), "broadcast", OnPositions);
        }

        private static Dictionary<FixTag, string> Fields(XElement element)
        {
            var fields = new Dictionary<FixTag, string>();
            foreach (XAttribute a in element.Attributes())
                if (Enum.TryParse(a.Name.LocalName, out FixTag tag))
                    fields[tag] = a.Value;
            return fields;
        }

        private static DateTime LocalTime(DateTime day, string time)
        {
            return day + DateTime.ParseExact(time, LocalTimeFormat, CultureInfo.InvariantCulture).TimeOfDay;
        }

        protected override void OnMessage(string text, string replyGroup)
        {
            var request = new FixMessage(text);
            switch (request.Get(FixTag.MsgType))
            {
                case "AF":
                    if (request.Exists(FixTag.TradeDate))
                        AnswerDay(request, replyGroup);
                    else
                        AnswerHistory(request, replyGroup);
                    break;
                case "AD":
                    AnswerTrades(request, replyGroup);
                    break;
                case "F":
                    AnswerCancel(request, replyGroup);
                    break;
                default:
                    OnOrderMessage(request, replyGroup);
                    OnAlgoOrHedgeMessage(request, replyGroup);
                    break;
            }
        }

        /// <summary>
        /// New orders, amends and the other order-entry messages (TradeServer.Orders.cs).
        /// </summary>
        partial void OnOrderMessage(FixMessage request, string replyGroup);

        /// <summary>
        /// Algorithmic orders, RSP quotes and exposure-hedge messages (TradeServer.Algos.cs).
        /// </summary>
        partial void OnAlgoOrHedgeMessage(FixMessage request, string replyGroup);

        /// <summary>
        /// The accounts a request's Account names, of the sender's own: all of them for its main
        /// account.
        /// </summary>
        private HashSet<string> Accounts(FixMessage request)
        {
            string account = request.Get(FixTag.Account) ?? string.Empty;
            XElement user = _users.Elements("User").FirstOrDefault(u => (string)u.Attribute("Name") == Sender);
            IEnumerable<string> own = user?.Elements("Account").Select(a => (string)a.Attribute("ID")) ?? Enumerable.Empty<string>();
            return new HashSet<string>(account == (string)user?.Attribute("Account") ? own : account.Split(',').Intersect(own));
        }

        private void AnswerDay(FixMessage request, string replyGroup)
        {
            var accounts = Accounts(request);
            string date = request.Get(FixTag.TradeDate);
            List<FixMessage> reports;
            lock (_sync)
                reports = _orders.Where(o => accounts.Contains(o[FixTag.Account]) && _times[o[FixTag.ClOrdID]].ToString("yyyyMMdd", CultureInfo.InvariantCulture) == date)
                    .OrderBy(o => _times[o[FixTag.ClOrdID]]).Select(ExecutionReport).ToList();
            SendBulk(replyGroup, request.Get(FixTag.MassStatusReqID), reports, null);
        }

        private void AnswerHistory(FixMessage request, string replyGroup)
        {
            var accounts = Accounts(request);
            DateTime from = ParseUtc(request.Get(FixTag.StartDate)) ?? DateTime.MinValue;
            DateTime to = ParseUtc(request.Get(FixTag.EndDate)) ?? DateTime.MaxValue;
            DateTime after = ParseUtc(request.Get(FixTag.LastUpdateTime)) ?? DateTime.MinValue;
            var filters = new[] { FixTag.OrdType, FixTag.SecurityID, FixTag.Symbol, FixTag.SenderCompID, FixTag.Side, FixTag.OrdStatus }
                .Where(request.Exists).ToDictionary(t => t, t => request.Get(t).Split(','));
            string[] excluded = request.Exists(FixTag.ExcludeOrdStatus) ? request.Get(FixTag.ExcludeOrdStatus).Split(',') : new string[0];

            List<Dictionary<FixTag, string>> found;
            lock (_sync)
                found = _orders.Where(o =>
                {
                    DateTime time = _times[o[FixTag.ClOrdID]].ToUniversalTime();
                    return accounts.Contains(o[FixTag.Account]) && time >= from && time <= to && time > after
                        && filters.All(f => o.TryGetValue(f.Key, out string v) && f.Value.Contains(v))
                        && !excluded.Contains(o[FixTag.OrdStatus]);
                }).OrderBy(o => _times[o[FixTag.ClOrdID]]).ToList();

            var page = found.Take(PageSize).ToList();
            string more = found.Count > PageSize ? FixValueConvert.From(_times[page.Last()[FixTag.ClOrdID]].ToUniversalTime()) : null;
            List<FixMessage> reports;
            lock (_sync)
                reports = page.Select(o =>
                {
                    var report = ExecutionReport(o);
                    DateTime time = _times[o[FixTag.ClOrdID]].ToUniversalTime();
                    report.Set(FixTag.TransactDate, time.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
                    report.Set(FixTag.TransactTime, time.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture));
                    return report;
                }).ToList();
            SendBulk(replyGroup, request.Get(FixTag.MassStatusReqID), reports, more);
        }

        private void AnswerTrades(FixMessage request, string replyGroup)
        {
            var accounts = Accounts(request);
            string id = request.Get(FixTag.ClOrdID) ?? string.Empty;
            var reports = new List<FixMessage>();
            lock (_sync)
            {
                var order = Find(id);
                if (order != null && accounts.Contains(order[FixTag.Account]))
                    foreach (var trade in _trades[id])
                    {
                        var report = new FixMessage();
                        report.Set(FixTag.MsgType, "AE");
                        report.Set(FixTag.ClOrdID, id);
                        report.Set(FixTag.Symbol, order[FixTag.Symbol]);
                        report.Set(FixTag.Side, order[FixTag.Side]);
                        report.Set(FixTag.Account, order[FixTag.Account]);
                        report.Set(FixTag.Currency, order[FixTag.Currency]);
                        foreach (var field in trade)
                            report.Set(field.Key, field.Value);
                        report.Set(FixTag.Price, trade[FixTag.LAST_PRICE]);
                        report.Set(FixTag.ContraTradeQty, trade[FixTag.LAST_QUANTITY]);
                        report.Set(FixTag.LastFragment, "Y");
                        reports.Add(report);
                    }
            }
            var end = new FixMessage();
            end.Set(FixTag.MsgType, "AE");
            end.Set(FixTag.ClOrdID, id);
            reports.Add(end);
            SendBulk(replyGroup, request.Get(FixTag.MassStatusReqID), reports, null);
        }

        private void AnswerCancel(FixMessage request, string replyGroup)
        {
            var accounts = Accounts(request);
            string id = request.Get(FixTag.OrigClientOrderID) ?? string.Empty;
            FixMessage reply;
            FixMessage cancelled = null;
            lock (_sync)
            {
                var order = Find(id);
                string reason = order == null || !accounts.Contains(order[FixTag.Account]) ? "Unknown order"
                    : !IsWorking(order) ? "Order not working"
                    : null;
                if (reason == null)
                {
                    order[FixTag.OrdStatus] = "4";
                    order[FixTag.LeavesQty] = "0";
                    _times[id] = DateTime.Now;
                    cancelled = ExecutionReport(order);
                    cancelled.Set(FixTag.ExecType, "4");
                    reply = ExecutionReport(order);
                    reply.Set(FixTag.ExecType, "4");
                }
                else
                {
                    reply = new FixMessage();
                    reply.Set(FixTag.MsgType, "9");
                    reply.Set(FixTag.OrdStatus, order == null ? "8" : order[FixTag.OrdStatus]);
                    reply.Set(FixTag.Text, reason);
                }
            }
            reply.Set(FixTag.ClOrdID, request.Get(FixTag.ClOrdID));
            reply.Set(FixTag.OrigClientOrderID, id);
            Reply(replyGroup, reply);
            if (cancelled != null)
                Broadcast(OrderBroadcastGroup, cancelled.ToString());
        }

        /// <summary>
        /// Fills quantity of a working order at its price and broadcasts its execution report on
        /// AllBlotterOrders (status 1 while size is left, else 2). False for an order not held or
        /// not working.
        /// </summary>
        public bool Fill(string clientOrderId, decimal quantity)
        {
            FixMessage report;
            lock (_sync)
            {
                var order = Find(clientOrderId);
                if (order == null || !IsWorking(order) || quantity <= 0)
                    return false;

                report = FillAt(order, quantity, Number(order[FixTag.Price]));
            }
            Broadcast(OrderBroadcastGroup, report.ToString());
            return true;
        }

        /// <summary>
        /// Fills quantity (at most what is left) of a held order at price: its sizes, average price
        /// and status (1 while size is left, else 2), and the fill's execution report; the fill joins
        /// the order's trades. Call under _sync.
        /// </summary>
        private FixMessage FillAt(Dictionary<FixTag, string> order, decimal quantity, decimal price)
        {
            string clientOrderId = order[FixTag.ClOrdID];
            decimal size = Number(order[FixTag.OrderQty]);
            decimal before = Number(order[FixTag.CumQty]);
            decimal filled = Math.Min(size, before + quantity);
            decimal average = (Number(order[FixTag.AvgPx]) * before + price * (filled - before)) / filled;
            order[FixTag.CumQty] = filled.ToString(CultureInfo.InvariantCulture);
            order[FixTag.LeavesQty] = (size - filled).ToString(CultureInfo.InvariantCulture);
            order[FixTag.AvgPx] = Math.Round(average, 6).ToString(CultureInfo.InvariantCulture);
            order[FixTag.OrdStatus] = filled < size ? "1" : "2";
            _times[clientOrderId] = DateTime.Now;
            FixMessage report = ExecutionReport(order);
            report.Set(FixTag.LAST_QUANTITY, (filled - before).ToString(CultureInfo.InvariantCulture));
            report.Set(FixTag.LAST_PRICE, price.ToString(CultureInfo.InvariantCulture));
            _trades[clientOrderId].Add(new Dictionary<FixTag, string>
            {
                { FixTag.ExecID, report.Get(FixTag.ExecID) },
                { FixTag.LAST_QUANTITY, report.Get(FixTag.LAST_QUANTITY) },
                { FixTag.LAST_PRICE, report.Get(FixTag.LAST_PRICE) },
                { FixTag.TransactTime, FixValueConvert.From(_times[clientOrderId].ToUniversalTime()) },
            });
            return report;
        }

        private Dictionary<FixTag, string> Find(string clientOrderId)
        {
            return _orders.FirstOrDefault(o => o[FixTag.ClOrdID] == clientOrderId);
        }

        private static bool IsWorking(Dictionary<FixTag, string> order)
        {
            return order[FixTag.OrdStatus] == "0" || order[FixTag.OrdStatus] == "1";
        }

        private static decimal Number(string value)
        {
            return decimal.Parse(value, CultureInfo.InvariantCulture);
        }

        private static DateTime? ParseUtc(string value)
        {
            return DateTime.TryParseExact(value, "yyyyMMdd-HH:mm:ss.fff", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime time)
                ? time : (DateTime?)null;
        }

        private FixMessage ExecutionReport(Dictionary<FixTag, string> order)
        {
            var report = new FixMessage();
            report.Set(FixTag.MsgType, "8");
            foreach (var field in order)
                report.Set(field.Key, field.Value);
            report.Set(FixTag.ExecID, "X" + (++_execIds).ToString(CultureInfo.InvariantCulture));
            report.Set(FixTag.TransactTime, FixValueConvert.From(_times[order[FixTag.ClOrdID]].ToUniversalTime()));
            return report;
        }

        /// <summary>
        /// One bulk message: the reports with the request's id, the last marked as the end (and,
        /// when more pages follow, with where to continue).
        /// </summary>
        private void SendBulk(string replyGroup, string requestId, List<FixMessage> reports, string moreAfter)
        {
            if (reports.Count == 0)
            {
                var empty = new FixMessage();
                empty.Set(FixTag.MsgType, "AF");
                reports.Add(empty);
            }
            var last = reports[reports.Count - 1];
            last.Set(FixTag.LastMsgSeqNumProcessed, "Y");
            if (moreAfter != null)
            {
                last.Set(FixTag.LastRptRequested, "N");
                last.Set(FixTag.LastUpdateTime, moreAfter);
            }

            var bulk = new StringBuilder();
            bulk.Append(RecordSeparator).Append(RecordSeparator);
            for (int i = 0; i < reports.Count; i++)
            {
                reports[i].Set(FixTag.MassStatusReqID, requestId);
                if (i > 0)
                    bulk.Append(RecordSeparator);
                bulk.Append(reports[i]);
            }
            Broadcast(replyGroup, bulk.ToString());
        }
    }
}
