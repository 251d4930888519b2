// Stand-in for the user manager server and the sign-in service (not available here): answers
// from stubs/data/users.xml.
using System.Linq;
using System.Security;
using System.Xml.Linq;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.StandIns
{
    /// <summary>
    /// Signs users in (the logon strings a host hands the library), downloads a user's accounts
    /// (UUSA) and pushes user messages: field changes and log off on UserData, dashboard text on
    /// DashboardMessages.
    /// </summary>
    public class UserManagerServer : StandInServer
    {
        public const string Name = "UsrManager";
        public const string UserDataGroup = "UserData";
        public const string DashboardGroup = "DashboardMessages";

        // The logon fields UserManager reads by tag number (its UserManagerUpdateFields).
        private const FixTag SettingsTag = (FixTag)9001, ViewNamesTag = (FixTag)9002, AllowTradeAuditTag = (FixTag)9003,
            EmployeeTag = (FixTag)9004, ResourceNamesTag = (FixTag)9005;

        private readonly XElement _users;

        public UserManagerServer() : base(Name)
        {
            _users = XElement.Load(DataFile("users.xml"));
        }

        private XElement User(string userName)
        {
            return _users.Elements("User").FirstOrDefault(u => (string)u.Attribute("Name") == userName);
        }

        /// <summary>
        /// The web-service and messaging logon messages for a known user, as FIX text.
        /// </summary>
        public bool TrySignIn(string userName, out string webServiceInfo, out string secomInfo)
        {
            webServiceInfo = secomInfo = null;
            XElement user = User(userName);
            if (user == null)
                return false;

            var web = new FixMessage();
            web.Set(FixTag.MsgType, "U+");
            web.Set(FixTag.Text, new XElement("Doc",
                new XElement("L2UserName", userName),
                new XElement("WebsiteId", (string)user.Attribute("WebsiteId")),
                new XElement("L1FeatureFlagTag", (string)user.Attribute("FeatureFlags"))).ToString(SaveOptions.DisableFormatting));

            var secom = new FixMessage();
            secom.Set(FixTag.MsgType, "A");
            secom.Set(FixTag.UserName, userName);
            secom.Set(FixTag.Account, (string)user.Attribute("Account"));
            secom.Set(FixTag.ClOrdID, (string)user.Attribute("ClientOrderPrefix"));
            secom.Set(SettingsTag, new XElement("Settings", new XElement("Servers", user.Elements("Server"))).ToString(SaveOptions.DisableFormatting));
            secom.Set(ViewNamesTag, (string)user.Attribute("Views"));
            secom.Set(AllowTradeAuditTag, (string)user.Attribute("AllowTradeAudit"));
            secom.Set(EmployeeTag, (string)user.Attribute("Employee"));
            secom.Set(ResourceNamesTag, string.Concat(user.Elements("Feature").Select(f => "<Feature>" + SecurityElement.Escape(f.Value) + "</Feature>")));

            webServiceInfo = web.ToString();
            secomInfo = secom.ToString();
            return true;
        }

        /// <summary>
        /// Pushes a change of one of the user's fields.
        /// </summary>
        public void SetUserField(FixTag tag, string value)
        {
            var update = new FixMessage();
            update.Set(FixTag.MsgType, "UU");
            update.Set(tag, value);
            Broadcast(UserDataGroup, update.ToString());
        }

        /// <summary>
        /// Logs the user off (MsgType 5).
        /// </summary>
        public void LogOff(string userName)
        {
            var logout = new FixMessage();
            logout.Set(FixTag.MsgType, "5");
            logout.Set(FixTag.UserName, userName);
            Broadcast(UserDataGroup, logout.ToString());
        }

        public void SendDashboardMessage(string text)
        {
            Broadcast(DashboardGroup, text);
        }

        protected override void OnMessage(string text, string replyGroup)
        {
            var request = new FixMessage(text);
            if (request.Get(FixTag.MsgType) == "UUSA")
            {
                SendAccounts(request, replyGroup);
            }
            else
            {
                AccountServicesServer.Answer(this, request, replyGroup);
            }
        }

        /// <summary>
        /// One reply per account of the requesting user, then the last fragment. Each record is
        /// Account|Description|Dated||SiteType|||Exchanges.
        /// </summary>
        private void SendAccounts(FixMessage request, string replyGroup)
        {
            string master = request.Get(FixTag.Account);
            XElement user = User(request.Get(FixTag.SenderCompID));
            if (user != null && (string)user.Attribute("Account") == master)
            {
                foreach (XElement account in user.Elements("Account"))
                {
                    FixMessage reply = AccountsReply(master);
                    reply.Set(FixTag.Text, string.Join("|", (string)account.Attribute("ID"), (string)account.Attribute("Description"),
                        (string)account.Attribute("Dated"), string.Empty, (string)account.Attribute("SiteType"), string.Empty, string.Empty,
                        (string)account.Attribute("Exchanges")));
                    Reply(replyGroup, reply);
                }
            }

            FixMessage last = AccountsReply(master);
            last.Set(FixTag.LastFragment, "Y");
            Reply(replyGroup, last);
        }

        private static FixMessage AccountsReply(string master)
        {
            var reply = new FixMessage();
            reply.Set(FixTag.MsgType, "UUSA");
            reply.Set(FixTag.Account, master);
            return reply;
        }
    }
}
