/*
 * Requests tick matrices from the instrument server over FIX and hands the parsed replies to
 * subscribers. Requests go by currency or by matrix name. While the user is logged off they are
 * queued per key with the latest version, and the user manager's update event flushes both queues
 * once logon status is true. Each key is sent at most once for the life of the object. Replies of
 * type "Um" carry XML that is parsed into TickMatrixBoundsCollection objects and passed to the
 * delegate registered for the reply's segment or matrix name.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Xml;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;

#endregion

namespace CALRIRIX.Business
{
    public class TickMatrixRequester : IDisposable
    {
        private readonly IUserManager _userManager;

        /// <summary>
        /// Binds to the shared UserManager instance; the other constructor accepts any
        /// IUserManager.
        /// </summary>
        internal TickMatrixRequester() : this(UserManager.Instance)
        {
        }

        /// <summary>
        /// Requests queued while logged off, keyed by currency symbol (first map) or by matrix name
        /// (second map), each mapped to the requested version.
        /// </summary>
        private readonly Dictionary<string, string> _pendingRequests = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _pendingRequestsByName = new Dictionary<string, string>();
        private readonly InterestHandler _instrumentData = new InterestHandler(InterestGroup.InstrumentData);
        /// <summary>
        /// Keys already sent, by currency and by name. Only the presence of a key matters; the
        /// stored value is always 0.
        /// </summary>
        private readonly Dictionary<string, int> reqsByCurr = new Dictionary<string, int>();
        private readonly Dictionary<string, int> reqsByName = new Dictionary<string, int>();
        private bool _disposed = false;

        /// <summary>
        /// Handlers are attached here and detached only by Dispose(true). An undisposed requester
        /// therefore stays reachable through the user manager's event.
        /// </summary>
        internal TickMatrixRequester(IUserManager userManager)
        {
            _userManager = userManager;
            _userManager.UpdateEvent += _um_UpdateEvent;
            _instrumentData.UpdateEvent += _InstrumentData_UpdateEvent;
        }

        /// <summary>
        /// The finalizer passes false, which skips detaching handlers and only marks the object
        /// disposed.
        /// </summary>
        ~TickMatrixRequester()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Fires on any user-manager update. Pending requests flush only when logon status is true,
        /// so updates that arrive while logged off leave the queues intact.
        /// </summary>
        private void _um_UpdateEvent(IUpdate param)
        {
            if (_userManager.LogonStatus)
            {
                UpdatePendingRequests();
            }
        }

        /// <summary>
        /// Each queue is sent and cleared under its own lock, so requests queued at the same time
        /// wait for the flush. A queued key that was already sent earlier is dropped by
        /// SendFixMessage.
        /// </summary>
        private void UpdatePendingRequests()
        {
            lock (_pendingRequests)
            {
                foreach (KeyValuePair<string, string> request in _pendingRequests)
                {
                    ReallyRequestTickMatrix(request.Key, request.Value);
                }
                _pendingRequests.Clear();
            }

            lock (_pendingRequestsByName)
            {
                foreach (KeyValuePair<string, string> request in _pendingRequestsByName)
                {
                    ReallyRequestTickMatrixByName(request.Key, request.Value);
                }
                _pendingRequestsByName.Clear();
            }
        }
        
        private void ReallyRequestTickMatrix(string strSymbolSfx, string strVersion)
        {
            SendFixMessage(strSymbolSfx, false, strVersion);
        }

        private void ReallyRequestTickMatrixByName(string tickMatrixName, string strVersion)
        {
            SendFixMessage(tickMatrixName, true, strVersion);
        }

        /// <summary>
        /// The first request per key goes out; later ones are dropped by the reqsBy maps, whatever
        /// version they ask for. Each map is checked and updated under its own lock.
        /// </summary>
        private void SendFixMessage(string key, bool useName, string strVersion)
        {
            if (useName)
            {
                lock (reqsByName)
                if (!reqsByName.ContainsKey(key))
                {
                    reqsByName.Add(key, 0);
                    SendTickMatrixRequest(FixTag.UnderlyingSymbol_5138, key, strVersion);
                }                
            }
            else
            {
                lock (reqsByCurr)
                if (!reqsByCurr.ContainsKey(key))
                {
                    reqsByCurr.Add(key, 0);
                    SendTickMatrixRequest(FixTag.Currency_65, key, strVersion);
                }                
            }
        }

        /// <summary>
        /// Builds a UM request holding the sender, the key under the given tag (currency or
        /// underlying symbol) and the version. It then sends the request to the user manager's
        /// instrument server.
        /// </summary>
        private void SendTickMatrixRequest(FixTag tag, string key, string version)
        {
            FixMessage m = new FixMessage();
            m.Set(FixTag.MsgType_35, "UM");
            m.Set(FixTag.SenderCompID_49, _userManager.UserName);
            m.Set(tag, key);
            m.Set(FixTag.TickMatrixVersion_20003, version);

            Logger.Log(LogLevel.INFORMATION, "TickMatrixRequest: " + m.ToString());
            _instrumentData.SendMessage(m, _userManager.InstrumentServerName, 1u);
        }

        /// <summary>
        /// Sends at once when logged on. Otherwise it queues the name, replacing the version of any
        /// earlier queued request for it, so only the last version is sent at flush.
        /// </summary>
        internal void RequestTickMatrixByName(string tickMatrixName, string strVersion)
        {
            if (_userManager.LogonStatus)
            {
                ReallyRequestTickMatrixByName(tickMatrixName, strVersion);
            }
            else
            {
                lock (_pendingRequestsByName)
                {
                    if (!_pendingRequestsByName.ContainsKey(tickMatrixName))
                    {
                        _pendingRequestsByName.Add(tickMatrixName, strVersion);
                    }
                    else
                    {
                        _pendingRequestsByName[tickMatrixName] = strVersion;
                    }
                }
            }
        }

        /// <summary>
        /// Currency counterpart of RequestTickMatrixByName; the key goes out in the Currency tag.
        /// </summary>
        internal void RequestTickMatrix(string strSymbolSfx, string strVersion)
        {
            if (_userManager.LogonStatus)
            {
                ReallyRequestTickMatrix(strSymbolSfx, strVersion);
            }
            else
            {
                lock (_pendingRequests)
                {
                    if (!_pendingRequests.ContainsKey(strSymbolSfx))
                    {
                        _pendingRequests.Add(strSymbolSfx, strVersion);
                    }
                    else
                    {
                        _pendingRequests[strSymbolSfx] = strVersion;
                    }
                }
            }
        }

        private void _InstrumentData_UpdateEvent(IL2Message Args)
        {
            // Forces en-GB on this thread before parsing, so decimal.TryParse and double.TryParse
            // in the processors read '.' as the decimal separator. The change remains for later
            // work on the same thread.
            if (Thread.CurrentThread.CurrentCulture.Name != "en-GB")
            {
                var culture = new CultureInfo("en-GB");
                Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture = culture;
            }

            try
            {
                if (Args is FixMessage)
                {
                    FixMessage fm = (FixMessage)Args;
                    // The reply type is compared case-sensitively with "Um", which differs in case
                    // from the "UM" request; any other message returns here.
                    if (fm.Get(FixTag.MsgType_35) != "Um")
                        return;

                    XmlDocument xdoc = new XmlDocument();
                    xdoc.LoadXml(fm.Get(FixTag.XMLData_58));
                    // Only the first DOC/Matrix node is read. A Name attribute marks a reply to a
                    // name request; otherwise the node is treated as a currency reply.
                    XmlNode parentNode = xdoc.SelectSingleNode("DOC/Matrix");

                    if (parentNode != null)
                    {
                        if (parentNode.Attributes["Name"] != null)
                        {
                            ProcessNameFixMessageXML(parentNode);
                        }
                        else
                        {
                            ProcessSymbolSfxFixMessageXML(parentNode);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // A missing attribute or child node throws, which ends processing of the whole
                // message here with nothing delivered to subscribers.
                Logger.LogError("Error getting tick matrix", err);
            }
        }

        /// <summary>
        /// Groups the LowerBound nodes under each Currency node into one collection per currency
        /// mapped by CurrencyMappingFactory. Repeated Currency nodes for the same currency merge
        /// into one collection.
        /// </summary>
        private void ProcessSymbolSfxFixMessageXML(XmlNode parentNode)
        {
            if (parentNode != null)
            {
                string segment = parentNode.Attributes["Segment"].Value;
                Dictionary<Currency, TickMatrixBoundsCollection> bounds = new Dictionary<Currency, TickMatrixBoundsCollection>();

                foreach (XmlNode currNode in parentNode.SelectNodes("Currency"))
                {
                    string currString = currNode.Attributes["value"].Value;
                    Currency curr = CurrencyMappingFactory.Instance.GetCurrency(currString);

                    TickMatrixBoundsCollection collection = null;
                    if (!bounds.TryGetValue(curr, out collection))
                    {
                        collection = new TickMatrixBoundsCollection(curr);
                        bounds.Add(curr, collection);
                    }

                    if (collection != null)
                    {
                        foreach (XmlNode lowerBoundNode in currNode.SelectNodes("LowerBound"))
                        {
                            decimal tickSizeDecimal;

                            // A bound whose tick size or lower bound fails to parse is skipped. A
                            // missing TickSize, Deleted or Version node instead throws and aborts
                            // the message.
                            if (!decimal.TryParse(lowerBoundNode.SelectSingleNode("TickSize").Attributes["value"].Value, out tickSizeDecimal))
                            {
                                continue;
                            }

                            double lowerBoundDouble;

                            if (!double.TryParse(lowerBoundNode.Attributes["value"].Value, out lowerBoundDouble))
                            {
                                continue;
                            }

                            string deletedString = lowerBoundNode.SelectSingleNode("Deleted").Attributes["value"].Value;
                            string versionString = lowerBoundNode.SelectSingleNode("Version").Attributes["value"].Value;

                            TickMatrixBound bound = new TickMatrixBound(lowerBoundDouble, tickSizeDecimal, versionString);
                            // Only "N" means live; any other value, such as "Y" or empty, marks
                            // the bound deleted.
                            if (deletedString != "N")
                            {
                                bound.Deleted = true;
                            }

                            collection.UpdateBoundsWith(bound);
                        }
                    }
                }

                if (Logger.IsDebugEnabled())
                    Logger.LogDebug(" TickMatrixBoundsInvoker <--");

                TickMatrixBoundsKeyDelegate<Currency> del = null;

                // If the lock is not obtained, del stays null and this update is dropped without
                // being logged.
                using (TimedAccessLock<object> tal = new TimedAccessLock<object>(currSubscribersPadLock, 60000))
                {
                    if (tal.LockSuccessful)
                    {
                        currSubscribers.TryGetValue(segment, out del);
                    }
                }

                // The subscriber runs outside the lock, on the thread that raised the instrument
                // update.
                if (del != null)
                {
                    del(segment, bounds);
                }

                if (Logger.IsDebugEnabled())
                    Logger.LogDebug(" TickMatrixBoundsInvoker -->");
            }
        }

        /// <summary>
        /// Name replies use Minimum and Increment nodes in place of LowerBound and TickSize. The
        /// single collection is wrapped in a dictionary keyed by name, so subscribers receive the
        /// same shape as currency replies.
        /// </summary>
        private void ProcessNameFixMessageXML(XmlNode parentNode)
        {
            if (parentNode != null)
            {
                string name = parentNode.Attributes["Name"].Value;
                TickMatrixBoundsCollection bounds = new TickMatrixBoundsCollection(name);
                Dictionary<string, TickMatrixBoundsCollection> matrices = new Dictionary<string, TickMatrixBoundsCollection>();
                matrices.Add(name, bounds);

                foreach (XmlNode lowerBoundNode in parentNode.SelectNodes("Minimum"))
                {
                    decimal tickSizeDecimal;

                    if (!decimal.TryParse(lowerBoundNode.SelectSingleNode("Increment").Attributes["value"].Value, out tickSizeDecimal))
                    {
                        continue;
                    }

                    double lowerBoundDouble;

                    if (!double.TryParse(lowerBoundNode.Attributes["value"].Value, out lowerBoundDouble))
                    {
                        continue;
                    }

                    string deletedString = lowerBoundNode.SelectSingleNode("Deleted").Attributes["value"].Value;
                    string versionString = lowerBoundNode.SelectSingleNode("Version").Attributes["value"].Value;

                    TickMatrixBound bound = new TickMatrixBound(lowerBoundDouble, tickSizeDecimal, versionString);
                    if (deletedString != "N")
                    {
                        bound.Deleted = true;
                    }

                    bounds.UpdateBoundsWith(bound);
                }

                Logger.LogDebug("TickMatrixBoundsInvoker <--");

                TickMatrixBoundsKeyDelegate<string> del = null;

                using (TimedAccessLock<object> tal = new TimedAccessLock<object>(stringSubscribersPadLock, 60000))
                {
                    if (tal.LockSuccessful)
                    {
                        stringSubscribers.TryGetValue(name, out del);
                    }
                }

                if (del != null)
                {
                    del(name, matrices);
                }

                Logger.LogDebug(" TickMatrixBoundsInvoker -->");
            }
        }

        /// <summary>
        /// Detaches handlers, disposes the interest handler and clears the queues only when
        /// disposing is true; a second call does nothing.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Removing a newly built delegate still works because delegates compare equal
                    // by target and method.
                    _userManager.UpdateEvent -= new SingleParamDelegate<IUpdate>(_um_UpdateEvent);

                    if (_instrumentData != null)
                    {
                        _instrumentData.Dispose();
                        _instrumentData.UpdateEvent -= new InterestHandler.OnUpdate(_InstrumentData_UpdateEvent);
                    }

                    lock (_pendingRequestsByName)
                    {
                        if (_pendingRequestsByName != null)
                            _pendingRequestsByName.Clear();
                    }

                    lock (_pendingRequests)
                    {
                        if (_pendingRequests != null)
                            _pendingRequests.Clear();
                    }
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The first argument is the segment for currency replies or the matrix name for name
        /// replies.
        /// </summary>
        public delegate void TickMatrixBoundsKeyDelegate<T>(string strSymbol, Dictionary<T, TickMatrixBoundsCollection> collection);

        private Dictionary<string, TickMatrixBoundsKeyDelegate<Currency>> currSubscribers = new Dictionary<string, TickMatrixBoundsKeyDelegate<Currency>>();
        private object currSubscribersPadLock = new object();

        /// <summary>
        /// Only the first delegate per segment is kept, and later subscriptions for it are ignored.
        /// A lock timeout only writes a debug log.
        /// </summary>
        public void SubscribeToTickMatrixBoundsEvent(string segmentID, TickMatrixBoundsKeyDelegate<Currency> theDel)
        {
            using (TimedAccessLock<object> tal = new TimedAccessLock<object>(currSubscribersPadLock, 60000))
            {
                if (tal.LockSuccessful)
                {
                    if (!currSubscribers.ContainsKey(segmentID))
                    {
                        currSubscribers.Add(segmentID, theDel);
                    }
                }
                else
                {
                    if (Logger.IsDebugEnabled())
                        Logger.LogDebug("Unable To Add TickMatrix For " + segmentID);
                }
            }
        }

        private Dictionary<string, TickMatrixBoundsKeyDelegate<string>> stringSubscribers = new Dictionary<string, TickMatrixBoundsKeyDelegate<string>>();
        private object stringSubscribersPadLock = new object();

        /// <summary>
        /// Name-keyed counterpart: the first delegate registered for a matrix name is kept.
        /// </summary>
        public void SubscribeToTickMatrixBoundsEvent(string tickMatrixName, TickMatrixBoundsKeyDelegate<string> theDel)
        {
            using (TimedAccessLock<object> tal = new TimedAccessLock<object>(stringSubscribersPadLock, 60000))
            {
                if (tal.LockSuccessful)
                {
                    if (!stringSubscribers.ContainsKey(tickMatrixName))
                    {
                        stringSubscribers.Add(tickMatrixName, theDel);
                    }
                }
                else
                {
                    if (Logger.IsDebugEnabled())
                        Logger.LogDebug("Unable To Add TickMatrix For " + tickMatrixName);
                }
            }
        }
    }
}
