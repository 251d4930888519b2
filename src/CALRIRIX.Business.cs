/*
 * UserManager exposes the logged-on user's definition, held by the UserDefinitionService
 * singleton, as identity fields, permission checks, server endpoints and ID counters. Construction
 * subscribes to the service's update event; each update runs the overridable ProcessObjects hook
 * and is then forwarded to this class's own UpdateEvent subscribers. Permissions are found by
 * substring searches in text fields of the definition, and endpoints are cut out of a Servers
 * section in the settings field. Order and quote counters are static, so all instances share them,
 * each under its own lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Data;
using System.Security.Cryptography;

using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using CALRIRIX.Business.Pricing.L1.Tier;
using CALRIRIX.GeneralFunctionLibrary.ConfigDatabase;
using Microsoft.Win32;

namespace CALRIRIX.Business
{
    public class UserManager : System.IDisposable, IUserManager
    {
        /// <summary>
        /// Guards the static order counter so that increment and formatting happen together, and no
        /// two callers get the same number.
        /// </summary>
        private static object m_orderIDLock = new object();
        private static int m_lastOrderID = 0;

        private static object m_quoteIDLock = new object();
        private static int m_lastQuoteID = 0;

        /// <summary>
        /// Static, unlike the per-instance trade and instrument caches, so one parsed streaming
        /// endpoint is shared by every instance.
        /// </summary>
        private static string m_streamingFiguresServerName;

        #region Event Provision
        /// <summary>
        /// Per-instance lock for the custom add/remove accessors; delegates are immutable, so each
        /// change builds a new delegate and assigns it back.
        /// </summary>
        private readonly object m_UpdateEvent_Padlock = new object();
        public event SingleParamDelegate<IUpdate> UpdateEvent
        {
            add
            {
                lock (m_UpdateEvent_Padlock)
                {
                    // Delegate.Combine returns the other argument when one is null, so the first
                    // subscriber works while the field is still null.
                    m_UpdateEventDelegate = (SingleParamDelegate<IUpdate>)Delegate.Combine(m_UpdateEventDelegate, value);
                }
            }

            remove
            {
                lock (m_UpdateEvent_Padlock)
                {
                    // Removing the last handler leaves null, which OnUserUpdate treats as having
                    // no listeners.
                    m_UpdateEventDelegate = (SingleParamDelegate<IUpdate>)Delegate.Remove(m_UpdateEventDelegate, value);
                }
            }
        }
        #endregion

        #region Dispose Provision
        private bool m_disposed = false;
        private UserDefinitionService m_Service = null;
        private SingleParamDelegate<IUpdate> m_UpdateEventDelegate = null;

        /// <summary>
        /// Static, so Dispose calls on all instances are serialized by one lock even though they
        /// touch only instance state.
        /// </summary>
        private static readonly object m_critsec = new object();
        public virtual void Dispose()
        {
            lock (m_critsec)
            {
                // The flag makes Dispose idempotent; a repeat call only runs SuppressFinalize
                // again.
                if (!m_disposed)
                {
                    if (m_Service != null)
                        m_Service.UpdateEvent -= new SingleParamDelegate<IUpdate>(OnUserUpdate);
                    m_Service = null;
                    m_disposed = true;
                }
            }

            GC.SuppressFinalize(this);
        }

        #endregion

        #region Construction and Lifecycle
        /// <summary>
        /// Every instance subscribes to the shared service, so the service holds a reference to it
        /// until Dispose unsubscribes.
        /// </summary>
        protected UserManager()
        {
            m_Service = UserDefinitionService.Instance;
            m_Service.UpdateEvent += new SingleParamDelegate<IUpdate>(OnUserUpdate);
        }

        #region Singleton
        /// <summary>
        /// The holder's static field is created once by the runtime's type initializer, which is
        /// thread-safe; the singleton built here never calls DoRequest itself.
        /// </summary>
        private class NestedUserManager
        {
            internal static readonly UserManager Instance = new UserManager();
        }

        public static UserManager Instance
        {
            get
            {
                return NestedUserManager.Instance;
            }
        }
        #endregion

        /// <summary>
        /// The caller's handler is attached before DoRequest, so an update raised while the request
        /// runs already reaches it.
        /// </summary>
        public UserManager(SingleParamDelegate<IUpdate> theDel) : this()
        {
            UpdateEvent += theDel;
            m_Service.DoRequest();
        }

        #endregion

        #region Private- and Protected- implementation

        private void OnUserUpdate(IUpdate Update)
        {
            if (Logger.IsDebugEnabled()) Logger.Log(LogLevel.Info, "UserManager - OnUserUpdate");
            // Copying the field first means a concurrent remove cannot make it null between the
            // check and the Invoke.
            SingleParamDelegate<IUpdate> Del = m_UpdateEventDelegate;
            if (Del != null)
            {
                // ProcessObjects runs only when someone is subscribed, and always before
                // subscribers see the update.
                ProcessObjects(Update);
                Del.Invoke(Update);
            }
        }

        /// <summary>
        /// Hook for subclasses to act on an update before it is forwarded; the base does nothing.
        /// </summary>
        protected virtual void ProcessObjects(IUpdate ud) 
        { }

        public bool LogonStatus
        {
            // Always true, so Status always takes its formatted branch.
            get { return true; }
        }

        public string PramServer
        {
            get
            {
                if (m_Service != null)
                {
                    if (m_Service.UserDefinition != null)
                    {
                        return m_Service.UserDefinition.PramServer;
                    }
                }
                return null;
            }
        }

        public string Status
        {
            get
            {
                try
                {
                    // Any exception while reading the properties yields null. For example, after
                    // Dispose, m_Service is null and AllowTradeAudit dereferences it directly.
                    return LogonStatus ? string.Format("UserName:{0}, IGUser:{1} AllowTradeAudit:{2}, BetInputUser:{3}, NoForceOpen:{4}", UserName, IGUser ? "Y" : "N",
                        AllowTradeAudit ? "Y" : "N", BetInputUser ? "Y" : "N", NoForceOpen ? "Y" : "N") : "Not logged on";
                }
                catch (Exception) { };
                    return null;
            }
        }

        

        #endregion

        #region User Properties
        /// <summary>
        /// Specifies the user name for the currently logged on user.
        /// This value is obtained form the UserDefinition object. 
        /// </summary>
        /// <returns>Name of the user corresponding to this instance of the <c>UserManager</c> class.</returns>
        public string UserName
        {
            get
            {
                if (m_Service != null)
                {
                    if (m_Service.UserDefinition != null)
                    {
                        return m_Service.UserDefinition.GetField(UserManagerUpdateFields.L2UserName);
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Specifies if the current user is a BetInput user
        /// </summary>
        public bool BetInputUser
        {
            get
            {
                return HasFeature("BetInput");
            }
        }

        public bool NoForceOpen
        {
            get
            {
                return HasFeature("NoForceOpen");
            }
        }

        public bool PriceInSizeEnabled
        {
            get
            {
                return HasFeatureFlag(PriceInSizeConsts.PRICE_IN_SIZE_SITE_FEATURE_NAME);
            }
        }

        public bool BedAndIsa
        {
            get
            {
                return HasFeature("BedAndISAEnabled");
            }
        }

        public bool IsSOR
        {
            get
            {
                return HasFeature("SOR");
            }
        }


        public string GetServer(string serverName)
        {
            // The settings field holds tagged text; GetServer and HasFeature both read it.
            string servers = m_Service.UserDefinition.GetField((FixTag)UserManagerUpdateFields.SettingsTag);
            if (string.IsNullOrEmpty(servers))
                return string.Empty;
            int startS = servers.IndexOf("<Servers>");
            int endS = servers.IndexOf("</Servers>");
            // The slice starts at the opening Servers tag and stops before the closing one. If
            // either tag is missing, IndexOf returns -1 and Substring throws.
            string server = servers.Substring(startS, endS - startS);
            string servBegin = "<Server Name=\"" + serverName + "\">";
            int servBeginIndex = server.IndexOf(servBegin);
            // The search starts at this server's opening tag, so it finds that server's closing
            // tag and not an earlier one.
            int servEndIndex = server.IndexOf("</Server>", servBeginIndex);
            string serverString = server.Substring(servBeginIndex, servEndIndex - servBeginIndex);
            // Strips the opening tag. For settings `<Servers><Server
            // Name="TradeSvr">host:1234</Server></Servers>` and name TradeSvr, the result is
            // "host:1234".
            string serverEndpoint = serverString.Substring(servBegin.Length);
            if (Logger.IsDebugEnabled())
                Logger.LogDebug("UserManager::GetServer - logon message for server: " + serverName + " is " +
                                          serverEndpoint);
            return serverEndpoint;
        }

        private string m_tradeServerName;
        public string TradeServerName
        {
            get
            {
                // Only a non-empty result is effectively cached; an empty endpoint is parsed again
                // on every read.
                if (string.IsNullOrEmpty(m_tradeServerName))
                {
                    m_tradeServerName = GetServer("TradeSvr");
                }
                return m_tradeServerName;
            }
        }

        private string m_instServName;
        public string InstrumentServerName
        {
            get
            {
                if (string.IsNullOrEmpty(m_instServName))
                {
                    m_instServName = GetServer("InstrumentSvr");
                }
                return m_instServName;
            }
        }

        public string StreamingFiguresServerName
        {
            get
            {
                if (string.IsNullOrEmpty(m_streamingFiguresServerName))
                {
                    m_streamingFiguresServerName = GetServer("StreamingFigures");
                }
                return m_streamingFiguresServerName;
            }
        }


        public string UserManagerServerName
        {
            get { return "UsrManager"; }
        }

        /// <summary>
        /// This might deal with the views that component should be visible
        /// </summary>
        public System.Collections.Generic.List<string> L1_ViewList
        {
            get
            {
                try
                {
                    if (m_Service != null)
                    {
                        if (m_Service.UserDefinition != null)
                        {
                            // A null view field throws inside Split and is caught below, giving
                            // null. An empty field gives a list holding one empty string.
                            return new List<string>(m_Service.UserDefinition.GetField((FixTag)UserManagerUpdateFields.L1ViewNames).Split(new char[] { ',' }));
                        }
                    }
                }
                catch (Exception) { }

                return null;
            }
        }


        public string WebSiteID
        {
            get
            {
                if (m_Service != null)
                {
                    if (m_Service.UserDefinition != null)
                    {
                        return m_Service.UserDefinition.GetField(UserManagerUpdateFields.WebsiteId);
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Specifies whether the current user is allowed access to the order blotter
        /// </summary>
        public bool AllowTradeAudit
        {
            get
            {
                if (m_Service.UserDefinition != null)
                {
                    // Only an exact, case-sensitive "Y" grants access; this getter does not check
                    // m_Service for null.
                    if ("Y" == m_Service.UserDefinition.GetField((FixTag)UserManagerUpdateFields.AllowTradeAudit))
                    {
                        return true;
                    }
                }
                return false;
            }

        }

        /// <summary>
        /// Specifies if the current user can see cards that have views that are MTF
        /// </summary>
        public bool ShowAllMTF
        {
            get
            {
                return HasFeature("ViewRenvoLioTrading");
            }
        }

        /// <summary>
        /// Specifies if the current user has access to allowing clearing overrides on Price Tickets
        /// </summary>
        public bool OverrideClearingAccounts
        {
            get
            {
                return HasFeature("AllowClearingAccountOverride");
            }
        }

        public string AccountStatic
        {
            get
            {
                if (m_Service != null)
                    return m_Service.UserDefinition.GetField((FixTag)FixTag.Account);
                return null;
            }
        }

        public bool IsBetInputUser
        {
            get
            {
                return HasFeature("BetInput");
            }
        }

        public bool IsBrightpoolUser
        {
            get
            {
                return HasFeature("BrightPoolBooking");
            }
        }

        public bool CanChangeMonkeySheet
        {
            get
            {
                return HasFeature("MonkeySheetAdmin");
            }
        }

        public bool ShowSwapTradeReports
        {
            get
            {
                return HasFeature("ShowSwapTradeReports");
            }
        }

        public bool BookSwapInTradeReports
        {
            get
            {
                return HasFeature("BookSwapInTradeReports");
            }
        }

        public bool L2ResearchDisabled
        { 
            get 
            {
                return HasFeature("L2ResearchDisabled");
            }
        }

        /// <summary>
        /// This is a static property, therefore uses a transient instance.
        /// </summary>
        static public bool HasNoForceOpen
        {
            get
            {
                // The transient instance reads the same service singleton as Instance; the using
                // block disposes it, which removes its update handler again.
                using (UserManager manager = new UserManager())
                    return manager.NoForceOpen;
            }
        }

        static public bool IsSORUser
        {
            get
            {
                using (UserManager manager = new UserManager())
                    return manager.IsSOR;
            }
        }

        public string L2UserName
        {
            get
            {
                return UserName;
            }
        }

        public string TradingServerName
        {
            get
            {
                return TradeServerName;
            }
        }

        public string InstrumentDefinitionServerName
        {
            get
            {
                return InstrumentServerName;
            }
        }

        private const string HedgingFeature = "HedgingFromExposure";
        public bool HasPermissionExposureHedge
        {
            get
            {
                return HasFeature(HedgingFeature);
            }
        }

        public bool IsHedgeSuperUser
        {
            get
            {
                return HasFeature("HedgingFromExposureSuperUser");
            }
        }

        /// <summary>
        /// Specifies if the current user is an internal user (non client)
        /// This value is obtained form the UserDefinition object. 
        /// </summary>
        /// <returns>True if the user is an internal user, false is not or is unknown</returns>
        public bool IGUser
        {
            get
            {
                if (m_Service.UserDefinition != null)
                {
                    // Only an exact "Y" in the employee field counts as internal.
                    if (m_Service.UserDefinition.GetField((FixTag)UserManagerUpdateFields.L2EmployeeTag) == "Y")
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public UserDefinition UserDefinition
        {
            get
            {
                return this.m_Service.UserDefinition;
            }
        }

        public bool HasFeature(string strFeature)
        {
            // Checks the resource-names field first, then the settings field; a match in either
            // grants the feature.
            if ((m_Service != null) && (m_Service.UserDefinition != null))
            {
                string strQuery = m_Service.UserDefinition.GetField((FixTag) UserManagerUpdateFields.L1ResourceNamesTag);
                // The name is wrapped in Feature tags, so "SOR" does not match
                // `<Feature>SORX</Feature>`; the match is case-sensitive.
                if ((strQuery != null) && strQuery.Contains(string.Format("<Feature>{0}</Feature>", strFeature)))
                {
                    return true;
                }

                strQuery = m_Service.UserDefinition.GetField((FixTag) UserManagerUpdateFields.SettingsTag);

                if (strQuery != null && strQuery.Contains(string.Format("<Feature>{0}</Feature>", strFeature)))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns whether the given feature flag is set for the current user.
        /// </summary>
        /// <param name="strFeatureFlag"></param>
        /// <returns> bool; true if the flag is found in the user's feature flags. </returns>
        public bool HasFeatureFlag(string strFeatureFlag)
        {
            bool retVal = false;
            if ((m_Service != null) && (m_Service.UserDefinition != null))
            {
                string strQuery = m_Service.UserDefinition.GetField(UserManagerUpdateFields.L1FeatureFlagTag);
                if (strQuery != null)
                {
                    // Unlike HasFeature, this is a bare substring test with no tags around the
                    // name, so the flag name may match inside longer text.
                    retVal = strQuery.Contains(strFeatureFlag);

                }
            }
            return retVal;
        }
        
        public bool BalanceDisabled() 
        {
            if ((m_Service != null) && (m_Service.UserDefinition != null))
            {
                string strQuery = m_Service.UserDefinition.GetField((FixTag)UserManagerUpdateFields.SettingsTag);
                // Matches only this exact tag text, so a lowercase "y" or extra whitespace leaves
                // the balance enabled.
                if (strQuery != null && strQuery.Contains("<MyBalanceDisabled>Y</MyBalanceDisabled>"))
                    return true;
            }
            return false; 
        }

        #endregion

        public string NewClientOrderID
        {
            get
            {
                return UserManager.NewOrderID(false);
            }
        }

        public string NewParentOrderID
        {
            get
            {
                return UserManager.NewOrderID(true);
            }
        }

        /// <summary>
        /// The format is prefix, then "*" for a parent or "-" for a client order, then the counter.
        /// With prefix "AB" and counter 41, a parent order gets "AB*42".
        /// </summary>
        internal static string NewOrderID(bool parent)
        {
            string orderID;
            lock (m_orderIDLock)
            {
                m_lastOrderID++;
                orderID = string.Format("{0}{1}{2}", AccountManager.Instance.ClientOrderPrefix, parent ? "*" : "-", m_lastOrderID);
            }
            return orderID;
        }

        public void SetOrderID(int orderID)
        {
            lock (m_orderIDLock)
            {
                // Lowering the counter is allowed and only logged. After SetOrderID(10), the next
                // ID ends in 11 even if higher numbers were already issued.
                if (orderID < m_lastOrderID)
                {
                    Logger.Log(LogLevel.Warn, string.Format("SetOrderID(), setting last order ID below current value: {0} < {1}", orderID, m_lastOrderID));
                }
                m_lastOrderID = orderID;
            }
        }

        /// <summary>
        /// Pre-increments, so the first call after start returns 1, or the set value plus one after
        /// SetQuoteID.
        /// </summary>
        public static int NewQuoteNum()
        {
            int quoteNum;
            lock (m_quoteIDLock)
            {
                m_lastQuoteID++;
                quoteNum = m_lastQuoteID;
            }
            return quoteNum;
        }

        public void SetQuoteID(int quoteID)
        {
            // Unlike SetOrderID, any value is taken silently, including one below numbers already
            // issued.
            lock (m_quoteIDLock)
                m_lastQuoteID = quoteID;
        }

        public bool ShowXConTrades
        {
            get
            {
                ConfigDatabase configDb = ConfigDatabase.Instance; bool value;
                // The config database is read first; a missing or unparsable value falls back to
                // the registry, and the outcome is written back so later reads use the config
                // value.
                if (!bool.TryParse(configDb.ConfigDBGetOption("UM", "ShowXCON"), out value))
                {
                    // Opens HKCU\IG for writing; if it or its Blotter subkey is absent, false is
                    // stored and returned.
                    RegistryKey blotterKey = Registry.CurrentUser.OpenSubKey(@"IG", true);
                    RegistryKey xconKey = (blotterKey != null) ? blotterKey.OpenSubKey("Blotter") : null;

                    if (blotterKey == null || xconKey == null)
                    {
                        configDb.ConfigDBSetOption("UM", "ShowXCON", "false");
                        return false;
                    }

                    // A missing ShowXCONOrders value defaults to "N"; the value is compared
                    // case-insensitively by upper-casing.
                    string regValue = (string)xconKey.GetValue("ShowXCONOrders", "N");
                    configDb.ConfigDBSetOption("UM", "ShowXCON", regValue.ToUpper() == "N" ? "false" : "true");
                    return (regValue.ToUpper() == "Y");
                }
                return value;
            }
        }

        public string ClientsIPAddress { get; set; }
        public bool IsTwoFactorAuthentication { get; set; }

        /// <summary>
        /// The backing field is static, so setting Environment on any instance changes it for all
        /// of them.
        /// </summary>
        private static string _env = string.Empty;
        public string Environment
        {
            get { return _env; }
            set { _env = value; }
        }

        /// <summary>
        /// Static and shared across instances; SetOpenOverrideExchanges replaces the list rather
        /// than changing it.
        /// </summary>
        private static List<string> _openOverrideExchanges = new List<string>();

        public bool IsOpenOverrideEnabled(string exchangeId)
        {
            // Exact, case-sensitive match against the ids given to SetOpenOverrideExchanges;
            // before any call, no exchange is enabled.
            return _openOverrideExchanges.Contains(exchangeId);
        }
        public void SetOpenOverrideExchanges(string exchanges)
        {
            // Empty entries are dropped, so "A,,B," gives A and B, and an empty string gives an
            // empty list.
            _openOverrideExchanges = new List<string>(exchanges.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Per instance and null until SetHFTClients is called.
        /// </summary>
        private List<string> _hftClients;

        public void SetHFTClients(string hftClients)
        {
            // Upper-cased before splitting, so entries are stored in upper case, then sorted with
            // the default string comparer.
            _hftClients = new List<string>(hftClients.ToUpper().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            _hftClients.Sort();
        }
        
        public List<string> HFTClients
        {
            // Returns the stored list itself, not a copy, and null before SetHFTClients has run.
            get { return _hftClients; }
        }
    }
}
