// Stand-in for the streaming-figures server (not available here): works an account's figures out
// from stubs/data/accountfigures.xml and the prices in stubs/data/prices.xml.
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
    /// The streaming-figures server (StreamingFigures, the name users.xml gives it). A subscription
    /// (V: MDReqID and NoRelatedSym Symbol "ACC.account", SymbolSfx "ACC") gets the account's figures
    /// as a snapshot on PricingSnapshotResponse (tag 56 the request id), then, each Tick, an update
    /// (mtyp lev1) on the group "ACC.account". Prices move a step each tick as the price pusher's do
    /// (up on odd ticks, back on even ones). An unknown account gets no answer.
    /// Figures: profit and loss is size x (mid - opening level), controlled for guaranteed positions;
    /// deposit is the rate of size x mid; equity is cash plus profit and loss; available to deal is
    /// equity plus collateral less deposit; available to withdraw is the lesser of cash and that, not
    /// below 0; the amount due what available to deal falls short of 0; equity percentage is equity
    /// in percent of deposit.
    /// </summary>
    public class StreamingFiguresServer : StandInServer
    {
        public const string Name = "StreamingFigures";
        public const string SnapshotGroup = "PricingSnapshotResponse";

        private readonly object _sync = new object();
        private readonly XElement _accounts;
        private readonly Dictionary<string, XElement> _prices;
        private readonly HashSet<string> _subscribed = new HashSet<string>();
        private readonly Timer _timer;
        private int _ticks;

        public StreamingFiguresServer(int tickMilliseconds = 0) : base(Name)
        {
            _accounts = XElement.Load(DataFile("accountfigures.xml"));
            _prices = XElement.Load(DataFile("prices.xml")).Elements("Price")
                .ToDictionary(p => (string)p.Attribute("Symbol"), StringComparer.Ordinal);
            if (tickMilliseconds > 0)
                _timer = new Timer(state => Tick(), null, tickMilliseconds, tickMilliseconds);
        }

        protected override void OnMessage(string text, string replyGroup)
        {
            var request = new FixMessage(text);
            if (request.Get(FixTag.MsgType) != "V")
                return;

            string requestId = request.Get(FixTag.MDReqID);
            string account = requestId != null && requestId.StartsWith("ACC.", StringComparison.Ordinal) ? requestId.Substring(4) : null;
            FidMessage figures;
            lock (_sync)
            {
                figures = Figures(account);
                if (figures == null)
                    return;
                _subscribed.Add(account);
            }
            figures.Set(FidTag.e56, requestId);
            Broadcast(SnapshotGroup, figures.ToString());
        }

        /// <summary>
        /// One step of the prices: the figures of each subscribed account on its group.
        /// </summary>
        public void Tick()
        {
            var updates = new List<KeyValuePair<string, FidMessage>>();
            lock (_sync)
            {
                _ticks++;
                foreach (string account in _subscribed)
                {
                    FidMessage figures = Figures(account);
                    figures.Set(FidTag.eMessage_Type, "lev1");
                    updates.Add(new KeyValuePair<string, FidMessage>("ACC." + account, figures));
                }
            }
            foreach (KeyValuePair<string, FidMessage> update in updates)
                Broadcast(update.Key, update.Value.ToString());
        }

        private FidMessage Figures(string account)
        {
            XElement data = _accounts.Elements("Account").FirstOrDefault(a => (string)a.Attribute("ID") == account);
            if (data == null)
                return null;

            decimal cash = (decimal)data.Attribute("Cash"), collateral = (decimal)data.Attribute("Collateral");
            decimal controlledPl = 0, otherPl = 0, controlledDeposit = 0, otherDeposit = 0, holdings = 0;
            foreach (XElement position in data.Elements("Position"))
            {
                decimal size = (decimal)position.Attribute("Size"), mid = Mid((string)position.Attribute("Symbol"));
                if ((string)position.Attribute("Holding") == "Y")
                {
                    holdings += size * mid;
                    continue;
                }
                decimal pl = size * (mid - (decimal)position.Attribute("Level"));
                decimal deposit = Math.Abs(size) * mid * (decimal)position.Attribute("DepositRate") / 100m;
                if ((string)position.Attribute("Controlled") == "Y")
                {
                    controlledPl += pl;
                    controlledDeposit += deposit;
                }
                else
                {
                    otherPl += pl;
                    otherDeposit += deposit;
                }
            }

            decimal totalPl = controlledPl + otherPl, totalDeposit = controlledDeposit + otherDeposit, equity = cash + totalPl;
            decimal toDeal = equity + collateral - totalDeposit;
            var figures = new FidMessage();
            figures.Set(FidTag.F_AVAILABLE_CASH, Text(cash));
            figures.Set(FidTag.F_TOTAL_DEPOSIT, Text(totalDeposit));
            figures.Set(FidTag.F_EQUITY, Text(equity));
            figures.Set(FidTag.F_TOTAL_GAIN_LOSS, Text(totalPl));
            if (totalDeposit != 0)
                figures.Set(FidTag.F_EQUITY_PERCENTAGE, Text(equity * 100m / totalDeposit));
            figures.Set(FidTag.F_AVAILABLE_TO_WITHDRAW, Text(Math.Max(0m, Math.Min(cash, toDeal))));
            figures.Set(FidTag.F_CONTROLLED_PROFIT_LOSS, Text(controlledPl));
            figures.Set(FidTag.F_NON_CONTROLLED_PROFIT_LOSS, Text(otherPl));
            figures.Set(FidTag.F_CONTROLLED_DEPOSIT, Text(controlledDeposit));
            figures.Set(FidTag.F_NON_CONTROLLED_DEPOSIT, Text(otherDeposit));
            figures.Set(FidTag.F_AVAILABLE_TO_DEAL, Text(toDeal));
            figures.Set(FidTag.F_TOTAL_AMOUNT_DUE, Text(Math.Max(0m, -toDeal)));
            figures.Set(FidTag.F_CASH_IN_TRANSIT, Text((decimal)data.Attribute("CashInTransit")));
            figures.Set(FidTag.F_VALUE_OF_HOLDINGS, Text(holdings));
            figures.Set(FidTag.F_COLLATERAL, Text(collateral));
            return figures;
        }

        private decimal Mid(string symbol)
        {
            XElement price = _prices[symbol];
            decimal step = _ticks % 2 == 1 ? (decimal)price.Attribute("Step") : 0m;
            return ((decimal)price.Attribute("Bid") + (decimal)price.Attribute("Ask")) / 2 + step;
        }

        private static string Text(decimal value)
        {
            return decimal.Round(value, 2).ToString("0.00", CultureInfo.InvariantCulture);
        }

        public new void Dispose()
        {
            _timer?.Dispose();
            base.Dispose();
        }
    }
}
