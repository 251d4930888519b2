/*
 * Wraps a positional string array describing an account: slot 0 is the account, slot 1 the account
 * ID, slot 2 a "Y" dated flag, slot 4 the site type, and slots 5 and 6 the decision-maker fields.
 * Each getter checks the array length before indexing and falls back to null, false or an empty
 * string when the array is too short. Equality compares Account, AccountID and SiteType ignoring
 * case, while ordering uses Account alone. The funding restrictions and WebsiteId values are held
 * outside the array and take no part in equality, hashing or ordering.
 */
using System;

using CALRIRIX.Business;

using CALRIRIX.Business.AccountManagement;

namespace CALRIRIX.Business
{
    [Serializable]
    public class AccountDefinition : IAllocationIdentifier, IComparable
    {
        /// <summary>
        /// Protected so that MasterAccountDefinition can address the site-type slot when it builds
        /// copies.
        /// </summary>
        protected const int SiteTypeIndex = 4;
        /// <summary>
        /// Internal so that MasterAccountDefinition can clone and rewrite it; a null array makes
        /// every array-backed getter throw.
        /// </summary>
        internal string[] _accountDetails = null;
        private string _accountFundingRestrictions;

        public AccountDefinition(string[] accountDetails)
        {
            // The caller's array is kept by reference, so later changes to it show through every
            // getter.
            _accountDetails = accountDetails;
        }

        /// <summary>
        /// Only slot 0 is filled, so AccountID is null, Dated is false and SiteType is an empty
        /// string.
        /// </summary>
        public AccountDefinition(string accountDetails) : this(new string[] { accountDetails })
        { }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            AccountDefinition a = (AccountDefinition)obj;

            // When this Account is null, the result depends only on whether the other Account is
            // also null; the same short-circuit applies to AccountID and SiteType in turn.
            if (Account == null)
            {
                return a.Account == null;
            }
            else if (AccountID == null)
            {
                return a.AccountID == null;
            }
            else if (SiteType == null)
            {
                return a.SiteType == null;
            }
            else
            {
                return
                    (String.Compare(Account, a.Account, true) == 0) &&
                    (String.Compare(AccountID, a.AccountID, true)) == 0 &&
                    (String.Compare(SiteType, a.SiteType, true)) == 0;
            }
        }

        public override int GetHashCode()
        {
            // Hashes only Account and AccountID, which both take part in equality; with either
            // missing it falls back to a constant.
            return Account != null && AccountID != null ? StringComparer.CurrentCultureIgnoreCase.GetHashCode(Account) * 17 + StringComparer.CurrentCultureIgnoreCase.GetHashCode(AccountID)
                                                        : 0;
        }

        /// <summary>
        /// Compares Account case-sensitively under the current culture; any argument that is not an
        /// AccountDefinition, null included, sorts as -1.
        /// </summary>
        public int CompareTo(object acc2)
        {
            AccountDefinition a = acc2 as AccountDefinition;
            if (a != null)
                return String.Compare(Account, a.Account);
            else
                return -1;
        }

        public static bool IsAccountIDValid(string accID)
        {
            // accountId should be 5 or 6 chars length, first char must be from a-z or A-Z, the rest chars from a-z,A-Z or 0-9.
            System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"^[a-zA-Z][a-zA-Z0-9]{4,5}$");
            // For example "A1234" and "ab12cd" pass, while "1ABCD" (digit first) and "A123" (four
            // chars) fail; a null argument makes Match throw.
            bool isValid = r.Match(accID).Success;
            return isValid;
        }

        public string Account
        {
            get
            {
                if (_accountDetails.Length > 0)
                    return _accountDetails[0];
                else
                    return null;
            }
        }

        /// <summary>
        ///  Returns the Account ID.
        /// </summary>
        public string Description
        {
            get { return this.AccountID; }
        }

        public string AccountID
        {
            get
            {
                if (_accountDetails.Length > 1)
                    return _accountDetails[1];
                else
                    return null;
            }
        }

        /// <summary>
        /// Only an exact, case-sensitive "Y" in slot 2 counts as dated.
        /// </summary>
        public bool Dated
        {
            get
            {
                if (_accountDetails.Length > 2)
                    return ("Y" == _accountDetails[2]);
                else
                    return false;
            }
        }

        /// <summary>
        /// Uses ordinal string equality against the physical-site abbreviation, so a difference in
        /// case gives false.
        /// </summary>
        public bool IsPhysicalAccount
        {
            get
            {
                if (_accountDetails.Length > SiteTypeIndex)
                    return _accountDetails[SiteTypeIndex] == AccountSiteType.SiteTypePhysicalAbr;
                else
                    return false;
            }
        }

        public string SiteType
        {
            get
            {
                if (_accountDetails.Length > SiteTypeIndex)
                    return _accountDetails[SiteTypeIndex];
                else
                    return string.Empty;
            }
        }

        public string WebsiteId { get; set; }

        public string PoaDecisionMaker
        {
            get
            {
                if (_accountDetails.Length > 5)
                    return _accountDetails[5];
                else
                    return null;
            }
        }

        public string PoaDecisionMakerAccount
        {
            get
            {
                if (_accountDetails.Length > 6)
                    return _accountDetails[6];
                else
                    return null;
            }
        }

        public string SiteTypeFullText
        {
            // Gives null when the array is too short to hold slot 4.
            get { return _accountDetails.Length > SiteTypeIndex ? AccountSiteType.GetSiteTypeFullText(_accountDetails[SiteTypeIndex]) : null; }
        }

        public string AccountFundingRestrictions
        {
            set { _accountFundingRestrictions = value; }
            get { return _accountFundingRestrictions; }
        }
    }
}
