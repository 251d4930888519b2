namespace CALRIRIX.Business.Rest.Utils
{
    /// <summary>
    /// The account part of a login reply: the account the session is on and its currency; names
    /// follow the reply's field names.
    /// </summary>
    public class AccountLoginInfo : ResponseBase
    {
        private string _currentAccountId;
        private string _currencyIsoCode;
        private string _currencySymbol;

        public string currentAccountId
        {
            get { return _currentAccountId; }
            set { _currentAccountId = value; }
        }

        public string currencyIsoCode
        {
            get { return _currencyIsoCode; }
            set { _currencyIsoCode = value; }
        }

        public string currencySymbol
        {
            get { return _currencySymbol; }
            set { _currencySymbol = value; }
        }
    }
}
