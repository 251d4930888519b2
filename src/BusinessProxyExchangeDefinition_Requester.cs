/*
 * Requests the exchange definition download for the logged-on user and passes each exchange
 * definition message it receives to OnFixUpdate subscribers. The constructor wires two inputs.
 * Replies arriving through the InterestHandler go to ExchangeData_UpdateEvent, and user updates
 * from the user manager go to _um_UpdateEvent, which calls RequestData. RequestData sends one "Ue"
 * request once a user name is known. Replies keep a dictionary of the exchange IDs currently
 * present, guarded by SyncRoot, which lets a logoff raise synthetic delete messages for each of
 * them. The first reply flagged ExchDownloadDone="Y" marks the download complete and raises
 * OnDownloadComplete.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;

#endregion


namespace CALRIRIX.Business
{
    internal class BusinessProxyExchangeDefinition_Requester : IFixMessageRequester, IDisposable
    {
        #region Constructor

        /// <summary>
        /// The public constructor binds to the shared UserManager instance; the private overload
        /// accepts any IUserManager.
        /// </summary>
        public BusinessProxyExchangeDefinition_Requester()
            : this(UserManager.Instance)
        { }

        private BusinessProxyExchangeDefinition_Requester(IUserManager userManager)
        {
            _userManager = userManager;

            // With no managed entry assembly (GetEntryAssembly returns null, for example when
            // called from unmanaged code), the instance returns before subscribing to anything, so
            // it never sends or receives data.
            if (Assembly.GetEntryAssembly() == null) return;
            
            Logger.Log(LogLevel.Info, "BusinessProxyExchangeDefinition_Requester Startup");

            // Both subscriptions are made before the logon check, so later user updates still
            // reach _um_UpdateEvent. A user who is already logged on is served at once by the call
            // below.
            _ExchangeData.UpdateEvent += new InterestHandler.OnUpdate(ExchangeData_UpdateEvent);
            _userManager.UpdateEvent += _um_UpdateEvent;
            if (_userManager.LogonStatus)
            { 
                RequestData();
            }
        }

        /// <summary>
        /// Used by ExchangeDefinitionService to hand a requester to its base class.
        /// </summary>
        public static IFixMessageRequester CreateInstance()
        {
            return new BusinessProxyExchangeDefinition_Requester();
        }

        /// <summary>
        /// The finalizer runs the same cleanup as Dispose, because Dispose(bool) does not branch on
        /// its argument.
        /// </summary>
        ~BusinessProxyExchangeDefinition_Requester()
        {
            Dispose(false);
        }

        #endregion

        #region Members

        // Store downloaded exchanges
        private Dictionary<string, string> _Exchanges = new Dictionary<string, string>();

        /// <summary>
        /// Channel for ExchangeDownloadResponse traffic: requests are sent through it, and its
        /// UpdateEvent delivers the replies.
        /// </summary>
        private InterestHandler _ExchangeData = new InterestHandler(InterestGroup.ExchangeDownloadResponse);
        private object _syncRoot = new object();
        /// <summary>
        /// Holds the logon state seen by the last RequestData call that got past its early returns.
        /// _um_UpdateEvent compares it with the current state to detect a logon change.
        /// </summary>
        private bool _loggedOn = false;
        /// <summary>
        /// Set by the first reply carrying ExchDownloadDone="Y" and never cleared, so
        /// OnDownloadComplete fires at most once.
        /// </summary>
        private bool _downloadComplete = false;
        private bool _disposed = false;
        /// <summary>
        /// Set once the request has been sent and never reset here, so the request goes out at
        /// most once per instance.
        /// </summary>
        private bool alreadyRequested = false;
        private readonly IUserManager _userManager;

        public event MethodInvoker OnDownloadComplete;
        public bool DownloadComplete
        {
            get { return _downloadComplete; }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Standard .NET implementation of disposer.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (_disposed == false)
            {
                _disposed = true;
                // Unsubscribing with a new delegate instance works because delegates compare equal
                // by target and method. The user manager subscription is also removed inside this
                // null check.
                if (_ExchangeData != null)
                {
                    _ExchangeData.UpdateEvent -= new InterestHandler.OnUpdate(ExchangeData_UpdateEvent);
                    _ExchangeData.Dispose();
                    _userManager.UpdateEvent -= _um_UpdateEvent;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Interface_IFixMessageRequester
        public event EventHandler<EventArgs<FixMessage>> OnFixUpdate;

        /// <summary>
        /// Does nothing without an entry assembly or once a request has gone out. After the first
        /// send, neither the logoff cleanup nor the _loggedOn update below runs again.
        /// </summary>
        public void RequestData()
        {
            if (Assembly.GetEntryAssembly() == null) return;

            if (alreadyRequested) return;

            if (_userManager.LogonStatus)
            { 
                Logger.Log(LogLevel.Info, "BusinessProxyExchangeDefinition_Requester RequestData()");
                FixMessage fixMessage = new FixMessage();
                fixMessage.Set(FixTag.MsgType, "Ue");
                string userName = _userManager.UserName;
                // alreadyRequested is set only after a send. A blank user name therefore leaves
                // the request pending, and the next UserDefinitionUpdate retries it.
                if (string.IsNullOrEmpty(userName) == false)
                {
                    fixMessage.Set(FixTag.SenderCompID, userName);
                    _ExchangeData.SendMessage(fixMessage, _userManager.InstrumentServerName, 1);
                    alreadyRequested = true;
                }
                else
                {
                    Logger.Log(LogLevel.Error, "Exchange data request failed. Username is blank or null.");
                }
            }
            else
            {
                // When logged off, subscribers are told to delete every exchange downloaded so
                // far.
                DeleteDownloadedExchanges();
            }

            _loggedOn = _userManager.LogonStatus;

        }

        /// <summary>
        /// Delete downloaded exchange definitions.
        /// </summary>
        private void DeleteDownloadedExchanges()
        {
            lock (SyncRoot)
            {
                // Delete notices are raised only when someone is subscribed, but the dictionary is
                // cleared either way.
                if (OnFixUpdate != null)
                {
                    foreach (string ExID in _Exchanges.Keys)
                    {
                        DeleteExchange(ExID);
                    }
                }

                // Clear downloaded exchange dictionary
                _Exchanges.Clear();

            }
        }
        public void CancelRequest()
        {
        }
        #endregion

        #region Events

        private void _um_UpdateEvent(IUpdate param)
        {
            // Only UserDefinitionUpdate payloads are acted on; other IUpdate types are ignored.
            UserDefinitionUpdate userDefinitionUpdate = param as UserDefinitionUpdate;

            if (userDefinitionUpdate != null)
            {
                // Also asks again when the update carries InstrumentServerPermission, even if the
                // logon state is unchanged, and while no request has gone out yet.
                if (!alreadyRequested || _loggedOn != _userManager.LogonStatus ||
                    userDefinitionUpdate.Contains(FixTag.InstrumentServerPermission))
                {
                    RequestData();
                }
            }
        }

        private void ExchangeData_UpdateEvent(IL2Message Args)
        {
            // Without subscribers the reply is dropped entirely. The exchange dictionary is not
            // updated, and DownloadComplete is not set even by the final reply.
            if (OnFixUpdate == null)
                return;

            try
            {
                FixMessage fixMessage = Args as FixMessage;

                if (fixMessage != null)
                {
                    string str = null;
                    // If this is an Exchange Definition response
                    if (fixMessage.TryGet(FixTag.MsgType, out str) && (str == "Ue"))
                    {
                        lock (SyncRoot)
                        {
                            // A reply without ExchangeSymbol yields a null ID, which
                            // Dictionary.ContainsKey rejects with ArgumentNullException. The catch
                            // below logs it, and that message is not forwarded.
                            string exchangeID = ExchangeID(fixMessage);
                            bool Deleted = IsDeleted(fixMessage);
                            // A new ID that is not deleted is added, and a deletion of a known ID
                            // removes it. A repeat of a known live ID changes nothing, and a
                            // deletion of an unknown ID is ignored.
                            if (_Exchanges.ContainsKey(exchangeID))
                            {
                                if (Deleted)
                                {
                                    // Remove exchange from internal dictionary
                                    _Exchanges.Remove(exchangeID);
                                }
                            }
                            else
                            {
                                if (!Deleted)
                                {
                                    // Add exchange to internal dictionary
                                    _Exchanges.Add(exchangeID, exchangeID);
                                }
                            }
                        }

                        // Every "Ue" reply is forwarded, deletions and repeats included, after the
                        // lock has been released.
                        OnFixUpdate(this, new EventArgs<FixMessage>(fixMessage));

                        if (!_downloadComplete)
                        {
                            // Example: if replies arrive for exchanges A, B and C and the third
                            // also carries ExchDownloadDone="Y", subscribers get three OnFixUpdate
                            // calls followed by one OnDownloadComplete call.
                            if (fixMessage.TryGet(FixTag.ExchDownloadDone, out str) && (str == "Y"))
                            {
                                _downloadComplete = true;
                                if (OnDownloadComplete != null)
                                {
                                    OnDownloadComplete();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from parsing and from OnFixUpdate or OnDownloadComplete handlers are
                // logged here and do not propagate to the InterestHandler.
                Logger.LogError("Error parsing Exchange Definition Data", ex);
                if (Args != null)
                    Logger.LogError("Input message : " + Args.ToString());
            }
        }

        /// <summary>
        /// Lock taken by DeleteDownloadedExchanges and ExchangeData_UpdateEvent around every access
        /// to _Exchanges.
        /// </summary>
        protected object SyncRoot
        {
            get { return _syncRoot; }
        }
        #endregion

        #region internal methods

        //====================================================================
        // Fix extraction convenience methods
        //====================================================================

        /// <summary>
        /// Raises a deletion update for a downloaded exchange definition.
        /// </summary>
        /// <param name="strExchangeID">The exchange ID of the exchange to delete</param>
        private void DeleteExchange(string strExchangeID)
        {
            if (OnFixUpdate == null)
                return;

            // The synthetic message carries only MsgType, ExchangeSymbol and Delete="Y", the same
            // fields that ExchangeID and IsDeleted read from server replies.
            FixMessage fixMessage = new FixMessage();
            fixMessage.Set(FixTag.MsgType, "Ue");
            fixMessage.Set(FixTag.ExchangeSymbol, strExchangeID);
            fixMessage.Set(FixTag.Delete, "Y");
            OnFixUpdate(this, new EventArgs<FixMessage>(fixMessage));
        }

        /// <summary>
        /// Determines if an Exchange Definition message indicates the exchange has been deleted.
        /// </summary>
        /// <param name="msg">The FixMessage to check for deletion.</param>
        /// <returns></returns>
        private bool IsDeleted(FixMessage msg)
        {
            string str = null;
            if (msg.TryGet(FixTag.Delete, out str))
            {
                // Only the exact value "Y" counts as deleted; a missing tag or any other value
                // means the exchange is live.
                if (str == "Y")
                {
                    return true;
                }
            }
            return false;
        }

        private string ExchangeID(FixMessage msg)
        {
            string str = null;
            if (msg.TryGet(FixTag.ExchangeSymbol, out str))
            {
                return (str);
            }
            // Returns null when the ExchangeSymbol tag is absent.
            return null;
        }

        #endregion
    }
}
