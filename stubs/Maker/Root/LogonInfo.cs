// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
namespace CALRIRIX.GeneralFunctionLibrary
{
    /// <summary>
    /// The logon details the host program obtained when the user logged on, as FIX text: the web
    /// service logon and the messaging (Secom) logon. The host sets them; until then both are
    /// empty.
    /// </summary>
    public sealed class LogonInfo
    {
        private static readonly LogonInfo _instance = new LogonInfo();
        private volatile string _webServiceInfo = string.Empty;
        private volatile string _secomInfo = string.Empty;

        private LogonInfo()
        {
        }

        public static LogonInfo Instance
        {
            get { return _instance; }
        }

        public string WebServiceInfo
        {
            get { return _webServiceInfo; }
            set { _webServiceInfo = value ?? string.Empty; }
        }

        public string SecomInfo
        {
            get { return _secomInfo; }
            set { _secomInfo = value ?? string.Empty; }
        }
    }
}
