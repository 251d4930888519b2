// Stand-in for the position keeper (not available here): open positions and working orders from
// stubs/data/positions.xml, for the users and accounts in stubs/data/users.xml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Messaging;

namespace CALRIRIX.StandIns
{
    /// <summary>
    /// The position keeper (PositionKeeper). Everything about an account goes to the group
    /// POS_&lt;account&gt; as 35=UP with XMLData holding a "Pos" element (A1 account, A2 base
    /// currency, remain = pages still to come) around "Op" and "Wk" records (A&lt;n&gt; attributes).
    /// - Session (35=UPS, Account, Username, SubscriptionRequestType): 1 sends the account's
    ///   records in pages of PageSize, remain counting down to 0 (one empty page when it has none);
    ///   2 ends the session. An account that is not the user's gets 35=j with Text.
    /// - Book cost (35=BCUP, Account, Dealid, NewBookCost): the record's book cost (A79) changes
    ///   and is sent on POS_&lt;account&gt;; 35=BCUP with Result (Success, or Unknown deal) goes to
    ///   BOOK_COST_UPDATE_&lt;account&gt;.
    /// - Roll instructions (35=UARCR, NoPositions of XmlData): kept in RollInstructions and
    ///   acknowledged on the request's group with their count in NoPositions.
    /// - Live changes: Push (a record added or changed), Delete (sent with A0="1") and Restart
    ///   (a message on PositionKeeperAnnounce).
    /// - Closes, amends, splits and deletes: it follows the trade server's reports on
    ///   AllBlotterOrders (OnOrderReport, ChangePosition).
    /// </summary>
    public class PositionKeeperServer : StandInServer
    {
        public const string Name = "PositionKeeper";
        public const string AnnounceGroup = "PositionKeeperAnnounce";

        private readonly XElement _users;
        private readonly int _pageSize;
        private readonly Dictionary<string, string> _baseCurrencies = new Dictionary<string, string>();
        private readonly Dictionary<string, List<XElement>> _records = new Dictionary<string, List<XElement>>();
        private readonly List<string> _rollInstructions = new List<string>();
        private readonly object _sync = new object();

        public PositionKeeperServer() : base(Name)
        {
            _users = XElement.Load(DataFile("users.xml"));
            XElement positions = XElement.Load(DataFile("positions.xml"));
            _pageSize = (int)positions.Attribute("PageSize");
            foreach (XElement account in positions.Elements("Account"))
            {
                string id = (string)account.Attribute("ID");
                _baseCurrencies[id] = (string)account.Attribute("BaseCurrency");
                _records[id] = account.Elements().Select(e => new XElement(e)).ToList();
            }
            SecomConnection.Instance.AddInterest(TradeServer.OrderBroadcastGroup, "broadcast", OnOrderReport);
        }

        /// <summary>
        /// A fill on the trade book (35=8 with LastQty) of a close: the deal it names (Dealid), or
        /// else the account's position on the instrument on the other side that was opened at the
        /// order's price (the level a close carries), is reduced by the size filled and sent, or
        /// deleted when nothing is left.
        /// </summary>
        private void OnOrderReport(string text, string group, int number, string fromUser)
        {
            var report = new FixMessage(text);
            if (report.Get(FixTag.MsgType) == "8" && report.Get(FixTag.ExecType) == "5" && report.Exists(FixTag.Dealid))
            {
                ChangePosition(report);
                return;
            }
            if (report.Get(FixTag.MsgType) != "8" || !decimal.TryParse(report.Get(FixTag.LAST_QUANTITY), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal filled))
                return;

            string dealId = report.Get(FixTag.Dealid);
            string account = report.Get(FixTag.Account) ?? string.Empty;
            string direction = report.Get(FixTag.Side) == "1" ? "-" : "+";
            decimal.TryParse(report.Get(FixTag.Price), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal level);
            XElement record = null;
            decimal left = 0m;
            lock (_sync)
            {
                foreach (var held in _records)
                {
                    record = held.Value.FirstOrDefault(r => r.Name == "Op" && (dealId != null ? (string)r.Attribute("A10") == dealId
                        : held.Key == account && (string)r.Attribute("A17") == report.Get(FixTag.Symbol) && (string)r.Attribute("A13") == direction
                            && decimal.TryParse((string)r.Attribute("A27"), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal open) && open == level));
                    if (record != null)
                    {
                        account = held.Key;
                        break;
                    }
                }
                if (record == null)
                    return;
                left = decimal.Parse((string)record.Attribute("A28"), CultureInfo.InvariantCulture) - filled;
                record = new XElement(record);
                record.SetAttributeValue("A28", left.ToString(CultureInfo.InvariantCulture));
            }
            if (left > 0m)
                Push(account, record.ToString(SaveOptions.DisableFormatting));
            else
                Delete(account, (string)record.Attribute("A10"));
        }

        /// <summary>
        /// A position's amend, split or delete done by the trade server (35=8 ExecType=5 with the
        /// deal in Dealid): an amend takes the new stop (StopLevel) and limit (LimitLevel), or
        /// empties them when their deleted flags (20052, 20051) are Y; a split replaces the position
        /// with one per entry of its BetSplits group, under the entry's order id, with its size,
        /// stop and limit; a delete (OrdType UX) removes it.
        /// </summary>
        private void ChangePosition(FixMessage report)
        {
            string dealId = report.Get(FixTag.Dealid);
            string account;
            XElement record;
            lock (_sync)
            {
                var held = _records.FirstOrDefault(a => a.Value.Any(r => r.Name == "Op" && (string)r.Attribute("A10") == dealId));
                account = held.Key;
                record = held.Value?.First(r => r.Name == "Op" && (string)r.Attribute("A10") == dealId);
            }
            if (record == null)
                return;
            if (report.Get(FixTag.OrdType) == "UX")
            {
                Delete(account, dealId);
                return;
            }

            if (!report.TryGetComplexEntry(FixTag.BetSplits, out FixComplexEntry splits))
            {
                var amended = new XElement(record);
                amended.SetAttributeValue("A42", report.Get((FixTag)20052) == "Y" ? string.Empty : report.Get(FixTag.StopLevel));
                amended.SetAttributeValue("A45", report.Get((FixTag)20051) == "Y" ? string.Empty : report.Get(FixTag.LimitLevel));
                Push(account, amended.ToString(SaveOptions.DisableFormatting));
                return;
            }

            Delete(account, dealId);
            foreach (FixSimpleEntrySortedDictionary entry in splits.Entries)
            {
                var split = new XElement(record);
                split.SetAttributeValue("A10", entry.Get(FixTag.BetSplitClientOrderId));
                split.SetAttributeValue("A28", entry.Get(FixTag.BetSplitSize));
                split.SetAttributeValue("A42", entry.Get(FixTag.BetSplitStopLevel));
                split.SetAttributeValue("A45", string.IsNullOrEmpty(entry.Get(FixTag.BetSplitLimitLevel)) ? null : entry.Get(FixTag.BetSplitLimitLevel));
                Push(account, split.ToString(SaveOptions.DisableFormatting));
            }
        }

        /// <summary>
        /// The roll instructions (XmlData of each NoPositions entry) received so far.
        /// </summary>
        public IList<string> RollInstructions
        {
            get { lock (_sync) return _rollInstructions.ToList(); }
        }

        public static string PositionGroup(string account)
        {
            return "POS_" + account;
        }

        protected override void OnMessage(string text, string replyGroup)
        {
            var request = new FixMessage(text);
            switch (request.Get(FixTag.MsgType))
            {
                case "UPS":
                    Session(request);
                    break;
                case "BCUP":
                    BookCost(request);
                    break;
                case "UARCR":
                    Roll(request, replyGroup);
                    break;
            }
        }

        private void Session(FixMessage request)
        {
            string account = request.Get(FixTag.Account) ?? string.Empty;
            if (request.Get(FixTag.SubscriptionRequestType) != "1")
                return;

            if (!IsUsersAccount(request.Get(FixTag.Username), account))
            {
                var reject = new FixMessage();
                reject.Set(FixTag.MsgType, "j");
                reject.Set(FixTag.Account, account);
                reject.Set(FixTag.Text, "Account " + account + " is not the user's");
                Reply(PositionGroup(account), reject);
                return;
            }

            List<XElement> records;
            lock (_sync)
                records = _records.TryGetValue(account, out var held) ? held.Select(r => new XElement(r)).ToList() : new List<XElement>();

            int pages = Math.Max(1, (records.Count + _pageSize - 1) / _pageSize);
            for (int page = 0; page < pages; page++)
                Send(account, pages - page - 1, records.Skip(page * _pageSize).Take(_pageSize));
        }

        private void BookCost(FixMessage request)
        {
            string account = request.Get(FixTag.AccountID) ?? string.Empty;
            string dealId = request.Get(FixTag.Dealid);
            XElement record;
            lock (_sync)
            {
                record = _records.TryGetValue(account, out var held) ? held.FirstOrDefault(r => (string)r.Attribute("A10") == dealId) : null;
                if (record != null)
                {
                    record.SetAttributeValue("A79", request.Get(FixTag.NewBookCost));
                    record = new XElement(record);
                }
            }
            if (record != null)
                Send(account, 0, new[] { record });

            var status = new FixMessage();
            status.Set(FixTag.MsgType, "BCUP");
            status.Set(FixTag.AccountID, account);
            status.Set(FixTag.Dealid, dealId);
            status.Set(FixTag.Result, record != null ? "Success" : "Unknown deal");
            Reply("BOOK_COST_UPDATE_" + account, status);
        }

        private void Roll(FixMessage request, string replyGroup)
        {
            int count = 0;
            if (request.TryGetComplexEntry(FixTag.NoPositions, out FixComplexEntry positions))
            {
                lock (_sync)
                {
                    foreach (FixSimpleEntrySortedDictionary position in positions.Entries)
                    {
                        _rollInstructions.Add(position.Get(FixTag.XmlData));
                        count++;
                    }
                }
            }

            var ack = new FixMessage();
            ack.Set(FixTag.MsgType, "UARCR");
            ack.Set(FixTag.TargetCompID, request.Get(FixTag.SenderCompID));
            ack.Set(FixTag.NoPositions, count.ToString(CultureInfo.InvariantCulture));
            Reply(replyGroup, ack);
        }

        /// <summary>
        /// Adds the record (an "Op" or "Wk" element), or replaces the one with its deal id (A10),
        /// and sends it on the account's group.
        /// </summary>
        public void Push(string account, string recordXml)
        {
            var record = XElement.Parse(recordXml);
            lock (_sync)
            {
                if (!_records.TryGetValue(account, out var held))
                    _records[account] = held = new List<XElement>();
                held.RemoveAll(r => (string)r.Attribute("A10") == (string)record.Attribute("A10"));
                held.Add(new XElement(record));
            }
            Send(account, 0, new[] { record });
        }

        /// <summary>
        /// Takes the deal off the account and sends it with the Deleted attribute (A0).
        /// </summary>
        public bool Delete(string account, string dealId)
        {
            XElement record;
            lock (_sync)
            {
                record = _records.TryGetValue(account, out var held) ? held.FirstOrDefault(r => (string)r.Attribute("A10") == dealId) : null;
                if (record == null)
                    return false;
                _records[account].Remove(record);
            }
            var deleted = new XElement(record.Name, new XAttribute("A0", "1"), new XAttribute("A10", dealId));
            Send(account, 0, new[] { deleted });
            return true;
        }

        /// <summary>
        /// Tells the clients the position keeper started again: they start their sessions anew.
        /// </summary>
        public void Restart()
        {
            var announce = new FixMessage();
            announce.Set(FixTag.MsgType, "UPR");
            announce.Set(FixTag.SenderCompID, Name);
            Broadcast(AnnounceGroup, announce.ToString());
        }

        private void Send(string account, int remain, IEnumerable<XElement> records)
        {
            string baseCurrency;
            lock (_sync)
                _baseCurrencies.TryGetValue(account, out baseCurrency);

            var pos = new XElement("Pos", new XAttribute("A1", account), new XAttribute("A2", baseCurrency ?? string.Empty),
                new XAttribute("remain", remain.ToString(CultureInfo.InvariantCulture)), records);

            var update = new FixMessage();
            update.Set(FixTag.MsgType, "UP");
            update.Set(FixTag.Account, account);
            update.Set(FixTag.XMLData, pos.ToString(SaveOptions.DisableFormatting));
            Reply(PositionGroup(account), update);
        }

        private bool IsUsersAccount(string userName, string account)
        {
            return _users.Elements("User").Any(u => (string)u.Attribute("Name") == userName
                && u.Elements("Account").Any(a => (string)a.Attribute("ID") == account));
        }
    }
}
