using System.Collections.Generic;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business.Dictionary.Hierarchy
{
    /// <summary>
    /// Asks the instrument server for instrument hierarchy data and hands on each block it sends.
    /// Request: MsgType "UDBH" with SenderCompID (user), ReqId, Version (highest version held) and
    /// a NoRelatedSym group of SymbolSfx (exchange) and Version (version held for it; 0 asks for
    /// all of it). Replies: MsgType "UDBH" with the same ReqId, XMLData holding one block (an XML
    /// document whose child elements are SYMBOL_ENTRY) and LastFragment "Y" on the last one.
    /// </summary>
    public class DBHHierarchyRequester : IDBHHierarchyRequester
    {
        private const string MsgType = "UDBH";

        private static readonly Logger _logger = new Logger(typeof(DBHHierarchyRequester));

        private readonly IUserManager _userManager;
        private readonly InterestHandler _instrumentData;
        private readonly HashSet<string> _pendingRequests = new HashSet<string>();
        private readonly object _syncRoot = new object();
        private uint _lastRequestId;
        private bool _disposed;

        public event DBHHierarchyUpdate HierarchyUpdateReceivedEvent;

        public DBHHierarchyRequester() : this(UserManager.Instance)
        {
        }

        public DBHHierarchyRequester(IUserManager userManager)
        {
            _userManager = userManager;
            _instrumentData = new InterestHandler(InterestGroup.InstrumentData);
            _instrumentData.UpdateEvent += OnInstrumentData;
        }

        /// <summary>
        /// Sends one request for the exchanges given; none given, nothing is sent.
        /// </summary>
        public void RequestDBHExchangeDeltas(Dictionary<string, long> dictionary, long maxVersion)
        {
            if (_disposed || dictionary == null || dictionary.Count == 0) return;

            var userName = _userManager.UserName;
            if (string.IsNullOrEmpty(userName))
            {
                _logger.Error("Hierarchy request not sent. Username is blank or null.");
                return;
            }

            string requestId;
            lock (_syncRoot)
            {
                requestId = (++_lastRequestId).ToString();
                _pendingRequests.Add(requestId);
            }

            var request = new FixMessage();
            request.Set(FixTag.MsgType, MsgType);
            request.Set(FixTag.SenderCompID, userName);
            request.Set(FixTag.ReqId, requestId);
            request.Set(FixTag.Version, maxVersion.ToString());

            var exchanges = new FixComplexEntry(FixTag.NoRelatedSym, dictionary.Count.ToString());
            foreach (var item in dictionary)
            {
                var group = new FixSimpleEntrySortedDictionary();
                group.Dictionary.Add(FixTag.SymbolSfx, new FixSimpleEntry(FixTag.SymbolSfx, item.Key));
                group.Dictionary.Add(FixTag.Version, new FixSimpleEntry(FixTag.Version, item.Value.ToString()));
                exchanges.Add(group);
            }
            request.Set(exchanges);

            _logger.Info("Requesting hierarchy for {0} exchange(s), request {1}", dictionary.Count, requestId);
            _instrumentData.SendMessage(request, _userManager.InstrumentServerName, 1);
        }

        private void OnInstrumentData(IL2Message message)
        {
            var fixMessage = message as FixMessage;
            if (fixMessage == null) return;

            string msgType;
            if (!fixMessage.TryGet(FixTag.MsgType, out msgType) || msgType != MsgType) return;

            string requestId;
            fixMessage.TryGet(FixTag.ReqId, out requestId);

            string lastFragment;
            var complete = fixMessage.TryGet(FixTag.LastFragment, out lastFragment) && lastFragment == "Y";

            lock (_syncRoot)
            {
                if (requestId == null || !_pendingRequests.Contains(requestId)) return;
                if (complete) _pendingRequests.Remove(requestId);
            }

            string xmlData;
            if (fixMessage.TryGet(FixTag.XMLData, out xmlData) && !string.IsNullOrEmpty(xmlData))
            {
                var handler = HierarchyUpdateReceivedEvent;
                if (handler != null) handler(xmlData, complete);
            }
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;

            _instrumentData.UpdateEvent -= OnInstrumentData;
            _instrumentData.Dispose();
        }
    }
}
