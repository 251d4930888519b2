/*
 * Holds one account's details, filled by reading an account-details XML string once and keeping
 * each element's "val" (or "ID", "name", "reason") attribute as a raw string. The parsing
 * constructor stores the currency mapping factory and then calls Parse. Parse registers one
 * handler per element name on an XmlParser and runs it. Nested blocks such as Credit,
 * ProfitAndLoss, account lists and restriction lists are read by code that moves the shared reader
 * on to their own closing tag. Money getters turn the raw strings into display text with a mapped
 * currency symbol in front, date getters re-render dates, and the IsXxxPositive checks parse the
 * same raw strings. For most elements that have an I18N twin, the twin's decoded value wins over
 * the plain one, whatever order they come in.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using CALRIRIX.Business.BetInputAccountService;

#endregion Using Directives

namespace CALRIRIX.Business.AccountManagement
{
    /// <summary>
    /// Encapsulates the account details parsed from the account details XML.
    /// </summary>
    public class AccountDetails : IAccountDetails, IEquatable<IAccountDetails>
    {
        #region Member Variables
        /// <summary>
        /// Used only by the Currency setter to map the incoming currency code. The parsing
        /// constructor assigns it before any XML is read; the default constructor leaves it unset.
        /// </summary>
        private ICurrencyMappingFactory _currencyMappingFactory;

        /// <summary>
        /// Outcome of IsNumericStringPositive. NotSet is only the starting value and every path
        /// through that method replaces it. Callers treat every result except IsPositive,
        /// ParseError included, as false.
        /// </summary>
        private enum IsPositiveResult
        {
            NotSet,
            IsPositive,
            IsNotPositive,
            ParseError
        }
        private bool isEmptyAccount;    // true if default constructor was called
        private string _limitedRiskGainOrLoss;
        private string _introducer;
        private string _poaDecisionMaker;
        private string _account;
        private string _name;
        private string _accountType;
        private string _accExec;
        private string _availableFunds;
        private string _availableToWithdraw;
        private string _cash;
        private string _cashRequiredAfter;
        private string _cashRequiredBefore;
        private string _cOMStatus;
        private string _creditLimit;
        private string _telDay;
        private string _email;
        private string _telEve;
        private string _telMob;
        private string _limitedRiskDeposit;
        private string _nonGuaranteedRiskDepositRequired;
        private string _nonGuaranteedRiskGainOrLoss;
        private string _otherDepositRequired;
        private string _otherGainOrLoss;
        private string _owedDepositLimit;
        private string _totalAmountDue;
        private string _totalDepositRequired;
        private string _totalDepositLimit;
        private string _totalGainOrLoss;
        private string _totalSurplusDeficit;
        private string _waivedDepositLimit;
        private string _dateOfBirth;
        private string _uOD;
        private string _cashInTransit;
        private string _currency;
        private string _websiteID;
        private string _blackSection;
        private string _clientTradingRestrictionsSection;
        private string _accountTradingRestrictionsSection;
        private string _redSection;
        private string _greenSection;
        private string _banner;
        private string _activatedDate;
        private string _firstBetDate;
        private string _lastBetDate;
        private string _liquidationLevel;
        private string _realisedPNL;
        private string _siteType;
        private string _dealingRuleGroup;
        private string _mtdExpectation;
        private string _lifeExpectation;
        private string _mtdCommission;
        private string _lifeCommission;
        private string _unsettledCreditCash;
        private string _unsettledDebitCash;
        private string _linkedCollateralAccount;
        /// <summary>
        /// Three states: null while no IsBroker element with a val attribute has been seen, true
        /// only for "Y" in any case, false for any other text.
        /// </summary>
        private bool? _isBroker;
        private string _alias;
        private bool _isMetaTraderAccount;
        /// <summary>
        /// The three account lists start empty rather than null, so the Has... properties can test
        /// Count without a null check. PopulateAccounts appends to them, so a repeated list element
        /// adds to what is already there.
        /// </summary>
        private List<string> _subAccounts = new List<string>();
        private List<string> _linkedAccounts = new List<string>();
        private List<string> _masterLinkedAccounts = new List<string>();
        /// <summary>
        /// Stays null until a CorporateActionTypes element is parsed or a caller assigns it.
        /// </summary>
        private IEnumerable<string> _corporateActions;
        /// <summary>
        /// Filled from the children of Address or AddressI18N. The Address getter hands out this
        /// same instance.
        /// </summary>
        private ClientAddress _address = new ClientAddress();
        /// <summary>
        /// Starts as an empty string and only ever holds "DOM", "INT" or an empty string, because
        /// the setter maps every other input to empty.
        /// </summary>
        private string _accountFundingRestrictions = String.Empty;
        private List<string> _exchanges = new List<string>();
        /// <summary>
        /// Leaves every field at its default and the currency factory unset. IsEmptyAccount reports
        /// true only for instances built here, because Parse clears the flag.
        /// </summary>
        public AccountDetails()
        {
            isEmptyAccount = true;
        }
        #endregion Member Variables

        #region Public Properties

        public bool IsEmptyAccount
        {
            get 
            {
                return isEmptyAccount;
            }
        }

        /// <summary>
        /// The getter formats on every read and the setter stores text unchanged. Writing back a
        /// value read from this getter, such as "$1,234.50", fails the numeric parse and comes out
        /// as "$$1,234.50".
        /// </summary>
        public string LimitedRiskGainOrLoss
        {
            get
            {
                return FormattedCashAmount(_limitedRiskGainOrLoss);
            }
            set
            {
                _limitedRiskGainOrLoss = value;
            }
        }
        public string Introducer
        {
            get { return _introducer; }
            set { _introducer = value; }
        }

        public string PoaDecisionMaker
        {
            get { return _poaDecisionMaker; }
            set { _poaDecisionMaker = value; }
        }

        /// <summary>
        /// Returns the parsed ID in upper case, for example "ab123" becomes "AB123", or an empty
        /// string when no Account element set it. Equals and SubAccounts compare against this
        /// upper-cased form.
        /// </summary>
        public string Account
        {
            get
            {
                if (string.IsNullOrEmpty(_account))
                    return string.Empty;
                else
                    return _account.ToUpper();
            }
        }

        /// <summary>
        /// No setter: the value comes only from the Name or NameI18N handlers in Parse.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
        }

        public string AccountType
        {
            get
            {
                return _accountType;
            }
        }

        /// <summary>
        /// Returns the live ClientAddress, so changes made through it alter this object.
        /// </summary>
        public ClientAddress Address {
            get { return _address; }
        }

        public string AccExec {
            get { return _accExec; }
            set { _accExec = value; }
        }

        public string AvailableFunds {
            get {
                return FormattedCashAmount(_availableFunds);
            }
            set { _availableFunds = value; }
        }

        /// <summary>
        /// Reads and writes the same field as AvailableFunds, returning the raw string without the
        /// currency prefix or number formatting. The field is filled from the Credit element's
        /// AvailableBalance child.
        /// </summary>
        public string AvailableFundsPure {
            get { return _availableFunds; }
            set { _availableFunds = value; }
        }

        public string AvailableToWithdraw {
            get {
                return FormattedCashAmount(_availableToWithdraw);
            }
            set { _availableToWithdraw = value; }
        }

        public string Cash {
            get {
                return FormattedCashAmount(_cash);
            }
            set { _cash = value; }
        }

        public string CashRequiredAfter {
            get {
                return FormattedCashAmount(_cashRequiredAfter);
            }
            set { _cashRequiredAfter = value; }
        }

        public string CashRequiredBefore {
            get {
                return FormattedCashAmount(_cashRequiredBefore);
            }
            set { _cashRequiredBefore = value; }
        }

        public string COMStatus {
            get { return _cOMStatus; }
            set { _cOMStatus = value; }
        }

        /// <summary>
        /// Backed by the Credit child named CreditLimitOrMarginCallTrigger, not by an element
        /// called CreditLimit.
        /// </summary>
        public string CreditLimit {
            get {
                return FormattedCashAmount(_creditLimit);
            }
            set { _creditLimit = value; }
        }

        public string TelDay {
            get { return _telDay; }
            set { _telDay = value; }
        }

        public string Email {
            get { return _email; }
            set { _email = value; }
        }

        public string TelEve {
            get { return _telEve; }
            set { _telEve = value; }
        }

        public string TelMob {
            get { return _telMob; }
            set { _telMob = value; }
        }

        /// <summary>
        /// No setter: the value comes only from LimitedRiskDepositRequired inside Credit.
        /// </summary>
        public string LimitedRiskDeposit {
            get {
                return FormattedCashAmount(_limitedRiskDeposit);
            }
        }

        public string NonGuaranteedRiskDepositRequired {
            get {
                return FormattedCashAmount(_nonGuaranteedRiskDepositRequired);
            }
            set { _nonGuaranteedRiskDepositRequired = value; }
        }

        public string NonGuaranteedRiskGainOrLoss {
            get {
                return FormattedCashAmount(_nonGuaranteedRiskGainOrLoss);
            }
            set { _nonGuaranteedRiskGainOrLoss = value; }
        }

        public string OtherDepositRequired {
            get {
                return FormattedCashAmount(_otherDepositRequired);
            }
            set { _otherDepositRequired = value; }
        }

        public string OtherGainOrLoss {
            get {
                return FormattedCashAmount(_otherGainOrLoss);
            }
            set { _otherGainOrLoss = value; }
        }

        public string OwedDepositLimit {
            get {
                return FormattedCashAmount(_owedDepositLimit);
            }
            set { _owedDepositLimit = value; }
        }

        public string TotalAmountDue {
            get {
                return FormattedCashAmount(_totalAmountDue);
            }
            set { _totalAmountDue = value; }
        }

        public string TotalDepositRequired {
            get {
                return FormattedCashAmount(_totalDepositRequired);
            }
            set { _totalDepositRequired = value; }
        }

        /// <summary>
        /// Shares its field with TotalDepositRequired, so setting either one changes both. This
        /// getter returns the text unformatted.
        /// </summary>
        public string TotalDepositRequiredPure {
            get { return _totalDepositRequired; }
            set { _totalDepositRequired = value; }
        }

        public string TotalDepositLimit {
            get {
                return FormattedCashAmount(_totalDepositLimit);
            }
            set { _totalDepositLimit = value; }
        }

        /* Same as TotalDepositLimit, without the currency formatting. */
        public string TotalDepositLimitPure {
            get { return _totalDepositLimit; }
            set { _totalDepositLimit = value; }
        }

        public string TotalGainOrLoss {
            get {
                return FormattedCashAmount(_totalGainOrLoss);
            }
            set { _totalGainOrLoss = value; }
        }

        public string TotalSurplusDeficit {
            get {
                return FormattedCashAmount(_totalSurplusDeficit);
            }
            set { _totalSurplusDeficit = value; }
        }

        /// <summary>
        /// Shares its field with TotalSurplusDeficit and returns the raw text.
        /// </summary>
        public string TotalSurplusDeficitPure {
            get { return _totalSurplusDeficit; }
            set { _totalSurplusDeficit = value; }
        }

        public string WaivedDepositLimit {
            get {
                return FormattedCashAmount(_waivedDepositLimit);
            }
            set { _waivedDepositLimit = value; }
        }

        /// <summary>
        /// Re-rendered through FormattedDate on every read. The setter and the DOB handler both
        /// keep the raw text.
        /// </summary>
        public string DateOfBirth {
            get { 
                return FormattedDate(_dateOfBirth); 
            }
            set { _dateOfBirth = value; }
        }

        /// <summary>
        /// Backed by the Credit child named TotalWoDepositRequired.
        /// </summary>
        public string UOD {
            get {
                return FormattedCashAmount(_uOD);
            }
            set { _uOD = value; }
        }

        public string CashInTransit {
            get {
                return FormattedCashAmount(_cashInTransit);
            }
            set { _cashInTransit = value; }
        }

        /// <summary>
        /// The setter passes the incoming code through the mapping factory, so the stored and
        /// returned value is the mapped symbol. FormattedCashAmount puts that symbol in front of
        /// every money string.
        /// </summary>
        public string Currency {
            get { return _currency; }
            set { _currency = _currencyMappingFactory.GetRealWorldCurrencySymbol(value); }
        }

        public string WebSiteID {
            get { return _websiteID; }
            set { _websiteID = value; }
        }

        /// <summary>
        /// Tests the raw parsed list, so it is false with no SubAccounts element. In that case
        /// SubAccounts still returns a one-item list holding the account itself.
        /// </summary>
        public bool HasSubAccounts
        {
            get { return _subAccounts.Count > 0; }
        }

        /// <summary>
        /// Classifies a raw amount with Double.TryParse under the current culture. "12.5" gives
        /// IsPositive and "0" or "-3" give IsNotPositive. Null, empty or non-numeric text gives
        /// ParseError and writes an info log line containing the text.
        /// </summary>
        private IsPositiveResult IsNumericStringPositive(string valIn)
        {
            var result = IsPositiveResult.NotSet;

            double x;
            if (Double.TryParse(valIn, out x))
            {
                if (x <= 0)
                {
                    result = IsPositiveResult.IsNotPositive;
                }
                else
                {
                    result = IsPositiveResult.IsPositive;
                }
            }
            else
            {
                result = IsPositiveResult.ParseError;
                Logger.LogInfo("L2.Business.BetInputAccountService.AccountDetails - unable to parse amount: " + valIn);
            }
            return result;
        }

        /// <summary>
        /// True only when the raw total amount due parses to a number above zero. Missing or
        /// unparseable values give false, the same as zero or negative ones.
        /// </summary>
        public bool IsTotalAmountDuePositive
        {
            get
            {
                return IsNumericStringPositive(_totalAmountDue) == IsPositiveResult.IsPositive;
            }
        }

        /// <summary>
        /// Same rule as IsTotalAmountDuePositive, applied to the raw cash-required-before string.
        /// </summary>
        public bool IsCashReqBeforePositive
        {
            get
            {
                return IsNumericStringPositive(_cashRequiredBefore) == IsPositiveResult.IsPositive;
            }
        }

        /// <summary>
        /// Same rule, applied to the raw cash-required-after string.
        /// </summary>
        public bool IsCashReqAfterPositive
        {
            get
            {
                return IsNumericStringPositive(_cashRequiredAfter) == IsPositiveResult.IsPositive;
            }
        }

        /// <summary>
        /// Same rule, applied to the raw cash-in-transit string.
        /// </summary>
        public bool IsCashInTransitPositive
        {
            get
            {
                return IsNumericStringPositive(_cashInTransit) == IsPositiveResult.IsPositive;
            }
        }

        /// <summary>
        /// Null or empty input gives an empty string. Other text is parsed with DateTime.Parse
        /// under the current culture and written back with that culture's "d" short date pattern,
        /// so the layout changes with the thread culture. Text that DateTime.Parse cannot read
        /// raises FormatException from the getter.
        /// </summary>
        private string FormattedDate(string date)
        {
            if (string.IsNullOrEmpty(date))
            {
                return string.Empty;
            }
            else
            {
                return DateTime.Parse(date).ToString("d");
            }
        }

        /// <summary>
        /// Puts the Currency text first, then the amount. With Currency "$" under en-US: "1234.5"
        /// parses and "{0:N}" gives "1,234.50", so the result is "$1,234.50". "n/a" does not parse
        /// and is appended as is, giving "$n/a". Null gives just "$". A null Currency adds nothing
        /// in front.
        /// </summary>
        private string FormattedCashAmount(string theAmount)
        {
            string cashStr = this.Currency;
            double thevalue;
            if (Double.TryParse(theAmount, out thevalue))
            {
                string valStr = string.Format("{0:N}", thevalue);
                cashStr = cashStr + valStr;
            }
            else
            {
                cashStr = cashStr + theAmount;
            }
                
            return cashStr;
        }

        public bool HasLinkedAccount
        {
            get { return _linkedAccounts.Count > 0; }
        }

        public List<string> LinkedAccounts
        {
            get { return _linkedAccounts; }
        }

        public bool HasMasterLinkedAccount
        {
            get { return _masterLinkedAccounts.Count > 0; }
        }

        /// <summary>
        /// Returns only the first master linked account even when several were parsed, or an empty
        /// string when there are none.
        /// </summary>
        public string MasterLinkedAccount
        {
            get { return _masterLinkedAccounts.Count == 0 ? String.Empty : _masterLinkedAccounts[0]; }
        }

        public string BlackSection
        {
            get { return _blackSection; }
            set { _blackSection = value; }
        }

        public string ClientTradingRestrictionsSection
        {
            get { return _clientTradingRestrictionsSection; }
            set { _clientTradingRestrictionsSection = value; }
        }

        public string AccountTradingRestrictionsSection
        {
            get { return _accountTradingRestrictionsSection; }
            set { _accountTradingRestrictionsSection = value; }
        }

        public string RedSection
        {
            get { return _redSection; }
            set { _redSection = value; }
        }

        // Green notes
        public string GreenSection
        {
            get { return _greenSection; }
            set { _greenSection = value; }
        }

        public string Banner
        {
            get { return _banner; }
            set { _banner = value; }
        }

        public string ActivatedDate {
            get { return FormattedDate(_activatedDate); }
        }

        public string FirstBetDate {
            get { return FormattedDate(_firstBetDate); }
        }

        public string LastBetDate {
            get { return FormattedDate(_lastBetDate); }
        }

        public string LiquidationLevel {
            get {
                return FormattedCashAmount(_liquidationLevel);
            }
        }

        /// <summary>
        /// A missing or empty value is shown as zero: with Currency "$" and en-US, null reads
        /// "$0.00". A getter without this default, such as LiquidationLevel, reads just "$".
        /// </summary>
        public string RealisedPNL {
            get {
                return FormattedCashAmount(String.IsNullOrEmpty(_realisedPNL) ? "0.00" : _realisedPNL);
            }
        }

        public string SiteType {
            get { return _siteType; }
        }

        public string DealingRuleGroup
        {
            get { return _dealingRuleGroup; }
            set { _dealingRuleGroup = value; }
        }

        /// <summary>
        /// A substring test on the raw site type, so one site-type string can make more than one of
        /// IsBettingAccount, IsCFDAccount and IsPhysicalAccount true. A null site type makes all
        /// three false.
        /// </summary>
        public bool IsBettingAccount
        {
            get { return _siteType != null && _siteType.Contains(AccountSiteType.SiteTypeBettingAbr); }
        }

        public bool IsCFDAccount
        {
            get { return _siteType != null && _siteType.Contains(AccountSiteType.SiteTypeCfdAbr); }
        }

        public bool IsPhysicalAccount
        {
            get { return _siteType != null && _siteType.Contains(AccountSiteType.SiteTypePhysicalAbr); }
        }

        /// <summary>
        /// A whole-string comparison that ignores case, unlike the substring tests above. A null
        /// website ID gives false.
        /// </summary>
        public bool IsTALSANIAAccount
        {
            get { return _websiteID != null && (_websiteID.Equals(AccountSiteType.WebSiteTALSANIAAbr, StringComparison.OrdinalIgnoreCase)); }
        }

        /// <summary>
        /// Hands the raw site type, which may be null, to AccountSiteType.GetSiteTypeFullText.
        /// </summary>
        public string SiteTypeFullText
        {
            get { return AccountSiteType.GetSiteTypeFullText(_siteType);  }
        }

        /// <summary>
        /// This getter and the five after it use the same "0.00" substitute for a missing value as
        /// RealisedPNL before formatting.
        /// </summary>
        public string MTDExpectation {
            get {
                return FormattedCashAmount(String.IsNullOrEmpty(_mtdExpectation) ? "0.00" : _mtdExpectation);
            }
        }

        public string LifeExpectation {
            get {
                return FormattedCashAmount(String.IsNullOrEmpty(_lifeExpectation) ? "0.00" : _lifeExpectation);
            }
        }

        public string MTDCommission {
            get {
                return FormattedCashAmount(String.IsNullOrEmpty(_mtdCommission) ? "0.00" : _mtdCommission);
            }
        }

        public string LifeCommission {
            get {
                return FormattedCashAmount(String.IsNullOrEmpty(_lifeCommission) ? "0.00" : _lifeCommission);
            }
        }

        public string UnsettledCreditCash {
            get {
                return FormattedCashAmount(String.IsNullOrEmpty(_unsettledCreditCash) ? "0.00" : _unsettledCreditCash);
            }
        }

        public string UnsettledDebitCash {
            get {
                return FormattedCashAmount(String.IsNullOrEmpty(_unsettledDebitCash) ? "0.00" : _unsettledDebitCash);
            }
        }

        public string LinkedCollateralAccount {
            get { return _linkedCollateralAccount; }
        }

        public bool? IsBroker {
            get { return _isBroker; }
            set { _isBroker = value; }
        }

        public string Alias {
            get { return _alias; }
        }

        public bool IsMetaTraderAccount {
            get { return _isMetaTraderAccount; }
            set { _isMetaTraderAccount = value; }
        }

        public IEnumerable<string> CorporateActions {
            get { return _corporateActions; }
            set { _corporateActions = value; }
        }

        public string AccountFundingRestrictions
        {
            get { return _accountFundingRestrictions; }
            // The mapping is exact and case-sensitive. "DOMESTIC" stores "DOM" and "INTERNATIONAL"
            // stores "INT". Anything else, including null, lower case or the short codes
            // themselves, stores an empty string, so assigning the getter's own result back clears
            // it.
            set {
                switch (value)
                {
                    case "DOMESTIC":
                        _accountFundingRestrictions = "DOM";
                        break;
                    case "INTERNATIONAL":
                        _accountFundingRestrictions = "INT";
                        break;
                    default:
                        _accountFundingRestrictions = string.Empty;
                        break;
                }
            }
        }

        /// <summary>
        /// The getter returns the list instance itself and the setter replaces it.
        /// </summary>
        public List<string> Exchanges
        {
            get { return _exchanges; }
            set { _exchanges = value; }
        }
        
        public string NegativeBalanceProtection { get; set; }
        /// <summary>
        /// Holds the long text PopulateLabel picks for a one-letter code, empty for an unknown
        /// code, or null when no Label element had a val attribute.
        /// </summary>
        public string Label { get; set; }

        #endregion Public Properties
    
        #region KeyedByIntStringComparable
        public List<string> SubAccounts
        {
            // Return the list of sub-accounts for this client, with the master account always first.
            get 
            {
                // Works on a copy, so changing the returned list leaves the parsed list untouched.
                // Remove drops the first matching entry before the account is put at index 0. For
                // example, raw ["X2","AB1","X3"] with Account "AB1" gives ["AB1","X2","X3"], and
                // an empty raw list gives ["AB1"].
                List<string> subAccounts = new List<string>(_subAccounts);
                subAccounts.Remove(Account);
                subAccounts.Insert(0, Account);
                return subAccounts;
            }
        }

        public bool Equals(IAccountDetails other)
        {
            // Equality rests only on the upper-cased account ID. Two instances with different
            // balances but the same ID are equal, and IDs "ab1" and "AB1" compare equal.
            return Account == other.Account;
        }
        #endregion KeyedByIntStringComparable

        public AccountDetails(string detailsXML, ICurrencyMappingFactory currencyMappingFactory = null)
        {
            // Falls back to the shared CurrencyMappingFactory.Instance. It must be assigned before
            // Parse, because the Currency handler calls the setter that uses it.
            this._currencyMappingFactory = currencyMappingFactory ??  CurrencyMappingFactory.Instance;
            Parse(detailsXML);
        }


        #region Public Functions
        /// <summary>
        /// Parses the xml string into the appropriate member variables.
        /// </summary>
        /// <param name="detailsXML"></param>
        private void Parse(string detailsXML)
        {
            isEmptyAccount = false;     // if this throws exception, instance of this class should not be used.
            // WhitespaceHandling.None stops the reader from returning whitespace-only nodes.
            // Without it, the restriction and address loops below would treat the indentation
            // between children as extra entries. With XmlResolver set to null, external references
            // such as DTDs are not fetched.
            using (XmlTextReader reader = new XmlTextReader(new StringReader(detailsXML)))
            {
                reader.WhitespaceHandling = WhitespaceHandling.None;
                reader.XmlResolver = null;
                // Handlers are only registered here, by element name. Nothing is read from the
                // document until parser.Run at the end.
                XmlParser parser = new XmlParser(reader);

                // Goes through the property setter, so the val text is reduced to "DOM", "INT" or
                // empty.
                parser.RegisterNodeVisit(XmlNodeType.Element, "AccountFundingRestrictions",
                    delegate(XmlReader r) { AccountFundingRestrictions = r.GetAttribute("val"); });
                parser.RegisterNodeVisit(XmlNodeType.Element, "Introducer",
                    delegate(XmlReader r) { Introducer = r.GetAttribute("val"); });
                // Takes the ID attribute rather than val. The Account getter upper-cases it later.
                parser.RegisterNodeVisit(XmlNodeType.Element, "Account",
                    delegate(XmlReader r) { _account = r.GetAttribute("ID"); });
                // Plain Alias only fills an empty alias, while AliasI18N always overwrites, so the
                // decoded value wins in either order. Name, BlackNotes, RedNotes and GreenNotes
                // follow the same pattern.
                parser.RegisterNodeVisit(XmlNodeType.Element, "Alias",
                    delegate(XmlReader r) { if (string.IsNullOrEmpty(_alias)) _alias = r.GetAttribute("val"); });
                parser.RegisterNodeVisit(XmlNodeType.Element, "AliasI18N",
                    delegate(XmlReader r) { _alias = Base64UnicodeDecoder.UnpackBase64String(r.GetAttribute("val")); });
                parser.RegisterNodeVisit(XmlNodeType.Element, "Name",
                    delegate(XmlReader r) { if (string.IsNullOrEmpty(_name)) _name = r.GetAttribute("val"); });
                parser.RegisterNodeVisit(XmlNodeType.Element, "NameI18N",
                    delegate(XmlReader r) { _name = Base64UnicodeDecoder.UnpackBase64String(r.GetAttribute("val")); });
                parser.RegisterNodeVisit(XmlNodeType.Element, "AccountType",
                    delegate(XmlReader r) { _accountType = r.GetAttribute("val"); });
                // Goes through the Currency setter, so the stored value is the mapped symbol
                // rather than the raw code.
                parser.RegisterNodeVisit(XmlNodeType.Element, "Currency",
                    delegate(XmlReader r) { this.Currency = r.GetAttribute("val"); });
                parser.RegisterNodeVisit(XmlNodeType.Element, "BlackNotes",
                    delegate(XmlReader r) { if (string.IsNullOrEmpty(BlackSection)) BlackSection = r.GetAttribute("val"); });
                parser.RegisterNodeVisit(XmlNodeType.Element, "BlackNotesI18N",
                    delegate(XmlReader r) { BlackSection = Base64UnicodeDecoder.UnpackBase64String(r.GetAttribute("val")); });
                // Reads child nodes until the first end tag, which is the container's own closing
                // tag when every child is self-closing. Each child adds "name:reason" and a
                // newline, and a missing attribute counts as empty. For example, children FX/Limit
                // and Equity with no reason give "FX:Limit" and "Equity:" on two lines. A
                // self-closing container adds nothing. When the section already has text, for
                // example because the I18N variant came first, the whole block is skipped and its
                // children are left unread.
                parser.RegisterNodeVisit(XmlNodeType.Element, "AccountTradingRestrictions",
                    delegate(XmlReader r) {
                        if (r.IsEmptyElement)
                            return;
                        if (string.IsNullOrEmpty(AccountTradingRestrictionsSection))
                        {
                            while (r.Read())
                            {
                                if (r.NodeType != XmlNodeType.EndElement)
                                {
                                    string name = r.GetAttribute("name");
                                    string reason = r.GetAttribute("reason");
                                    if (name == null)
                                        name = "";
                                    if (reason == null)
                                        reason = "";
                                    AccountTradingRestrictionsSection += name + ":" + reason + Environment.NewLine;
                                }
                                else
                                    break;
                            }
                        }
                    });

                    // Decodes both attributes and always appends to whatever the section already
                    // holds. When the plain element came first, both sets of entries end up
                    // together in the section.
                    parser.RegisterNodeVisit(XmlNodeType.Element, "AccountTradingRestrictionsI18N", 
                    delegate(XmlReader r) {
                        if (r.IsEmptyElement)
                            return;
                        while (r.Read())
                        {
                            if (r.NodeType != XmlNodeType.EndElement)
                            {
                                string name = Base64UnicodeDecoder.UnpackBase64String(r.GetAttribute("name"));
                                string reason = Base64UnicodeDecoder.UnpackBase64String(r.GetAttribute("reason"));
                                if (name == null) 
                                    name = "";
                                if (reason == null)
                                    reason = "";
                                AccountTradingRestrictionsSection +=  name + ":" + reason + Environment.NewLine ;
                            }
                            else
                                return;
                        }
                    });


                // Same reading rules as AccountTradingRestrictions, filling the client-level
                // section instead.
                parser.RegisterNodeVisit(XmlNodeType.Element, "ClientTradingRestrictions",
                    delegate(XmlReader r) {
                        if (r.IsEmptyElement) 
                            return;
                        if (string.IsNullOrEmpty(ClientTradingRestrictionsSection))
                        {
                            while (r.Read())
                            {
                                if (r.NodeType != XmlNodeType.EndElement)
                                {
                                    string name = r.GetAttribute("name");
                                    string reason = r.GetAttribute("reason");
                                    if (name == null)
                                        name="";
                                    if (reason==null)
                                        reason="";
                                    ClientTradingRestrictionsSection +=  name + ":" + reason + Environment.NewLine ;
                                }
                                else
                                    break;
                            }
                        }
                    });
                // Same as AccountTradingRestrictionsI18N: it decodes and appends to any client
                // restrictions already read.
                parser.RegisterNodeVisit(XmlNodeType.Element, "ClientTradingRestrictionsI18N",
                    delegate(XmlReader r) {
                        if (r.IsEmptyElement) 
                            return;
                        while (r.Read())
                        {
                            if (r.NodeType != XmlNodeType.EndElement)
                            {
                                string name = Base64UnicodeDecoder.UnpackBase64String(r.GetAttribute("name"));
                                string reason = Base64UnicodeDecoder.UnpackBase64String(r.GetAttribute("reason"));
                                if (name == null) 
                                    name = "";
                                if (reason == null)
                                    reason = "";
                                ClientTradingRestrictionsSection +=  name + ":" + reason + Environment.NewLine ;
                            }
                            else
                                return;
                        }
                    });

                parser.RegisterNodeVisit(XmlNodeType.Element, "RedNotes",
                    delegate(XmlReader r) { if (string.IsNullOrEmpty(RedSection)) RedSection = r.GetAttribute("val"); });
                parser.RegisterNodeVisit(XmlNodeType.Element, "RedNotesI18N",
                    delegate(XmlReader r) { RedSection = Base64UnicodeDecoder.UnpackBase64String(r.GetAttribute("val")); });
                parser.RegisterNodeVisit(XmlNodeType.Element, "GreenNotes",
                    delegate(XmlReader r) { if (string.IsNullOrEmpty(GreenSection)) GreenSection = r.GetAttribute("val"); });
                parser.RegisterNodeVisit(XmlNodeType.Element, "GreenNotesI18N",
                    delegate(XmlReader r) { GreenSection = Base64UnicodeDecoder.UnpackBase64String(r.GetAttribute("val")); });
                // Banner and BannerI18N both overwrite, so whichever appears later in the document
                // wins.
                parser.RegisterNodeVisit(XmlNodeType.Element, "Banner",
                    delegate(XmlReader r) { Banner = r.GetAttribute("val"); });
                parser.RegisterNodeVisit(XmlNodeType.Element, "BannerI18N",
                    delegate(XmlReader r) { Banner = Base64UnicodeDecoder.UnpackBase64String(r.GetAttribute("val")); });
                parser.RegisterNodeVisit(XmlNodeType.Element, "NegativeBalanceProtection",
                    delegate(XmlReader r) { NegativeBalanceProtection = r.GetAttribute("val"); });
                parser.RegisterNodeVisit(XmlNodeType.Element, "Label",
                    delegate(XmlReader r) {
                        // A missing val leaves Label unset; a present one is turned into long text
                        // by PopulateLabel.
                        string labelEncoded = r.GetAttribute("val");
                        if (labelEncoded != null)
                        {
                            this.PopulateLabel(labelEncoded);
                        }
                    });
                parser.RegisterNodeVisit(XmlNodeType.Element, "Address",
                    delegate(XmlReader r) {  if (r.IsEmptyElement) return;
                        // Plain address lines are taken only while the address is still empty.
                        // Each child before the closing tag adds its val attribute, which may be
                        // null.
                        if (_address.Count == 0)
                        {
                            while (r.Read())
                            {
                                if (r.NodeType != XmlNodeType.EndElement)
                                    _address.Add(r.GetAttribute("val"));
                                else
                                {
                                    break;
                                }
                            }
                        }
                    });
                parser.RegisterNodeVisit(XmlNodeType.Element, "AddressI18N",
                    delegate(XmlReader r) {  if (r.IsEmptyElement) return;
                        // Clearing first means the decoded lines replace any plain lines already
                        // read, in either element order.
                        _address.Clear();
                        while (r.Read())
                        {
                            if (r.NodeType != XmlNodeType.EndElement)
                                _address.Add(Base64UnicodeDecoder.UnpackBase64String(r.GetAttribute("val")));
                            else
                                return;
                        }
                    });
                parser.RegisterNodeVisit(XmlNodeType.Element, "AccExec",
                    delegate(XmlReader r) { _accExec = r.GetAttribute("val"); });
                parser.RegisterNodeVisit(XmlNodeType.Element, "COMStatus",
                    delegate(XmlReader r) { _cOMStatus = r.GetAttribute("val"); });
                parser.RegisterNodeVisit(XmlNodeType.Element, "TelDay",
                    delegate(XmlReader r) { _telDay = r.GetAttribute("val"); });
                parser.RegisterNodeVisit(XmlNodeType.Element, "Email",
                    delegate(XmlReader r) { _email = r.GetAttribute("val"); });
                parser.RegisterNodeVisit(XmlNodeType.Element, "TelEve",
                    delegate(XmlReader r) { _telEve = r.GetAttribute("val"); });
                parser.RegisterNodeVisit(XmlNodeType.Element, "TelMob",
                    delegate(XmlReader r) { _telMob = r.GetAttribute("val"); });
                parser.RegisterNodeVisit(XmlNodeType.Element, "DOB",
                    delegate(XmlReader r) { _dateOfBirth = r.GetAttribute("val"); });
                parser.RegisterNodeVisit(XmlNodeType.Element, "WebSiteID",
                    delegate(XmlReader r) { _websiteID = r.GetAttribute("val"); });
                // Each list handler passes its own element name, so PopulateAccounts stops at the
                // matching closing tag and fills the right list.
                parser.RegisterNodeVisit(XmlNodeType.Element, "SubAccounts",
                    delegate(XmlReader r) {PopulateAccounts(r, "SubAccounts", _subAccounts);});
                parser.RegisterNodeVisit(XmlNodeType.Element, "MasterLinkedAccounts",
                    delegate(XmlReader r) { PopulateAccounts(r, "MasterLinkedAccounts", _masterLinkedAccounts); });
                parser.RegisterNodeVisit(XmlNodeType.Element, "LinkedAccounts",
                    delegate(XmlReader r) { PopulateAccounts(r, "LinkedAccounts", _linkedAccounts); });
                // Balance and deposit figures arrive nested inside Credit and are read by
                // PopulateCreditSubelements.
                parser.RegisterNodeVisit(XmlNodeType.Element, "Credit",
                    delegate(XmlReader r) { PopulateCreditSubelements(r); });
                parser.RegisterNodeVisit(XmlNodeType.Element, "ActivatedDate",
                    delegate(XmlReader r) { _activatedDate = r.GetAttribute("val"); });
                parser.RegisterNodeVisit(XmlNodeType.Element, "FirstBetDate",
                    delegate(XmlReader r) { _firstBetDate = r.GetAttribute("val"); });
                parser.RegisterNodeVisit(XmlNodeType.Element, "LastBetDate",
                    delegate(XmlReader r) { _lastBetDate = r.GetAttribute("val"); });
                parser.RegisterNodeVisit(XmlNodeType.Element, "LiquidationLevel",
                    delegate(XmlReader r) { _liquidationLevel = r.GetAttribute("val"); });
                parser.RegisterNodeVisit(XmlNodeType.Element, "RealisedPNL",
                    delegate(XmlReader r) { _realisedPNL = r.GetAttribute("val"); });
                parser.RegisterNodeVisit(XmlNodeType.Element, "SiteType",
                    delegate(XmlReader r) { _siteType = r.GetAttribute("val"); });
                parser.RegisterNodeVisit(XmlNodeType.Element, "DealingRuleGroup",
                    delegate(XmlReader r) { _dealingRuleGroup = r.GetAttribute("val"); });
                parser.RegisterNodeVisit(XmlNodeType.Element, "MTDExpectation",
                    delegate(XmlReader r) { _mtdExpectation = r.GetAttribute("val"); });
                parser.RegisterNodeVisit(XmlNodeType.Element, "LifeExpectation",
                    delegate(XmlReader r) { _lifeExpectation = r.GetAttribute("val"); });
                parser.RegisterNodeVisit(XmlNodeType.Element, "MTDCommission",
                    delegate(XmlReader r) { _mtdCommission = r.GetAttribute("val"); });
                parser.RegisterNodeVisit(XmlNodeType.Element, "LifeCommission",
                    delegate(XmlReader r) { _lifeCommission = r.GetAttribute("val"); });
                parser.RegisterNodeVisit(XmlNodeType.Element, "UnsettledCreditCash",
                    delegate(XmlReader r) { _unsettledCreditCash = r.GetAttribute("val"); });
                parser.RegisterNodeVisit(XmlNodeType.Element, "UnsettledDebitCash",
                    delegate(XmlReader r) { _unsettledDebitCash = r.GetAttribute("val"); });
                parser.RegisterNodeVisit(XmlNodeType.Element, "LinkedCollateralAccount",
                    delegate(XmlReader r) { _linkedCollateralAccount = r.GetAttribute("val"); });
                // "Y" in any case gives true and any other text gives false. A missing attribute
                // leaves the property unchanged: false for the MetaTrader flag, null for IsBroker.
                parser.RegisterNodeVisit(XmlNodeType.Element, "IsMt4Account",
                    delegate(XmlReader r) { string val = r.GetAttribute("val");
                        if (val != null)
                        {
                            IsMetaTraderAccount = (val.ToUpperInvariant() == "Y");
                        }
                    });
                parser.RegisterNodeVisit(XmlNodeType.Element, "IsBroker",
                    delegate(XmlReader r) { string val = r.GetAttribute("val");
                        if (val != null)
                        {
                            IsBroker = (val.ToUpperInvariant() == "Y");
                        } 
                    });
                // The helper stores a new list of action names, replacing any earlier one.
                parser.RegisterNodeVisit(XmlNodeType.Element, "CorporateActionTypes",
                    delegate(XmlReader r) { PopulateCorporateActions(r); });
                // A missing val leaves the decision-maker field null.
                parser.RegisterNodeVisit(XmlNodeType.Element, "PoADecisionMaker",
                    delegate(XmlReader r) { string val = r.GetAttribute("val");
                        if (val != null)
                        {
                            PopulatePoaDecisionMaker(val);
                        }
                    });
                // Run walks the document and fires the registered handlers. Any exception raised
                // while reading propagates out of the constructor.
                parser.Run();
            }
        }
        #endregion Public Functions

        #region Private Functions

        /// <summary>
        /// Null-tolerant check on any IAccountDetails: a null reference gives false instead of
        /// throwing.
        /// </summary>
        public static bool IsTALSANIAAccountInstance(IAccountDetails acc)
        {
            return (acc != null && acc.IsTALSANIAAccount);
        }

        /// <summary>
        /// Populates the list of accounts (with master/subaccounts) for an account
        /// </summary>
        /// <param name="reader"></param>
        private void PopulateAccounts(XmlReader reader, string accName, List<string> accList)
        {
            // A self-closing list element has no children to read, so the list is left as it is.
            if (reader.IsEmptyElement)
                return;
            // The loop ends only at the end tag whose name is accName, so closing tags of other
            // nested elements do not stop it. Every Account element met on the way adds its ID.
            // For example, two children with IDs A1 and A2 append "A1" and "A2" to accList.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement &&
                    reader.Name == accName)
                {
                    break;
                }
                else if (reader.NodeType == XmlNodeType.Element &&
                    reader.Name == "Account")
                {
                    accList.Add(reader.GetAttribute("ID"));
                }
            }
        }

        private void PopulateProfitLoss(XmlReader xmlReader)
        {
            // A self-closing ProfitAndLoss element carries no children, so nothing changes.
            if (xmlReader.IsEmptyElement)
                return;
            // Reads up to the ProfitAndLoss closing tag and stores the four known children's val
            // attributes. Any other child element is passed over.
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.EndElement &&
                    xmlReader.Name == "ProfitAndLoss")
                {
                    break;
                }
                else if (xmlReader.NodeType == XmlNodeType.Element)
                {   // element is part of ProfitAndLoss...
                    switch (xmlReader.Name)
                    {
                        case "NonGuaranteedRiskGainOrLoss":
                            _nonGuaranteedRiskGainOrLoss = xmlReader.GetAttribute("val");
                            break;
                        case "OtherGainOrLoss":
                            _otherGainOrLoss = xmlReader.GetAttribute("val");
                            break;
                        case "TotalGainOrLoss":
                            _totalGainOrLoss = xmlReader.GetAttribute("val");
                            break;
                        case "LimitedRiskGainOrLoss":
                            _limitedRiskGainOrLoss = xmlReader.GetAttribute("val");
                            break;
                    }
                }
            }
        }

        private void PopulateCreditSubelements(XmlReader xmlReader)
        {
            // A self-closing Credit element carries no figures, so every credit field keeps its
            // value.
            if (xmlReader.IsEmptyElement)
                return;
            // Reads up to the Credit closing tag. Several children fill fields with different
            // names: AvailableBalance fills _availableFunds, CreditLimitOrMarginCallTrigger fills
            // _creditLimit, and TotalWoDepositRequired fills _uOD. Child elements not listed are
            // passed over.
            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.EndElement &&
                    xmlReader.Name == "Credit")
                {
                    break;
                }
                else if (xmlReader.NodeType == XmlNodeType.Element)
                {   // element is part of Credit...
                    switch (xmlReader.Name)
                    {
                        case "Cash":
                            _cash = xmlReader.GetAttribute("val");
                            break;
                        case "AvailableBalance":
                            _availableFunds = xmlReader.GetAttribute("val");
                            break;
                        case "AvailableToWithdraw":
                            _availableToWithdraw = xmlReader.GetAttribute("val");
                            break;
                        case "CashRequiredAfter":
                            _cashRequiredAfter = xmlReader.GetAttribute("val");
                            break;
                        case "CashRequiredBefore":
                            _cashRequiredBefore = xmlReader.GetAttribute("val");
                            break;
                        case "CreditLimitOrMarginCallTrigger":
                            _creditLimit = xmlReader.GetAttribute("val");
                            break;
                        case "LimitedRiskDepositRequired":
                            _limitedRiskDeposit = xmlReader.GetAttribute("val");
                            break;
                        case "NonGuaranteedRiskDepositRequired":
                            _nonGuaranteedRiskDepositRequired = xmlReader.GetAttribute("val");
                            break;
                        case "TotalWoDepositRequired":
                            _uOD = xmlReader.GetAttribute("val");
                            break;
                        case "CashInTransit":
                            _cashInTransit = xmlReader.GetAttribute("val");
                            break;
                        case "ProfitAndLoss":
                            // The helper consumes ProfitAndLoss up to its own closing tag, so its
                            // children never reach this switch. A nested element sharing a name
                            // with a Credit entry therefore cannot overwrite it.
                            PopulateProfitLoss(xmlReader);
                            break;
                        case "OtherDepositRequired":
                            _otherDepositRequired = xmlReader.GetAttribute("val");
                            break;
                        case "OwedDepositLimit":
                            _owedDepositLimit = xmlReader.GetAttribute("val");
                            break;
                        case "TotalAmountDue":
                            _totalAmountDue = xmlReader.GetAttribute("val");
                            break;
                        case "TotalDepositRequired":
                            _totalDepositRequired = xmlReader.GetAttribute("val");
                            break;
                        case "TotalDepositLimit":
                            _totalDepositLimit = xmlReader.GetAttribute("val");
                            break;
                        case "TotalSurplusDeficit":
                            _totalSurplusDeficit = xmlReader.GetAttribute("val");
                            break;
                        case "WaivedDepositLimit":
                            _waivedDepositLimit = xmlReader.GetAttribute("val");
                            break;
                    }
                }
            }
        }

        private void PopulatePoaDecisionMaker(string val)
        {
            // Stores the given text, using "N" in place of null.
            _poaDecisionMaker = val ?? "N";
        }

        private void PopulateLabel(string val)
        {
            // Codes are exact single letters and case-sensitive. For example, "P" gives
            // "Professional" but "p" gives an empty label. Null, empty and unknown codes all set
            // Label to an empty string.
            if (!string.IsNullOrEmpty(val)){
                switch (val)
                {
                    case "R":
                        Label = "Retail";
                        break;
                    case "P":
                        Label = "Professional";
                        break;
                    case "D":
                        Label = "Dealer";
                        break;
                    case "E":
                        Label = "Eligible Contract Participants";
                        break;
                    case "T":
                        Label = "Pro SI";
                        break;
                    case "S":
                        Label = "Sophisticated Investor";
                        break;
                    default:
                        Label = string.Empty;
                        break;
                }
            }
            else
                Label = string.Empty;
        }
        private void PopulateCorporateActions(XmlReader reader)
        {
            // "<CorporateActionTypes><ActionType>MERGER</ActionType>....</CorporateActionTypes>"
            reader.ReadToDescendant("ActionType");
            // ReadToDescendant moves to the first ActionType child. Each
            // ReadElementContentAsString returns that element's text and moves past it, so the
            // loop runs while the next node is another ActionType. For example, MERGER then SPLIT
            // gives ["MERGER","SPLIT"]. With no ActionType children the loop never runs and an
            // empty list is stored.
            List<string> actions = new List<string>();
            while (reader.Name == "ActionType") {
                string action = reader.ReadElementContentAsString();
                actions.Add(action);
            }
            CorporateActions = actions;
        }

        #endregion Private Functions
    }
}
