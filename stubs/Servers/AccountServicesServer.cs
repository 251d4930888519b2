// Stand-in for the account services of the user manager and instrument servers (not available here):
// answers from stubs/data/accountservices.xml, for the users and accounts in stubs/data/users.xml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.StandIns
{
    /// <summary>
    /// The account requests the user manager (UsrManager) and the instrument server (InstrumentSvr)
    /// answer; each of those servers hands its requests to Answer.
    /// User manager: account details (UUAD), client details (UUCD), account locations (UUIGC).
    /// Instrument server: tiered margins (Utm), share-dealing commission (Utc) and charges (Utc2),
    /// for a sender in users.xml (others get no answer), and party details (CF).
    /// </summary>
    public static class AccountServicesServer
    {
        private const FixTag ExchangeNamesTag = (FixTag)11010;

        private static readonly Lazy<XElement> Data = new Lazy<XElement>(() => XElement.Load(StandInServer.DataFile("accountservices.xml")));
        private static readonly Lazy<XElement> Users = new Lazy<XElement>(() => XElement.Load(StandInServer.DataFile("users.xml")));
        private static readonly Lazy<XElement> Exchanges = new Lazy<XElement>(() => XElement.Load(StandInServer.DataFile("exchanges.xml")));
        private static readonly Lazy<XElement> Instruments = new Lazy<XElement>(() => XElement.Load(StandInServer.DataFile("instruments.xml")));

        /// <summary>
        /// Answers one of the requests above on the group it came on; false when it is none of them.
        /// </summary>
        public static bool Answer(StandInServer server, FixMessage request, string replyGroup)
        {
            switch (request.Get(FixTag.MsgType))
            {
                case "UUAD":
                    server.Broadcast(replyGroup, AccountDetails(request).ToString());
                    return true;
                case "UUCD":
                    server.Broadcast(replyGroup, ClientDetails(request).ToString());
                    return true;
                case "UUIGC":
                    server.Broadcast(replyGroup, Locations(request.Get(FixTag.Account)).ToString(SaveOptions.DisableFormatting));
                    return true;
                case "Utm":
                    if (KnownUser(request.Get(FixTag.SenderCompID)))
                        server.Broadcast(replyGroup, TieredMargins(request).ToString());
                    return true;
                case "Utc":
                case "Utc2":
                    if (KnownUser(request.Get(FixTag.SenderCompID)))
                        server.Broadcast(replyGroup, Commission(request).ToString());
                    return true;
                case "CF":
                    foreach (FixMessage reply in PartyDetails(request))
                        server.Broadcast(replyGroup, reply.ToString());
                    return true;
                default:
                    return false;
            }
        }

        private static bool KnownUser(string name)
        {
            return Users.Value.Elements("User").Any(u => (string)u.Attribute("Name") == name);
        }

        private static XElement Account(string id)
        {
            return Data.Value.Elements("Account").FirstOrDefault(a => string.Equals((string)a.Attribute("ID"), id, StringComparison.OrdinalIgnoreCase));
        }

        private static string Xml(XElement holder)
        {
            return holder.Element("Doc").ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Two request forms. With ReqId (AccountDetailsService): the reply carries ReqId, the account
        /// XML in XmlData and the display names of the account's exchanges in tag 11010; an unknown
        /// account gets ReqId and OrdRejReason. With Account (AccountRequester): the reply carries
        /// Account and, for a known account, the XML.
        /// </summary>
        private static FixMessage AccountDetails(FixMessage request)
        {
            var reply = new FixMessage();
            reply.Set(FixTag.MsgType, "UUAD");
            string reqId = request.Get(FixTag.ReqId);
            XElement account = Account(reqId ?? request.Get(FixTag.Account));
            if (reqId == null)
            {
                reply.Set(FixTag.Account, request.Get(FixTag.Account));
                if (account != null)
                    reply.Set(FixTag.XmlData, Xml(account));
                return reply;
            }

            reply.Set(FixTag.ReqId, reqId);
            if (account == null)
            {
                reply.Set(FixTag.OrdRejReason, "Unknown account");
                return reply;
            }

            reply.Set(FixTag.XmlData, Xml(account));
            string suffixes = (string)Users.Value.Descendants("Account")
                .FirstOrDefault(a => (string)a.Attribute("ID") == (string)account.Attribute("ID"))?.Attribute("Exchanges");
            if (!string.IsNullOrEmpty(suffixes))
            {
                reply.Set(ExchangeNamesTag, string.Join(",", suffixes.Split(',').Select(suffix =>
                    (string)Exchanges.Value.Elements("Exchange").FirstOrDefault(e => (string)e.Attribute("ID") == suffix)?.Attribute("DisplayName") ?? suffix)));
            }
            return reply;
        }

        /// <summary>
        /// ReqId (a client id or user name) and the client XML in XmlData; an unknown client gets
        /// ReqId and OrdRejReason.
        /// </summary>
        private static FixMessage ClientDetails(FixMessage request)
        {
            string reqId = request.Get(FixTag.ReqId);
            XElement client = Data.Value.Elements("Client").FirstOrDefault(c => (string)c.Attribute("Id") == reqId);
            var reply = new FixMessage();
            reply.Set(FixTag.MsgType, "UUCD");
            reply.Set(FixTag.ReqId, reqId);
            if (client == null)
                reply.Set(FixTag.OrdRejReason, "Unknown client");
            else
                reply.Set(FixTag.XmlData, Xml(client));
            return reply;
        }

        /// <summary>
        /// Plain XML, one account element per account of the comma list: its company (melteRixId),
        /// or an error for an unknown account.
        /// </summary>
        private static XElement Locations(string accounts)
        {
            return new XElement("MelteRixMappings", (accounts ?? string.Empty).Split(',').Where(a => a.Length > 0).Select(id =>
            {
                XElement account = Account(id);
                return account != null
                    ? new XElement("account", new XAttribute("accountId", id), new XAttribute("melteRixId", (string)account.Attribute("Location")))
                    : new XElement("account", new XAttribute("accountId", id), new XAttribute("melteRixId", string.Empty), new XAttribute("error", "Unknown account"));
            }));
        }

        /// <summary>
        /// A Utm with Account, Symbol and in Text the tiered-margin XML of each epic the Symbol lists
        /// (comma separated, as the bulk requester asks); an epic without margins is left out.
        /// </summary>
        private static FixMessage TieredMargins(FixMessage request)
        {
            string symbols = request.Get(FixTag.Symbol);
            string[] epics = symbols.Split(',');
            var margins = new XElement("tiered_margins", Data.Value.Elements("Margin")
                .Where(m => epics.Contains((string)m.Attribute("Epic")))
                .Select(m => m.Element("tiered_margins").Element("margin")));
            var reply = new FixMessage();
            reply.Set(FixTag.MsgType, "Utm");
            reply.Set(FixTag.Account, request.Get(FixTag.Account));
            reply.Set(FixTag.Symbol, symbols);
            reply.Set(FixTag.Text, margins.ToString(SaveOptions.DisableFormatting));
            return reply;
        }

        /// <summary>
        /// Commission on size x price at the rate of the epic's exchange (CommType 3, an amount, at
        /// least the minimum) with Account, Symbol and RefReqId from the request; a Utc2 adds the
        /// charges that apply to the request's side as a NoMiscFees group. An epic on an exchange
        /// without rates gets commission 0.
        /// </summary>
        private static FixMessage Commission(FixMessage request)
        {
            string epic = request.Get(FixTag.Symbol);
            string exchange = (string)Instruments.Value.Descendants("Instrument")
                .FirstOrDefault(i => (string)i.Attribute("Symbol") == epic)?.Attribute("SecurityExchange");
            XElement rates = Data.Value.Elements("Commission").FirstOrDefault(c => (string)c.Attribute("Exchange") == exchange);
            decimal value = Number(request.Get(FixTag.OrderQty)) * Number(request.Get(FixTag.Price));

            var reply = new FixMessage();
            reply.Set(FixTag.MsgType, request.Get(FixTag.MsgType));
            reply.Set(FixTag.Account, request.Get(FixTag.Account));
            reply.Set(FixTag.Symbol, epic);
            reply.Set(FixTag.RefReqId, request.Get(FixTag.RefReqId));
            reply.Set(FixTag.CommType, "3");
            reply.Set(FixTag.CommCurrency, (string)rates?.Attribute("Currency") ?? request.Get(FixTag.Currency));
            reply.Set(FixTag.Commission, Text(rates == null ? 0m
                : Math.Max((decimal)rates.Attribute("Minimum"), value * (decimal)rates.Attribute("Rate") / 100m)));

            if (request.Get(FixTag.MsgType) == "Utc2" && rates != null)
            {
                string side = request.Get(FixTag.Side);
                List<XElement> charges = rates.Elements("Charge")
                    .Where(c => string.IsNullOrEmpty((string)c.Attribute("Side")) || (string)c.Attribute("Side") == side).ToList();
                if (charges.Count > 0)
                {
                    var group = new FixComplexEntry(FixTag.NoMiscFees, charges.Count.ToString(CultureInfo.InvariantCulture));
                    foreach (XElement charge in charges)
                    {
                        var entry = new FixSimpleEntrySortedDictionary();
                        entry.Set(FixTag.MiscFeeType, (string)charge.Attribute("Type"));
                        entry.Set(FixTag.MiscFeeAmt, Text(value * (decimal)charge.Attribute("Rate") / 100m));
                        entry.Set(FixTag.MiscFeeCurr, (string)rates.Attribute("Currency"));
                        group.Add(entry);
                    }
                    reply.Set(group);
                }
            }
            return reply;
        }

        /// <summary>
        /// One CG per party of the data, each with the request's L2SubscriptionRequestId, the
        /// party's report id, request result 0 and, in the group NumberOfPartyDetails, its member id
        /// (role 17, source B), mnemonic (17, C), settles-in (10, C) and settlement code (30, H); the
        /// last carries LastFragment Y. A subscriber that is not in users.xml gets one CG with
        /// request result 3 (not authorised).
        /// </summary>
        private static IEnumerable<FixMessage> PartyDetails(FixMessage request)
        {
            string requestId = request.Get(FixTag.L2SubscriptionRequestId);
            FixComplexEntry subscribers = request.GetComplexEntry(FixTag.L2NoSubscriberUserIds);
            string user = subscribers?.Entries.Select(e => e.Get(FixTag.L2SubscriberUserId)).FirstOrDefault();
            List<XElement> parties = KnownUser(user) ? Data.Value.Elements("Party").ToList() : new List<XElement>();
            if (parties.Count == 0)
            {
                var refused = new FixMessage();
                refused.Set(FixTag.MsgType, "CG");
                refused.Set(FixTag.L2SubscriptionRequestId, requestId);
                refused.Set(FixTag.L2SubscriptionReportId, Guid.NewGuid().ToString("N"));
                refused.Set(FixTag.L2SubscriptionRequestResult, "3");
                refused.Set(FixTag.L2LastFragment, "Y");
                yield return refused;
                yield break;
            }

            for (int i = 0; i < parties.Count; i++)
            {
                XElement party = parties[i];
                var reply = new FixMessage();
                reply.Set(FixTag.MsgType, "CG");
                reply.Set(FixTag.L2SubscriptionRequestId, requestId);
                reply.Set(FixTag.L2SubscriptionReportId, (string)party.Attribute("ReportId"));
                reply.Set(FixTag.L2SubscriptionRequestResult, "0");
                reply.Set(FixTag.L2LastFragment, i == parties.Count - 1 ? "Y" : "N");
                var details = new FixComplexEntry(FixTag.NumberOfPartyDetails, "4");
                details.Add(PartyDetail((string)party.Attribute("MemberId"), "B", "17"));
                details.Add(PartyDetail((string)party.Attribute("Mnemonic"), "C", "17"));
                details.Add(PartyDetail((string)party.Attribute("SettlesIn"), "C", "10"));
                details.Add(PartyDetail((string)party.Attribute("SettlementCode"), "H", "30"));
                reply.Set(details);
                yield return reply;
            }
        }

        private static FixSimpleEntrySortedDictionary PartyDetail(string id, string source, string role)
        {
            var entry = new FixSimpleEntrySortedDictionary();
            entry.Set(FixTag.PartyDetailId, id);
            entry.Set(FixTag.PartyDetailIdSource, source);
            entry.Set(FixTag.PartyDetailRole, role);
            return entry;
        }

        private static decimal Number(string text)
        {
            decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal value);
            return value;
        }

        private static string Text(decimal value)
        {
            return decimal.Round(value, 4).ToString("0.####", CultureInfo.InvariantCulture);
        }
    }
}
