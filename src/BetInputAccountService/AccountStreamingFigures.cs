/*
 * Keeps an account's streaming balance figures as display strings under fixed key names. Update
 * fills them field by field, and Balances reads them back as a copy. Both take the same lock, so a
 * reader never sees an update half applied.
 */
using System;
using System.Collections.Generic;
using CALRIRIX.GeneralFunctionLibrary.Fid;

namespace CALRIRIX.Business.BetInputAccountService
{
    public sealed class AccountStreamingFigures : ICloneable
    {
        private const string AccountZero = "0.00";
        private string _account;

        private readonly Dictionary<string, string> _balances;

        private readonly Object _balancesLock = new Object();

        public AccountStreamingFigures()
        {
            _balances = new Dictionary<string, string>();
        }
        
        internal Boolean Update(FidTag field, string value)
        {
            lock (_balancesLock)
            {
                switch (field)
                {
                    case FidTag.FUNDS:
                        // Null or empty values are stored as "0.00", so a key exists with a zero
                        // display value once its field has been seen.
                        _balances["Funds"] = !string.IsNullOrEmpty(value) ? value : AccountZero;

                        return true;
                    case FidTag.DEPOSIT:
                        _balances["Deposit"] = !string.IsNullOrEmpty(value) ? value : AccountZero;

                        return true;
                    case FidTag.EQUITY:
                        _balances["Equity"] = !string.IsNullOrEmpty(value) ? value : AccountZero;

                        return true;
                    case FidTag.PROFIT_AND_LOSS:
                        _balances["ProfitLoss"] = !string.IsNullOrEmpty(value) ? value : AccountZero;
                        return true;
                    case FidTag.EQUITY_USED_PERCENTAGE:
                        // Only the equity-used figure gets a " %" suffix: "12.5" becomes "12.5 %",
                        // and an empty value becomes "0.00 %".
                        _balances["EquityUsed"] = !string.IsNullOrEmpty(value) ? value + " %" : "0.00 %";
                        return true;
                    case FidTag.CAN_WITHDRAW:
                        _balances["CanWithdraw"] = !string.IsNullOrEmpty(value) ? value : AccountZero;
                        return true;
                    // Fields this class does not track return false and leave the balances
                    // untouched.
                    default: return false;
                }
            }
        }

        public string Account
        {
            get { return _account; }
            set { _account = value; }
        }

        public Dictionary<string, string> Balances
        {
            // Returns a snapshot copy taken under the lock that Update takes.
            get
            {
                lock (_balancesLock)
                {
                    return new Dictionary<string, string>(_balances);
                }
            }
        }

        public object Clone()
        {
            // MemberwiseClone is shallow, so the clone shares the same balances dictionary and
            // lock, and an update through either object shows in both.
            return MemberwiseClone();
        }
    }
}
