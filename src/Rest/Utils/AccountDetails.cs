namespace CALRIRIX.Business.Rest.Utils
{
    /// <summary>
    /// One account of the login reply's account list; names follow the reply's field names.
    /// </summary>
    public class AccountDetails
    {
        private string _accountId;
        private string _accountName;
        private string _accountType;
        private bool _preferred;

        public string accountId
        {
            get { return _accountId; }
            set { _accountId = value; }
        }

        public string accountName
        {
            get { return _accountName; }
            set { _accountName = value; }
        }

        public string accountType
        {
            get { return _accountType; }
            set { _accountType = value; }
        }

        /// <summary>
        /// True for the account the session starts on.
        /// </summary>
        public bool preferred
        {
            get { return _preferred; }
            set { _preferred = value; }
        }
    }
}
