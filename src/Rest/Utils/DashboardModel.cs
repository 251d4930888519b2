/*
 * Collects an account summary for binding: four CurrencyValue amounts, a currency, an account name
 * and a demo flag. Each setter stores the new value and raises a change notice only when it
 * differs from the old one. For the CurrencyValue and CurrencyModel properties that test compares
 * references, so editing the held object's Value does not raise a notice here; the CurrencyValue
 * raises its own instead.
 */
namespace CALRIRIX.Business.Rest.Utils
{
    public class DashboardModel : PropertyChangedBase
    {
        private CurrencyValue _profitLoss;
        private CurrencyValue _balance;
        private CurrencyValue _deposit;
        private CurrencyValue _available;
        private CurrencyModel _currency;
        private string _accountName;

        [System.Obsolete("Use Setting In SessionModel")]
        private bool _accountTypeDemo;

        public CurrencyValue ProfitLoss
        {
            get { return _profitLoss; }
            set
            {
                if (_profitLoss != value)
                {
                    _profitLoss = value; 
                    RaisePropertyChanged("ProfitLoss");
                }
            }
        }

        public CurrencyValue Balance
        {
            get { return _balance; }
            set
            {
                if (_balance != value)
                {
                    _balance = value; 
                    RaisePropertyChanged("Balance");
                }
            }
        }

        public CurrencyValue Deposit
        {
            get { return _deposit; }
            set
            {
                if (_deposit != value)
                {
                    _deposit = value; 
                    RaisePropertyChanged("Deposit");
                }
            }
        }

        public CurrencyValue Available
        {
            get { return _available; }
            set
            {
                if (_available != value)
                {
                    _available = value; 
                    RaisePropertyChanged("Available");
                }
            }
        }

        /// <summary>
        /// Setting this does not touch the currency held by ProfitLoss, Balance, Deposit or
        /// Available.
        /// </summary>
        public CurrencyModel Currency
        {
            get { return _currency; }
            set
            { 
                if (_currency != value)
                {
                    _currency = value; 
                    RaisePropertyChanged("Currency");
                }
            }
        }
        
        public string AccountName
        {
            get { return _accountName; }
            set
            {
                if (_accountName != value)
                {
                    _accountName = value; 
                    RaisePropertyChanged("AccountName");
                }
            }
        }

        /// <summary>
        /// Reads and writes the field marked obsolete above, so any use of it still goes through
        /// that field.
        /// </summary>
        public bool AccountTypeDemo
        {
            get { return _accountTypeDemo; }
            set
            {
                if (_accountTypeDemo != value)
                {
                    _accountTypeDemo = value;
                    RaisePropertyChanged("AccountTypeDemo");
                }
            }
        }

        /// <summary>
        /// The getter always returns null and the setter discards its value, so nothing about a
        /// session is kept here.
        /// </summary>
        public string JSessionId
        {
            get { return null; }
            set { }
        }

        public DashboardModel()
        {
        }

    }
}
