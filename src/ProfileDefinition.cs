/*
 * Holds a named allocation profile that maps accounts to sizes, which Mode reads either as
 * relative weights or as percentages. Verify classifies the profile from the sum of its sizes.
 * ToFixMessage turns the profile into a repeating FIX group of Account and AllocPercent entries,
 * scaling weights to percentages first. The map property hands out a fresh sorted copy, which
 * ToFixMessage, HasAccount, CumulativeQuantity and the copy constructor iterate over. SetAccount
 * and IsAccount lock the inner dictionary. Site type falls back to the CFD abbreviation when it is
 * empty.
 */
using System;
using System.Collections.Generic;
using CALRIRIX.Business.AccountManagement;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Extension;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business
{
    public class ProfileDefinition : IAllocationIdentifier
    {
        public const string QUICK_PROFILE_NAME = "Quick Profile";
        
        public enum ProfileStatus { IncorrectProfileAllocation, ProfileOK, ProfileTemplate };

        private string _strName;
        
        /// <summary>
        /// Default size for the single-account constructor, and the exact size IsAccount requires,
        /// so a profile built from one account counts as that account.
        /// </summary>
        private const int MaxProfileValue = 100;

        /// <summary>
        /// Entries are ordered by AccountDefinition's default comparer, so iteration and the FIX
        /// group follow that order; each account appears at most once.
        /// </summary>
        private SortedDictionary<AccountDefinition, double> _mapProfiles = new SortedDictionary<AccountDefinition, double>();
        
        private string _siteType;

        /// <summary>
        /// New profiles start in Weight mode, and Reset puts them back in it.
        /// </summary>
        private ProfileMode _profileMode = ProfileMode.Weight;

        /// <summary>
        /// Leaves _siteType null until the SiteType getter fills in the default.
        /// </summary>
        public ProfileDefinition(string name) { _strName = name; }
        public ProfileDefinition(string name, string siteType)
        {
            _strName = name;
            _siteType = string.IsNullOrEmpty(siteType) ? AccountSiteType.SiteTypeCfdAbr : siteType;
        }

        /// <summary>
        /// Starts with the account at size 100, for example {acc: 100}, so IsAccount(acc) is true
        /// for it.
        /// </summary>
        public ProfileDefinition(string name, AccountDefinition acc)
        {
            if (acc != null)
            {
                _mapProfiles.Add(acc, MaxProfileValue);
                _strName = name;
            }
        }

        public ProfileDefinition(string name, AccountDefinition acc, double value)
        {
            if (acc != null)
            {
                _mapProfiles.Add(acc, value);
                _strName = name;
            }
        }

        /// <summary>
        /// Copies the name and the entries through the map snapshot; Mode, site type and WebsiteId
        /// keep their defaults (Weight, null, null) and are not copied.
        /// </summary>
        public ProfileDefinition(ProfileDefinition profile)
        {
            _strName = profile.Account;

            foreach (var item in profile.map)
            {
                _mapProfiles.Add(item.Key, item.Value);
            }
        }

        public ProfileDefinition() { }

        public string Account
        {
            get => _strName;

            set { _strName = value; }
        }

        /// <summary>
        /// Drops every entry and the mode, but keeps the name, site type and WebsiteId.
        /// </summary>
        public void Reset()
        {
            _mapProfiles = new SortedDictionary<AccountDefinition, double>();
            _profileMode = ProfileMode.Weight;
        }

        public IDictionary<AccountDefinition, double> map
        {
            // Each read builds a new copy, so callers can iterate or change it without touching
            // the profile or holding its lock.
            get => new SortedDictionary<AccountDefinition, double>(_mapProfiles);
        }

        /// <summary>
        /// Inserts the account or overwrites its size; a repeated account replaces the earlier
        /// size, and the result is true in every case.
        /// </summary>
        public bool SetAccount(AccountDefinition accountDefinition, double size)
        {
            lock (_mapProfiles)
            {
                if (_mapProfiles.ContainsKey(accountDefinition))
                {
                    _mapProfiles[accountDefinition] = size;
                }
                else
                {
                    _mapProfiles.Add(accountDefinition, size);
                }
            }
            return true;
        }
        /// <summary>
        /// Sums every size as decimal to avoid double rounding drift. With an empty or all-zero map
        /// the result is ProfileTemplate. In Weight mode any nonzero sum is ProfileOK. In Percent
        /// mode, sizes 50 and 50 give 100 and ProfileOK, while 60 and 30 give 90 and
        /// IncorrectProfileAllocation.
        /// </summary>
        public ProfileStatus Verify
        {
            get
            {
                ProfileStatus myStatus;
                var profilesSum = 0.0;
                var totalValue = 0m;
                foreach (var size in _mapProfiles.Values) { totalValue += size.ToDecimal(); }
                profilesSum = (double)totalValue;
                if (MathsHelper.DoublesEqual(profilesSum, 0.0))
                {
                    myStatus = ProfileStatus.ProfileTemplate;
                }
                else if (Mode == ProfileMode.Weight)
                {
                    myStatus = ProfileStatus.ProfileOK;
                }
                else
                {
                    if (MathsHelper.DoublesEqual(profilesSum, 100.0)) myStatus = ProfileStatus.ProfileOK;
                    else myStatus = ProfileStatus.IncorrectProfileAllocation;
                }
                return myStatus;
            }
        }

        public string PersistProfileData
        {
            get { throw new Exception("Not implemented : Write Me!"); }
            set { }
        }

        // call this method on Supporting allocation profile
        public FixEntry ToFixMessage(FixTag RepeatTag)
        {
            FixComplexEntry ce = new FixComplexEntry(RepeatTag);
            var myMap = map;
            // Percent mode sends each stored size unchanged as the account's AllocPercent.
            if (Mode == ProfileMode.Percent)
            {
                foreach (KeyValuePair<AccountDefinition, double> kvp in myMap)
                {
                    FixSimpleEntrySortedDictionary ret = new FixSimpleEntrySortedDictionary();
                    ret.Set(FixTag.Account, kvp.Key.Account);
                    ret.Set(FixTag.AllocPercent, kvp.Value.ToString());
                    ce.Add(ret);
                }
            }
            else
            {// mode is weight
                // Weights are scaled to percentages of their total; for example weights 1 and 3
                // total 4 and are sent as 25 and 75.
                double myTotal = 0;
                foreach (KeyValuePair<AccountDefinition, double> kvp1 in myMap)
                {
                    myTotal += kvp1.Value;
                }
                foreach (KeyValuePair<AccountDefinition, double> kvp2 in myMap)
                {
                    var dbl = (100 * kvp2.Value) / myTotal;
                    FixSimpleEntrySortedDictionary ret = new FixSimpleEntrySortedDictionary();
                    ret.Set(FixTag.Account, kvp2.Key.Account);
                    ret.Set(FixTag.AllocPercent, dbl.ToString());
                    ce.Add(ret);
                }
            }
            return ce;
        }

        //If the mapped profile has only an account!!
        public bool IsAccount(AccountDefinition Acc)
        {
            // True only when the profile holds exactly one entry, that entry is Acc, and its size
            // equals exactly 100. For example {A:100} is true, while {A:50} and {A:100, B:0} are
            // false.
            if (Acc != null)
            {
                lock (_mapProfiles)
                {
                    if (_mapProfiles.Count == 1)
                    {
                        var myTemp = 0.0;
                        if (_mapProfiles.TryGetValue(Acc, out myTemp) && myTemp == MaxProfileValue) { return true; }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Matches by account string with an ordinal comparison over a snapshot, unlike IsAccount,
        /// which matches the AccountDefinition key and its size.
        /// </summary>
        public bool HasAccount(string account)
        {
            foreach (var ad in map.Keys)
            {
                if (ad.Account == account) return true;
            }

            return false;
        }

        public ProfileMode Mode
        {
            get => _profileMode;

            set { _profileMode = value; }
        }

        /// <summary>
        /// Sums sizes as decimal over a snapshot, whatever the Mode; for example weights 1 and 3
        /// give 4, not 100.
        /// </summary>
        public decimal CumulativeQuantity
        {
            get
            {
                var result = 0m;
                var myMap = map;
                foreach (var kvp in myMap)
                {
                    result += kvp.Value.ToDecimal();
                }
                return result;
            }
        }
        
        public string WebsiteId { get; set; }
        
        /// <summary>
        /// The getter writes the default back into the field. SiteTypeFullText and
        /// IsPhysicalProfile read the field directly, so they only see that default after SiteType
        /// has been read or set.
        /// </summary>
        public string SiteType
        {
            get
            {
                if (!string.IsNullOrEmpty(_siteType)) return _siteType;
                else
                {
                    _siteType = AccountSiteType.SiteTypeCfdAbr;
                    return _siteType;
                }
            }
            set => _siteType = string.IsNullOrEmpty(value) ? AccountSiteType.SiteTypeCfdAbr : value;
        }
        public string SiteTypeFullText => AccountSiteType.GetSiteTypeFullText(_siteType);
        public bool IsPhysicalProfile
        {
            get
            {
                // A profile with no site type stored is not physical.
                if (!string.IsNullOrEmpty(_siteType)) return _siteType == AccountSiteType.SiteTypePhysicalAbr;
                return false;
            }
        }
    }
}
