/*
 * Keeps the logged-on user's master account, sub-accounts and tradeable exchange suffixes, built
 * from a sub-account download. ProcessObjects reacts to user updates that carry the account tag:
 * while logged on it asks the requester for the accounts, and once logged off it clears them. When
 * the download completes, OnSubAccountsDownloaded parses every record and SetAccounts swaps all
 * three collections in under one lock. Readers therefore see either the old set or the new one,
 * never a mix, and they take the same lock and get copies of the sub-account list.
 */
using System;
using System.Collections.Generic;
using CALRIRIX.Business.AccountManagement;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business
{
    /// <summary>
    /// The logged-on user's accounts. When a logon update brings the master account, the accounts
    /// are downloaded through the sub-account requester. Each record is an AccountDefinition's
    /// details separated by '|', followed by the suffixes of the exchanges the account trades,
    /// separated by ','; the record of the master account gives MasterAccount.
    /// </summary>
    public class AccountManager : UserManager, IBusinessAccountManager
    {
        /// <summary>
        /// The exchange list is the eighth field of a record. A record A|b|c|d|e|f|g|L,,N adds L
        /// and N, with the empty entry dropped, while a record with only seven fields adds none.
        /// </summary>
        private const int ExchangesIndex = 7;

        /// <summary>
        /// Guards the three account fields below, which SetAccounts replaces together and the
        /// public members read.
        /// </summary>
        private readonly object _accountsLock = new object();
        private readonly ISubAccountRequester _subAccountRequester;
        private MasterAccountDefinition _masterAccount;
        private List<AccountDefinition> _subAccounts = new List<AccountDefinition>();
        /// <summary>
        /// The set ignores case, so l and L count as the same exchange.
        /// </summary>
        private HashSet<string> _tradeableExchanges = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        protected AccountManager()
        {
            // The completion handler is attached before any request can be sent.
            _subAccountRequester = new SubAccountRequester(UserManagerServerName);
            _subAccountRequester.DownloadCompleteEvent += OnSubAccountsDownloaded;
            // Made after the logon, there is no logon update left to start the download.
            if (UserDefinition != null && UserDefinition.IsLoggedOn)
            {
                RequestSubAccounts();
            }
        }

        private class NestedAccountManager
        {
            /// <summary>
            /// A single instance is shared by every caller through Instance.
            /// </summary>
            internal static readonly AccountManager Instance = new AccountManager();
        }

        /// <summary>
        /// Using new hides the base class's Instance, so callers going through AccountManager get
        /// this subclass's singleton.
        /// </summary>
        public new static AccountManager Instance
        {
            get { return NestedAccountManager.Instance; }
        }

        protected override void ProcessObjects(IUpdate ud)
        {
            UserDefinitionUpdate update = ud as UserDefinitionUpdate;
            // Only user-definition updates that include the account tag matter; any other update
            // leaves the accounts as they are.
            if (update == null || !update.Contains(FixTag.Account))
            {
                return;
            }

            if (UserDefinition.IsLoggedOn)
            {
                RequestSubAccounts();
            }
            else
            {
                // Logged off: the accounts go with the user.
                SetAccounts(null, new List<AccountDefinition>(), new HashSet<string>());
            }
        }

        private void RequestSubAccounts()
        {
            string account = Account;
            // Without an account number there is nothing to request, so the call is skipped.
            if (string.IsNullOrEmpty(account))
            {
                return;
            }
            _subAccountRequester.RequestSubAccounts(UserName, System.Environment.MachineName, L2AssemblyVersion.Value, string.Empty, account);
        }

        private void OnSubAccountsDownloaded(object sender, EventArgs e)
        {
            string master = Account;
            MasterAccountDefinition masterAccount = null;
            var subAccounts = new List<AccountDefinition>();
            var exchanges = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // The downloaded text is split into records on CR and LF, with blank lines dropped.
            string[] records = _subAccountRequester.SubAccounts.ToString().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string record in records)
            {
                string[] details = record.Split('|');
                if (details.Length > ExchangesIndex)
                {
                    exchanges.UnionWith(details[ExchangesIndex].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                }

                // The record whose first field matches the logon account, ignoring case, becomes
                // the master account. If several records match, the last one wins; if none
                // matches, MasterAccount becomes null.
                if (string.Equals(details[0], master, StringComparison.OrdinalIgnoreCase))
                {
                    masterAccount = new MasterAccountDefinition(details);
                }
                else
                {
                    subAccounts.Add(new AccountDefinition(details));
                }
            }
            // Sub-accounts are sorted by AccountDefinition's own ordering before being published.
            subAccounts.Sort();
            SetAccounts(masterAccount, subAccounts, exchanges);
        }

        private void SetAccounts(MasterAccountDefinition masterAccount, List<AccountDefinition> subAccounts, HashSet<string> exchanges)
        {
            lock (_accountsLock)
            {
                _masterAccount = masterAccount;
                _subAccounts = subAccounts;
                _tradeableExchanges = exchanges;
            }
        }

        public string Account
        {
            get { return AccountStatic; }
        }

        /// <summary>
        /// The client order ID prefix the logon gave this session.
        /// </summary>
        public string ClientOrderPrefix
        {
            get { return UserDefinition == null ? null : UserDefinition.GetField(FixTag.ClOrdID); }
        }

        public MasterAccountDefinition MasterAccount
        {
            get { lock (_accountsLock) return _masterAccount; }
        }

        public List<AccountDefinition> SubAccounts
        {
            // A copy is returned, so callers can iterate or change it without holding the lock.
            // The Physical, CFD and Has members all build on these copies.
            get { lock (_accountsLock) return new List<AccountDefinition>(_subAccounts); }
        }

        public List<AccountDefinition> PhysicalSubAccounts
        {
            get { return SubAccounts.FindAll(a => a.IsPhysicalAccount); }
        }

        public List<AccountDefinition> CFDSubAccounts
        {
            get { return SubAccounts.FindAll(a => a.SiteType == AccountSiteType.SiteTypeCfdAbr); }
        }

        public bool HasSubAccounts
        {
            get { return SubAccounts.Count > 0; }
        }

        public bool HasPhysicalSubAccounts
        {
            get { return PhysicalSubAccounts.Count > 0; }
        }

        public bool HasCFDSubAccounts
        {
            get { return CFDSubAccounts.Count > 0; }
        }

        public bool HasAccount(string strAccountID)
        {
            return GetAccount(strAccountID) != null;
        }

        public AccountDefinition GetAccount(string strAccountID)
        {
            lock (_accountsLock)
            {
                // The master account is checked first and then the sub-accounts, both ignoring
                // case; null is returned when neither matches.
                if (_masterAccount != null && string.Equals(_masterAccount.Account, strAccountID, StringComparison.OrdinalIgnoreCase))
                {
                    return _masterAccount;
                }
                return _subAccounts.Find(a => string.Equals(a.Account, strAccountID, StringComparison.OrdinalIgnoreCase));
            }
        }

        public bool IsExchangeTradeable(string symbolSfx)
        {
            lock (_accountsLock)
            {
                // A null suffix is never tradeable, and after log-off the set is empty, so every
                // suffix is then false.
                return symbolSfx != null && _tradeableExchanges.Contains(symbolSfx);
            }
        }

        /// <summary>
        /// The user's own definition of the account, or a plain one for an account not among them.
        /// </summary>
        public AccountDefinition GetAccountDefinition(IAccountDetails accountDetails)
        {
            if (accountDetails == null)
            {
                return null;
            }
            // An account the user does not hold still gets a plain definition built from its id,
            // so null is returned only for null details.
            return GetAccount(accountDetails.Account) ?? new AccountDefinition(accountDetails.Account);
        }

        public override void Dispose()
        {
            // The download handler is detached before the requester is disposed, and the base
            // class's cleanup runs last.
            _subAccountRequester.DownloadCompleteEvent -= OnSubAccountsDownloaded;
            _subAccountRequester.Dispose();
            base.Dispose();
        }
    }
}
