namespace CALRIRIX.Business.Rest.Session
{
    /// <summary>
    /// The signed-in session as the host's login view leaves it: whether the user logged in
    /// through LDAP and under which LDAP name, and what the session allows. The host sets these
    /// after its login; orders read them (the LDAP user goes with every order).
    /// </summary>
    public class MainSessionView
    {
        private static readonly MainSessionView _instance = new MainSessionView();
        private static readonly MainSessionState _sessionState = new MainSessionState();

        private readonly object _sync = new object();
        private bool _wasLoginLDAP;
        private string _ldapUsername;

        public static MainSessionView Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Permissions of the current session.
        /// </summary>
        public static MainSessionState SessionState
        {
            get { return _sessionState; }
        }

        public bool WasLoginLDAP
        {
            get { lock (_sync) return _wasLoginLDAP; }
            set { lock (_sync) _wasLoginLDAP = value; }
        }

        public string LDAPUsername
        {
            get { lock (_sync) return _ldapUsername; }
            set { lock (_sync) _ldapUsername = value; }
        }
    }

    /// <summary>
    /// What the current session allows; false until the host grants it.
    /// </summary>
    public class MainSessionState
    {
        /// <summary>
        /// The user may book and correct physical (settled) trades.
        /// </summary>
        public bool CanCorrectTrade { get; set; }
    }
}
