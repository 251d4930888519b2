// Stand-in for the tax service (not available here): answers from stubs/data/clearingaccounts.xml,
// for the users and accounts in stubs/data/users.xml.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.StandIns
{
    /// <summary>
    /// The tax service (TaxService). It answers the clearing-account request (UCA: Username, Account,
    /// SecurityExchange, Symbol) with one UCA repeating those fields and the group ClearingAccount
    /// (tag 440, the count), each entry a clearing account (440) and its description (58): those
    /// the account books to on the exchange. An account that is not the user's, or that has none on
    /// the exchange, gets the reply without the group.
    /// </summary>
    public class TaxServer : StandInServer
    {
        public const string Name = "TaxService";

        private readonly XElement _users;
        private readonly XElement _clearingAccounts;

        public TaxServer() : base(Name)
        {
            _users = XElement.Load(DataFile("users.xml"));
            _clearingAccounts = XElement.Load(DataFile("clearingaccounts.xml"));
        }

        protected override void OnMessage(string text, string replyGroup)
        {
            var request = new FixMessage(text);
            if (request.Get(FixTag.MsgType) != "UCA")
                return;

            string userName = request.Get(FixTag.Username) ?? string.Empty;
            string account = request.Get(FixTag.Account) ?? string.Empty;
            string exchange = request.Get(FixTag.SecurityExchange) ?? string.Empty;

            var reply = new FixMessage();
            reply.Set(FixTag.MsgType, "UCA");
            reply.Set(FixTag.Username, userName);
            reply.Set(FixTag.Account, account);
            reply.Set(FixTag.SecurityExchange, exchange);
            reply.Set(FixTag.Symbol, request.Get(FixTag.Symbol));

            bool usersAccount = _users.Elements("User").Any(u => (string)u.Attribute("Name") == userName
                && u.Elements("Account").Any(a => (string)a.Attribute("ID") == account));
            var clearing = usersAccount
                ? _clearingAccounts.Elements("Account").Where(a => (string)a.Attribute("ID") == account)
                    .Elements("Clearing").Where(c => (string)c.Attribute("Exchange") == exchange).ToList()
                : new List<XElement>();
            if (clearing.Count > 0)
            {
                var group = new FixComplexEntry(FixTag.ClearingAccount, clearing.Count.ToString(CultureInfo.InvariantCulture));
                foreach (XElement c in clearing)
                {
                    var entry = new FixSimpleEntrySortedDictionary();
                    entry.Set(FixTag.ClearingAccount, (string)c.Attribute("Account"));
                    entry.Set(FixTag.Text, (string)c.Attribute("Description"));
                    group.Add(entry);
                }
                reply.Set(group);
            }
            Reply(replyGroup, reply);
        }
    }
}
