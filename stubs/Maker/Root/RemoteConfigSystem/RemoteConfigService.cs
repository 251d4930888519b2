// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
namespace CALRIRIX.GeneralFunctionLibrary.RemoteConfigSystem
{
    /// <summary>
    /// The host's remote configuration service. It holds the logged-on user account the host
    /// sets; until then the account is empty.
    /// </summary>
    public sealed class RemoteConfigService
    {
        private static readonly RemoteConfigService _instance = new RemoteConfigService();
        private volatile string _userAccount = string.Empty;

        private RemoteConfigService()
        {
        }

        public static RemoteConfigService Instance
        {
            get { return _instance; }
        }

        /// <summary>Set by the host at logon.</summary>
        public string UserAccount
        {
            get { return _userAccount; }
            set { _userAccount = value ?? string.Empty; }
        }

        public string GetUserAccount()
        {
            return _userAccount;
        }
    }
}
