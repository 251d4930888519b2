/*
 * Keeps one process-wide instrument definition service that joins a message requester, an exchange
 * handler and an instrument provider built over an in-memory instrument database. Once User is
 * set, the service waits for the exchange list, marks each viewable exchange as requested and
 * downloads its instruments. Each incoming FIX message then passes through OnRequesterUpdate,
 * which either stores or removes the instrument in the provider and raises update events, or
 * treats a message with no key as an exchange or completion control message. When the last
 * requested exchange reports completion, the service sets DownloadComplete, raises
 * OnDownloadComplete and creates the expiry service. After that, changed instrument keys are
 * collected for five seconds and published through InstrumentVersionChanged, while most other
 * public members pass lookups and searches to the provider.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CALRIRIX.Business.InstrumentDefinition.Core;
using CALRIRIX.Business.InstrumentDefinition.Core.Misc;
using CALRIRIX.Business.Instruments;
using CALRIRIX.Business.InstrumentProviderService.Factory;
using CALRIRIX.Business.InstrumentProviderService.Interface;
using CALRIRIX.Business.SORLookupService;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.ConfigDatabase;
using CALRIRIX.GeneralFunctionLibrary.Extension;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using CALRIRIX.Messaging;
using CALRIRIX.Business.InstrumentDefinition.Interfaces;
using CALRIRIX.Protobuf.Models;
using CALRIRIX.Business.InstrumentDefinition.Updates.NFRsModelUpdates;

namespace CALRIRIX.Business
{
	/// <summary>
	/// Reached only through Instance, since the constructor is private; the field block near the
	/// end holds state shared by the requester callback, the exchange handler callbacks and the
	/// batching timer callback, which runs on a thread-pool thread.
	/// </summary>
	public class InstrumentDefinitionService : IInstrumentDefinitionService
    {

        // Constructor //
        private InstrumentDefinitionService(IUserManager userManager, IConfigDatabase configDatabase, 
                                            IExchangeDefinitionService exchangeDefinitionService, 
                                            ISorLookup sorLookup, 
                                            ISegmentLookup segmentLookup)
        {
            // The in-memory database is not kept in a field; the factory-made provider wraps it,
            // and all later reads and writes go through _instrumentProvider.
            var onMemoryInstrumentProvider = new Instruments.MainInstrumentDB(userManager, configDatabase, exchangeDefinitionService, sorLookup, segmentLookup);
            IInstrumentProviderFactory factory = new InstrumentProviderFactory();
            _instrumentProvider = factory.CreateInstance(InstrumentProviderFactory.InstrumentProviderType.DbRestAdapterProvider,
                                                                onMemoryInstrumentProvider);
            // All instrument and control messages from the requester enter the service through
            // OnRequesterUpdate; Dispose detaches this handler before it cancels the requester.
            _requester = new BusinessProxyInstrumentDefinition_Requester(userManager);
            _requester.OnFixUpdate += OnRequesterUpdate;
            _euroStock = new List<string>();
            // Read once here; for a user who is not a bet-input user, OnRequesterUpdate drops
            // messages whose BetInputStatus is "0", and a later change to the user's flag does not
            // affect this instance.
            _isBetInputUser = userManager.IsBetInputUser;
            var connection = SecomConnection.Instance;
            // Transactional messages for the InstrumentData2 interest go to
            // SecomConnectionOnLrtMessage, which uses them only to patch premium factors on OTC
            // instruments the provider can already return.
            connection.AddInterest("InstrumentData2", InterestGroupType.Transactional, SecomConnectionOnLrtMessage);
        }

        /// <summary>
        /// The SecomConnectionOnLrtMessage method
        /// </summary>
        private void SecomConnectionOnLrtMessage(string strMessageData, string strGroup, int nMsgID, string strFromUser)
        {
            // Messages whose first character is U+0005 are discarded before any FIX parsing; an
            // empty string makes this indexer throw IndexOutOfRangeException.
            if (strMessageData[0] == '\u0005')
                return;

			var message = new FixMessage(strMessageData);
            string msgType;

            // Only MsgType "Ulrt" is acted on; other types, and messages without a MsgType, are
            // ignored.
            if (message.TryGet(FixTag.MsgType, out msgType))
            {
                //Handle OTC data
                if (msgType.Equals("Ulrt"))
                {
                    string triggerType;
                    if (message.TryGet(FixTag.Snapshot, out triggerType) && triggerType == "SnapshotDownload")
                    {
                        // Don't want to do any of this if it's come from the snapshot loop.
                        return;
                    }
                    // The return values of these three TryGet calls are not checked; the null test
                    // below is what decides whether the instrument gets updated.
                    string factor;
                    message.TryGet(FixTag.MFPercent, out factor);
                    string factorType;
                    message.TryGet(FixTag.MFPercentType, out factorType);
                    string symbol;
                    message.TryGet(FixTag.Symbol, out symbol);
                    if (factorType != null && factor != null && symbol != null)
                    {
                        InstrumentDefinitionClass equity;
                        // GetInstrument returns false for an empty symbol without asking the
                        // provider, so an empty Symbol tag also skips the update.
                        var success = GetInstrument(symbol, out equity);
                        if (success)
                        {
                            // Only OTC instruments get the premium factor; the fetched object is
                            // changed directly, and this change raises no update event.
                            if (equity is InstrumentDefinitionOTC)
                            {
                                var otc = equity as InstrumentDefinitionOTC;
                                // The factor type string is turned into the unit value by the
                                // helper before the factor string is converted to a nullable
                                // double.
                                otc.LRPremiumFactorUnit = CALRIRIX.Business.InstrumentDefinition.Core.Misc.InstrumetHelperCls.StringToLRPremiumFactorUnit(factorType);
                                otc.LRPremiumFactor = factor.ConvertTo<double?>(null);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set only in ProcessFixMessge when the last pending exchange reports completion; nothing
        /// in this class sets it back to false.
        /// </summary>
        public bool DownloadComplete
        {
            get { return _downloadComplete; }
        }

        #region private methods

        /// <summary>
        /// The CallOnDownloadComplete method
        /// </summary>
        public void CallOnDownloadComplete()
        {
            // Copying the delegate to a local means a subscriber that detaches between the null
            // check and the call cannot cause a null invocation.
            var handler = OnDownloadComplete;
            if (handler != null)
            {
                handler();
            }
       // The expiry service is created only here, after subscribers are notified, so Start, Stop
       // and Dispose do nothing to it before the first completion; another call would replace it
       // with a new instance.
       _instrumentExpiryService = new InstrumentDefinition.Core.InstrumentExpiryService(this);
        }

        /// <summary>
        /// The ProcessFixMessge method
        /// </summary>
        public void ProcessFixMessge(FixMessage message)
        {
            // Handles control messages that carry no instrument key: MsgType "2" names an exchange
            // to download again, and MsgType "d" with DownloadComplete "Y" reports that one
            // exchange has finished. The value variable is reused, so each TryGet overwrites the
            // previous tag's text.
            string value;
            if (message.TryGet(FixTag.MsgType, out value))
            {
                if (value == "2")
                {
                    if (message.TryGet(FixTag.SymbolSfx, out value))
                    {
                        var exchange = _exchangeHandler.GetExchange(value);
                        if (exchange != null)
                        {
                            // The exchange's stored version is sent with the request, formatted
                            // with the en-GB number format so the text does not depend on the
                            // thread's culture; unknown exchange keys are ignored.
                            _requester.DownloadInstruments(value, exchange.VersionNumber.ToString(CultureInfo.GetCultureInfo("en-GB").NumberFormat));
                        }
                    }
                }
                else if (value == "d")
                {
                    if (message.TryGet(FixTag.DownloadComplete, out value))
                    {
                        if (value == "Y")
                        {
                            string exchangeKey;
                            if (message.TryGet(FixTag.SymbolSfx, out exchangeKey))
                            {
                                // _snapshotRequester is its own lock and is shared with
                                // RequestInstrumentsForExchanges, which fills it. Example: with A
                                // and B pending, completion for A leaves one entry, and completion
                                // for B empties the dictionary and fires the download-complete
                                // path; a repeated or unknown key fails ContainsKey and is
                                // ignored.
                                lock (_snapshotRequester)
                                {
                                    if (_snapshotRequester.ContainsKey(exchangeKey))
                                    {
                                        _snapshotRequester.Remove(exchangeKey);
                                        if (_snapshotRequester.Count == 0)
                                        {
                                            // The flag limits this path to at most one
                                            // OnDownloadComplete and one expiry-service creation.
                                            if (!_downloadComplete)
                                            {
                                                _downloadComplete = true;
                                                // This call runs while the _snapshotRequester lock
                                                // is held, so OnDownloadComplete handlers execute
                                                // inside that lock.
                                                CallOnDownloadComplete();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The OnRequesterUpdate method
        /// </summary>
        private void OnRequesterUpdate(object sender, EventArgs<FixMessage> e)
        {
            // A null message is dropped. The order matters: snapshot messages are diverted first,
            // then the bet-input filter runs, and only after that is the message classified and
            // stored.
            var message = e.Value;
            if (message == null) return;
            string triggerType;

            // Snapshot-download messages go only to SnapshotUpdate subscribers; they are not
            // stored in the provider and are not queued for version-change batching.
            if (message.TryGet(FixTag.Snapshot, out triggerType) && triggerType == "SnapshotDownload")
            {
                OnSnapshotUpdate(message);
                return;
            }

            // For a user who is not a bet-input user, a message with BetInputStatus "0" is
            // discarded before storage; messages without the tag, or with another value, pass
            // through. Bet-input users receive all of them.
            if(!_isBetInputUser)
            {
                string betInputStatus;
                if (message.TryGet(FixTag.BetInputStatus, out betInputStatus))
                {
                    if (betInputStatus == "0")
                    {
                        return;
                    }
                }
            }

            // Get the message factory..
            IInstrumentFactory<FixMessage> msgFactory = GetFactoryBaseOnMsg(message);
            // The primary key decides the route: a non-empty key means an instrument message to
            // store or remove, while a null or empty key sends the message to ProcessFixMessge as
            // a control message.
            var key = msgFactory.GetPrimaryKey(message);
            if (!string.IsNullOrEmpty(key))
            {
                // Only the ISUp factory carries a parsed InstrumentUpdate; for the legacy factory
                // this cast yields null, and each branch below picks its overload on that basis.
                var instrumentUpdateFactory = msgFactory as InstrumentDefinition_UpdateFactory;
                if (instrumentUpdateFactory != null)
                {
                    // With neither an old nor a new hierarchy path, no add, modify or remove event
                    // is raised, and the error is logged only for non-synthetic instruments; the
                    // storage step below still runs.
                    if(string.IsNullOrEmpty(instrumentUpdateFactory.InstrumentUpdate.OldHierarchyPath) &&
                       string.IsNullOrEmpty(instrumentUpdateFactory.InstrumentUpdate.HierarchyPath))
                    {
                        // Synthetic Instruments
                        if(!instrumentUpdateFactory.InstrumentUpdate.Instrument.IgDetails.Synthetic)
                        {
                            Logger.Log(LogLevel.ERROR, $"Instrument Update for {key} contains no path data");
                        }
                    }
                    else
                    {
                        // These events fire before the provider is changed below, so handlers see
                        // the provider as it was before this message.
                        switch (instrumentUpdateFactory.InstrumentUpdate.UpdateType)
                        {
                            case InstrumentUpdate.InstrumentUpdateType.UNKNOWN:
                                Logger.Log(LogLevel.ERROR, $"Instrument Update for {key} contains unknown update type");
                                break;
                            case InstrumentUpdate.InstrumentUpdateType.ADD:
                                OnInstrumentUpdateEventAdded(instrumentUpdateFactory.InstrumentUpdate);
                                break;
                            case InstrumentUpdate.InstrumentUpdateType.MODIFY:
                                OnInstrumentUpdateEventModified(instrumentUpdateFactory.InstrumentUpdate);
                                break;
                            case InstrumentUpdate.InstrumentUpdateType.REMOVE:
                                OnInstrumentUpdateEventRemoved(instrumentUpdateFactory.InstrumentUpdate);
                                break;
                            default:
                                Logger.Log(LogLevel.ERROR, $"Instrument Update for {key} contains unknown update type");
                                break;
                        }
                    }
                }

                // Removal is decided by the factory, apart from UpdateType; a REMOVE-typed update
                // raises InstrumentUpdateEventRemoved above and is removed here only if
                // IsInstrumentRemove also returns true.
                if (msgFactory.IsInstrumentRemove(message))
                {
                    if (instrumentUpdateFactory != null)
                    {
                        _instrumentProvider.RemoveInstrument(instrumentUpdateFactory.InstrumentUpdate);
                    }
                    else
                    {
                        _instrumentProvider.RemoveInstrument(message);
                    }
                    // UpdateEvent1 carries the factory's key with the Delete operation; on the add
                    // path, AddToMyInstruments supplies the key instead.
                    OnUpdateEvent1(new UpdateEventArgs(key, UpdateEventArgs.OP.Delete));
                }
                else
                {
                    if (instrumentUpdateFactory != null)
                    {
                        AddToMyInstruments(instrumentUpdateFactory.InstrumentUpdate);
                    } 
                    else
                    {
                        AddToMyInstruments(key, message);
                    }
                }

                // Version changes are queued only after the initial download has completed, so
                // instruments that arrive during the bulk load do not each join a batched
                // notification.
                if(_downloadComplete)
                {
                    AddInstrumentVersionChangedToOutgoingEventQueue(key);
                }
            }
            else
            {
                // Messages without a key include exchange notifications and per-exchange
                // completion markers.
                ProcessFixMessge(message);
            }
        }

        /// <summary>
        /// Chooses the parser by MsgType: "ISUp" messages from the newer update layer use
        /// InstrumentDefinition_UpdateFactory, and any other type or a missing MsgType falls back
        /// to the legacy FIX factory. A new factory instance is created for each message.
        /// </summary>
        private IInstrumentFactory<FixMessage> GetFactoryBaseOnMsg(FixMessage message)
        {
            string msgType;

            // this handles instrument updates from the NFRs based business layer
            if (message.TryGet(FixTag.MsgType, out msgType) && msgType == "ISUp")
            {
                return new InstrumentDefinition_UpdateFactory();
            }

            // This handles instruments Fix tag updates from the legacy business layer.
            return new InstrumentDefinition_MsgFactory();
        }

        /// <summary>
        /// Runs on a thread-pool thread when the timer fires. Swapping the list under the lock
        /// hands the whole batch to this callback while new keys go into a fresh list; disarming
        /// the timer and clearing the flag let the next key arm it again.
        /// </summary>
        private void InstrumentVersionChangedOutgoingTimerCallback(object state)
        {
            List<string> updatedInstrumentsList = null;
            lock (_instrumentsThatHaveUpdatedLock)
            {
                updatedInstrumentsList = _instrumentsThatHaveUpdated;

                _instrumentsThatHaveUpdated = new List<string>();
                _instrumentVersionChangedToOutgoingTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                _instrumentVersionChangedToOutgoingTimerActiveFlag = false;
            }
            // The event is raised outside the lock, so a slow handler does not block
            // AddInstrumentVersionChangedToOutgoingEventQueue; the handler receives the
            // swapped-out list, which this class no longer touches.
            OnInstrumentVersionChanged(this, updatedInstrumentsList);
        }

        /// <summary>
        /// Collects keys for the next batch. Example: keys X at 0 ms, Y at 1200 ms and X again at
        /// 3000 ms all go into one list, because only the first call arms the timer; at about 5000
        /// ms subscribers receive [X, Y, X], with the duplicate kept.
        /// </summary>
        private void AddInstrumentVersionChangedToOutgoingEventQueue(string key)
        {
            lock (_instrumentsThatHaveUpdatedLock)
            {
                _instrumentsThatHaveUpdated.Add(key);
                if (!_instrumentVersionChangedToOutgoingTimerActiveFlag)
                {
                    // One-shot timing: due in 5000 ms with an infinite period, so the timer fires
                    // once per batch.
                    _instrumentVersionChangedToOutgoingTimer.Change(5000, System.Threading.Timeout.Infinite);
                    _instrumentVersionChangedToOutgoingTimerActiveFlag = true;
                }
            }
        }

        private void OnInstrumentVersionChanged(InstrumentDefinitionService instrumentDefinitionService, List<string> instrumentsThatHaveUpdatedEventData)
        {
            var Evt = InstrumentVersionChanged;
            if (Evt != null)
            {
                Evt(instrumentDefinitionService, new InstrumentVersionChangedEventArgs(instrumentsThatHaveUpdatedEventData));
            }
        }

        /// <summary>
        /// The AddToMyInstruments method
        /// </summary>
        private void AddToMyInstruments(string key, FixMessage instrumentUpdateMessage)
        {
            // The legacy overload stores the raw FIX message in the provider and announces the key
            // that the factory produced.
            _instrumentProvider.AddInstrumentUpdate(instrumentUpdateMessage);

            OnUpdateEvent1(new UpdateEventArgs(key, UpdateEventArgs.OP.Add));
        }

        /// <summary>
        /// The ISUp overload takes the key from the instrument's identifier value, not from the
        /// factory's primary key.
        /// </summary>
        private void AddToMyInstruments(InstrumentUpdate instrumentUpdate)
        {
            _instrumentProvider.AddInstrumentUpdate(instrumentUpdate);

            OnUpdateEvent1(new UpdateEventArgs(instrumentUpdate.Instrument.Identifier.Value, UpdateEventArgs.OP.Add));
        }

        /// <summary>
        /// Called from the User setter. Subscribing to OnDownloadComplete before checking
        /// DownloadComplete covers both orders: if the exchange list is already complete, the
        /// direct call requests instruments, and if it completes later, the event does.
        /// _downloadRequested inside RequestInstrumentsForExchanges stops the two paths from
        /// requesting twice.
        /// </summary>
        private void Initialise()
        {
            lock (_exchangeHandlerLock)
            {
                _exchangeHandler = new ExchangeDefinition_Handler();
                _exchangeHandler.ExchangeUpdateEvent +=
                    OnExchangeEvent;
                _exchangeHandler.OnDownloadComplete += RequestInstrumentsForExchanges;
            }

            //Check if this is already downloaded and do stuff if it has
            if (_exchangeHandler.DownloadComplete)
            {
                RequestInstrumentsForExchanges();
            }
            // A timer created with only a callback starts disarmed;
            // AddInstrumentVersionChangedToOutgoingEventQueue arms it.
            _instrumentVersionChangedToOutgoingTimer = new System.Threading.Timer(InstrumentVersionChangedOutgoingTimerCallback);
        }

        /// <summary>
        /// The OnExchangeEvent method
        /// </summary>
        private void OnExchangeEvent(IUpdate update)
        {
            // Exceptions are logged and swallowed here, so a failing exchange update does not
            // propagate back into the exchange handler.
            try
            {
                lock (_exchangeHandlerLock)
                {
                    // Exchange updates are ignored until the exchange list is complete and the
                    // initial instrument request has been made; that request reads the full
                    // exchange list, which covers earlier changes.
                    if (_exchangeHandler.DownloadComplete && _downloadRequested)
                    {
                        var exchangeUpdate = update as ExchangeDefinitionUpdate;
                        if (exchangeUpdate != null)
                        {
                            Logger.Log(LogLevel.INFO, "New Exchange" + exchangeUpdate.Exchange.DisplayName);
                            // A deleted exchange, or one the user can no longer view, has its
                            // instruments removed, and a viewable one is downloaded again; neither
                            // path touches _snapshotRequester, so neither affects
                            // DownloadComplete.
                            if (exchangeUpdate.Deleted || !exchangeUpdate.Exchange.CanViewInstruments)
                            {
                                RemoveExchange(exchangeUpdate.Exchange);
                            }
                            else if (exchangeUpdate.Exchange.CanViewInstruments)
                            {
                                AddExchange(exchangeUpdate.Exchange);
                            }

                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(LogLevel.ERROR, "Error Updating Exchanges", e);
            }
        }

        /// <summary>
        /// Turns each symbol in the exchange's segments into a synthetic "d" message with Delisted
        /// "Y" and passes it to InjectMessage, so removal follows the same path and raises the same
        /// events as a requester message.
        /// </summary>
        private void RemoveExchange(ExchangeDefinition oldexchange)
        {
            var segIds = oldexchange.GetSegmentIDs();
            var symbols = _instrumentProvider.GetSymbolsForTheseSegments(segIds);

            // We need to aggregate them in a list since the inject message
            // can cause the collection to be modified. 
            var deletemessages = new List<FixMessage>();
            foreach (var symbol in symbols)
            {
                var message = new FixMessage();
                message.Set(FixTag.MsgType, "d");
                message.Set(FixTag.Symbol, symbol);
                message.Set(FixTag.Delisted, "Y");
                deletemessages.Add(message);
            }

            foreach (var message in deletemessages)
            {
                InjectMessage(message);
            }

        }

        /// <summary>
        /// The AddExchange method
        /// </summary>
        private void AddExchange(ExchangeDefinition newexchange)
        {
            // Only sends the request; the instruments arrive later through OnRequesterUpdate.
            DownloadExchangeData(newexchange);
        }

        /// <summary>
        /// The DownloadExchangeData method
        /// </summary>
        private void DownloadExchangeData(ExchangeDefinition exch)
        {
            if (exch == null) return;
            var key = exch.GetPrimaryKey();
            string version;
            try
            {
                // If formatting the version throws, the error is logged and "0" is sent as the
                // version instead.
                version = exch.VersionNumber.ToString(CultureInfo.GetCultureInfo("en-GB").NumberFormat);
            }
            catch (Exception e)
            {
                Logger.Log(LogLevel.ERROR, "Failed to load instrument: " + e);
                version = "0";
            }
            _requester.DownloadInstruments(key, version);
        }

        /// <summary>
        /// The RequestInstrumentsForExchanges method
        /// </summary>
        private void RequestInstrumentsForExchanges()
        {
            // _downloadRequested is never reset here, so after the first successful call exchanges
            // stays null and nothing below runs again.
            ExchangeDefinitionCollection exchanges = null;
            lock (_exchangeHandlerLock)
            {
                if (_exchangeHandler.DownloadComplete && !_downloadRequested)
                {
                    _downloadRequested = true;
                    exchanges = _exchangeHandler.GetExchanges();
                }
            }
            if (exchanges != null)
            {
                Logger.Log(LogLevel.INFO, "Beginning Instrument download for exchanges (" +
                                            exchanges.Count + ")");
                // Three passes over the viewable exchanges: the first marks each as Requesting and
                // collects segment IDs, the second copies the provider's highest stored version
                // for each segment into the exchange record, and the third counts the exchanges
                // and requests them.
                var segids = new List<string>();
                foreach (var entry in exchanges)
                {
                    if (entry.Value.CanViewInstruments)
                    {
                        lock (_snapshotRequester)
                        {
                            // An exchange key that is already present is just reset to Requesting,
                            // so each exchange appears once in the dictionary.
                            if (_snapshotRequester.ContainsKey(entry.Value.GetPrimaryKey()))
                            {
                                _snapshotRequester[entry.Value.GetPrimaryKey()] = InstrumentDefinitionRequest.Requesting;
                            }
                            else
                            {
                                _snapshotRequester.Add(entry.Value.GetPrimaryKey(), InstrumentDefinitionRequest.Requesting);
                            }
                        }
                        // Run through all the segment IDs and get the 
                        // current highest version number for instruments
                        // for that ID, then force that version number
                        // to replace the one cached in the exchange record.
                        var newSegids = entry.Value.GetSegmentIDs();
                        segids.AddRange(newSegids);
                    }

                }

                // One bulk lookup covers all segments. Example: for exchange E with segments s1
                // and s2 and a result of {s1: "12"}, UpdateVersionNumber("12") is called for s1
                // only and s2 leaves the record unchanged; DownloadExchangeData later reads the
                // version to send from that record.
                var newVersionNumbers = _instrumentProvider.GetHighestVersionNumberForTheseSegIDs(segids);

                // Now go through again and update if required.
                foreach (var entry in exchanges)
                {
                    if(entry.Value.CanViewInstruments)
                    {
                        var newSegids = entry.Value.GetSegmentIDs();
                        foreach(var segid in newSegids)
                        {
                            string version;
                            if(newVersionNumbers.TryGetValue(segid, out version))
                            {
                                entry.Value.UpdateVersionNumber(version);
                            }
                        }

                    }
                }
                var requests = new List<ExchangeDefinition>();
                foreach (var entry in exchanges)
                {
                    if (entry.Value.CanViewInstruments)
                    {
                        // ExchangeCounter.Requested goes up once for each viewable exchange before
                        // any request is sent.
                        ExchangeCounter.Instance.Requested++;
                        requests.Add(entry.Value);
                    }
                }
                // Requests are sent after the counting loop, one per viewable exchange; their
                // completion markers then remove entries from _snapshotRequester in
                // ProcessFixMessge.
                foreach (var entry in requests)
                {
                    AddExchange(entry);
                }
            }
        }

        #endregion private methods

        #region public methods

        /// <summary>
        /// The GetSORMappings method
        /// </summary>
        public Dictionary<string, SymbolSearchResultElement> GetSORMappings(List<SymbolSearchResultElement> Results)
        {
            // Looks up each result's SOR symbol and keys the instruments it finds by their own
            // Symbol; GetSymbolSearchInstruments drops null or empty SOR values, and
            // Dictionary.Add throws if two found instruments share a Symbol.
            var altInstruments = new Dictionary<string, SymbolSearchResultElement>();
            var lookupSymbols = new List<string>();
            foreach (var res in Results)
            {
                lookupSymbols.Add(res.SOR);
            }
            var altResults = GetSymbolSearchInstruments(lookupSymbols);

            foreach (var res in altResults)
            {
                altInstruments.Add(res.Symbol, res);
            }

            return altInstruments;
        }

        /// <summary>
        /// The GetALTMappings method
        /// </summary>
        public Dictionary<string, SymbolSearchResultElement> GetALTMappings(List<SymbolSearchResultElement> result)
        {
            var altInstruments = new Dictionary<string, SymbolSearchResultElement>();

            // Works the same way as GetSORMappings, but uses each result's AltInstrument as the
            // lookup symbol.
            var lookupSymbols = result.Select(s => s.AltInstrument).ToList();

            // Get the list of instruments that match.
            var altResults = GetSymbolSearchInstruments(lookupSymbols);

            // Build a dictionary to return.
            foreach (var res in altResults)
            {
                altInstruments.Add(res.Symbol, res);
            }

            return altInstruments;
        }

        /// <summary>
        /// The GetOTCUnderlyingList method
        /// </summary>
        public List<string> GetOTCUnderlyingList(List<string> symbols)
        {
            // Build up a list of symbols that have parents.
            var parentList = new List<string>();
            // Maps each parent back to the first symbol that named it; later symbols with the same
            // parent are not recorded here, although parentList still gets the parent again.
            var symbolParent = new Dictionary<string, string>();
            foreach (var sym in symbols)
            {
                var parent = SORLookup.Instance.GetParent(sym);
                if (!string.IsNullOrEmpty(parent))
                {
                    parentList.Add(parent);
                    if (!symbolParent.ContainsKey(parent))
                    {
                        symbolParent.Add(parent, sym);
                    }
                }
            }

            // Query the model looking for OTC symbols that match.
            var otcSymbols = new List<string>();
            // Build a list of symbols to check for ALTs
            var nonOtcSymbols = new List<string>();
            var altSymbols = new Dictionary<string, string>();
            // Example: inputs S1 and S2 that share parent P1 map P1 to S1. If P1 is OTC the result
            // is [S1]; if not, P1 is checked for ALTs below, and S1 is added only when an ALT
            // pointing at P1 is OTC.
            var results = GetSymbolSearchInstruments(parentList);
            foreach (var res in results)
            {
                string orig;
                if (symbolParent.TryGetValue(res.Symbol, out orig))
                {
                    if (res.IsOTC)
                    {
                        // otcSymbols stays sorted and holds no duplicates: BinarySearch returns
                        // the bitwise complement of the insert position when the symbol is
                        // missing, so inserting at ~pos keeps the order.
                        var pos = otcSymbols.BinarySearch(orig);
                        if (pos < 0)
                        {
                            otcSymbols.Insert(~pos, orig);
                        }
                    }
                    else
                    {
                        nonOtcSymbols.Add(res.Symbol);
                        altSymbols.Add(res.Symbol, orig);
                    }
                }
            }

            // Do ALT check
            var altResults = GetAlts(nonOtcSymbols);
            foreach (var res in altResults)
            {
                string orig;
                // An ALT result is matched through its AltInstrument back to the non-OTC parent,
                // and from there to the original symbol.
                if (altSymbols.TryGetValue(res.AltInstrument, out orig))
                {
                    // Is the ALT a OTC
                    if (res.IsOTC)
                    {
                        var pos = otcSymbols.BinarySearch(orig);
                        if (pos < 0)
                        {
                            otcSymbols.Insert(~pos, orig);
                        }
                    }
                }
            }

            // The returned list holds the original input symbols, not their parents, in sorted
            // order.
            return otcSymbols;
        }

        public List<string> GetExpiredInstruments()
        {
            return _instrumentProvider.GetExpiredInstruments();
        }

        public IList<SymbolSearchResultElement> GetAlts(List<string> listOfSymbols)
        {
            return _instrumentProvider.GetAlts(listOfSymbols);
        }

        /// <summary>
        /// The Instance property
        /// </summary>
        private static readonly Lazy<InstrumentDefinitionService> _instance = new Lazy<InstrumentDefinitionService>(
            delegate
            {
                // Lazy<T> built from a delegate uses ExecutionAndPublication mode, so this factory
                // runs once even under concurrent first access; SORLookup receives the new service
                // before Instance returns it.
                var service = new InstrumentDefinitionService(UserManager.Instance, ConfigDatabase.Instance, ExchangeDefinitionService.Instance(false), SORLookup.Instance,  SegmentLookup.Instance);
                SORLookup.Instance.SetupInstrumentDefinitionService(service);
                return service;
            });

        public static InstrumentDefinitionService Instance
        {
            get
            {
                return _instance.Value;
            }
        }

        /// <summary>
        /// The Environment property
        /// </summary>
        public string Environment
        {
            // Environment and User are stored on the provider; this class keeps no copy of either.
            get => _instrumentProvider.Environment;
            set => _instrumentProvider.Environment = value;
        }

        /// <summary>
        /// The User property
        /// </summary>
        public string User
        {
            get => _instrumentProvider.User;
            set
            {
                // Setting User also runs Initialise. It builds a new exchange handler and timer,
                // and requests instruments once the exchange list has downloaded.
                _instrumentProvider.User = value;
                Initialise();
            }
        }

        public IInstrumentProvider InstrumentProvider => _instrumentProvider;

        #endregion public methods

        /// <summary>
        /// The SearchForSymbolsInExchange method
        /// </summary>
        public void SearchForSymbolsInExchange(string exchange, MainInstrumentBase.SearchUpdate resultsDel)
        {
            _instrumentProvider.SearchForSymbolsInExchange(exchange, resultsDel);
        }

        #region Predefined Interrogation methods

        public InstrumentDefinitionClass SearchForAltInstrument(string symbol)
        {
            return _instrumentProvider.GetAltInstrument(symbol);
        }

        public InstrumentDefinitionClass SearchForAltInstrument(InstrumentIdentifier identifier)
        {
            return _instrumentProvider.GetAltInstrument(identifier);
        }

        public void LetMeKnowIfThisSymbolsAltInstrumentChanges(string symbol, MethodInvoker mInstrumentDefinitionAltInstrumentChanged)
        {
            _instrumentProvider.LetMeKnowIfThisSymbolsAltInstrumentChanges(symbol, mInstrumentDefinitionAltInstrumentChanged);
        }
        
        public void StopTellingMeAboutThisSymbolsAltInstrumentChanges(string symbol, MethodInvoker mInstrumentDefinitionAltInstrumentChanged)
        {
            _instrumentProvider.StopTellingMeAboutThisSymbolsAltInstrumentChanges(symbol, mInstrumentDefinitionAltInstrumentChanged);
        }

        public IList<SymbolSearchResultElement> SearchForSymbolBegining(string symBeg)
        {
            var retList = _instrumentProvider.SearchForSymbolBegining(symBeg);

            return retList;
        }

        /// <summary>
        /// Each GetInstrument overload returns false with a null instrument for a null or empty
        /// key, without asking the provider.
        /// </summary>
        public bool GetInstrument(string strKey, out InstrumentDefinitionClass instrument)
        {
            if (string.IsNullOrEmpty(strKey))
            {
                instrument = null;
                return false;
            }
            return _instrumentProvider.TryGetInstrument(strKey, out instrument);
        }

        public bool GetInstrument(string strKey, string type, out InstrumentDefinitionClass instrument)
        {
            if (string.IsNullOrEmpty(strKey))
            {
                instrument = null;
                return false;
            }

            return _instrumentProvider.TryGetInstrument(strKey, type, out instrument);
        }

        public bool GetInstrument(string strKey, InstrumentIdentifier.IdentifierType type, out InstrumentDefinitionClass instrument)
        {
            if (string.IsNullOrEmpty(strKey))
            {
                instrument = null;
                return false;
            }

            // The string key and type are wrapped in an InstrumentIdentifier, so the lookup goes
            // through the provider's identifier overload.
            InstrumentIdentifier instrumentIdentifier = new InstrumentIdentifier
            {
                Value = strKey,
                Type = type
            };
            return _instrumentProvider.TryGetInstrument(instrumentIdentifier, out instrument);
        }

        public bool GetInstrument(InstrumentIdentifier identifier, out InstrumentDefinitionClass instrument)
        {
            // The null-conditional check covers both a null identifier and an empty Value.
            if (string.IsNullOrEmpty(identifier?.Value))
            {
                instrument = null;
                return false;
            }

            return _instrumentProvider.TryGetInstrument(identifier, out instrument);
        }

        /// <summary>
        /// The TryGetInstrumentFromCache method
        /// </summary>
        public bool TryGetInstrumentFromCache(string strKey, out InstrumentDefinitionClass instrument)
        {
                // Unlike GetInstrument, this method makes no empty-key check; the key goes
                // straight to the provider's cache lookup.
                return _instrumentProvider.TryGetInstrumentFromCache(strKey, out instrument);
        }

        /// <summary>
        /// _euroStock is kept sorted so that lookups can use binary search. Example: with [A, C],
        /// adding B gives BinarySearch = -2, ~(-2) = 1, and the list becomes [A, B, C]; adding A
        /// again finds index 0 and changes nothing.
        /// </summary>
        public void AddEuropeanSymbol(string symbol)
        {
            var pos = _euroStock.BinarySearch(symbol);
            if (pos < 0)
            {
                pos = ~pos;
                _euroStock.Insert(pos, symbol);
            }
        }

        public bool IsEuropeanInstrument(string symbol)
        {
            // Depends on the ordering kept by AddEuropeanSymbol; both methods use the same default
            // string comparer.
            var pos = _euroStock.BinarySearch(symbol);

            return pos >= 0;
        }

        /// <summary>
        /// The GetSymbolSearchInstruments method
        /// </summary>
        public IList<SymbolSearchResultElement> GetSymbolSearchInstruments(Dictionary<string, SymbolEntryDescriptor> listOfSymbols)
        {
            // Searches by the dictionary's keys, then attaches the matching descriptor to each
            // result in parallel; each result's Symbol must be one of those keys for the indexer
            // to succeed. Each iteration writes to a different item and only reads the dictionary.
            var result = _instrumentProvider.SearchBulkForInstrument(new List<string>(listOfSymbols.Keys));
            Parallel.ForEach(result,
                item =>
                {
                    item.SymbolEntryDescriptor = listOfSymbols[item.Symbol];
                });
            return result;
        }

        public IList<SymbolSearchResultElement> GetSymbolSearchInstruments(IList<string> listOfSymbols)
        {
            // Null and empty symbols are removed, and if none remain an empty list is returned
            // without calling the provider; Count() enumerates the filter once and the provider
            // enumerates it again.
            var filtered = listOfSymbols.Where(s => !string.IsNullOrEmpty(s));
            if (filtered.Count() == 0) return Enumerable.Empty<SymbolSearchResultElement>().ToList();
            var retList = _instrumentProvider.SearchBulkForInstrument(filtered);
            return retList;
        }

        public IList<SymbolSearchResultElement> SearchForAllBegining(string searchString, MainInstrumentBase.InstrumentFilterDel filter, MainInstrumentBase.InstrumentSearchResultsDel returnMethod, int maxResults, out int numHistoryEntries)
        {
            return _instrumentProvider.SearchForAllBegining(searchString, filter, returnMethod, maxResults, out numHistoryEntries);
        }

        
        /// <summary>
        /// The AddSearchWeightingForSymbol method
        /// </summary>
        public void AddSearchWeightingForSymbol(string symbol)
        {
            _instrumentProvider.AddSearchWeightingForSymbol(symbol);
        }

        public void ClearAllWeightings()
        {
            _instrumentProvider.ClearAllSearchWeightings();
        }

        /// <summary>
        /// The ContainsFX method
        /// </summary>
        public bool ContainsFX()
        {
            // Each Contains method builds a new InstrumentTypeChecker on every call, so no result
            // is cached between calls.
            var inst = new InstrumentTypeChecker(false);
            return inst.ContainsFX();
        }

        /// <summary>
        /// The ContainsFutures method
        /// </summary>
        public bool ContainsFutures()
        {
            var inst = new InstrumentTypeChecker(false);
            return inst.ContainsFutures();

        }

        /// <summary>
        /// The ContainsOTC method
        /// </summary>
        public bool ContainsOTC()
        {
            var inst = new InstrumentTypeChecker(false);
            return inst.ContainsOTC();
        }

        /// <summary>
        /// The ContainsEquities method
        /// </summary>
        public bool ContainsEquities()
        {
            var inst = new InstrumentTypeChecker(false);
            return inst.ContainsEquities();
        }

        public bool ContainsRENVOLIO()
        {
            var inst = new InstrumentTypeChecker(false);
            return inst.ContainsRENVOLIO();
        }

        public List<string> GetInstrumentTypes()
        {
            return _instrumentProvider.GetInstrumentTypes();
        }

        #endregion Predefined Interrogation methods

        #region IDisposable Members

        /// <summary>
        /// Public dispose method, this is from the IDisposable interface
        /// This is the method that you call if you want an object disposed
        /// you should use this if you block the object making this call
        /// ie: 
        /// void main
        /// {
        ///		using(DisposableObject mObj = new DisposableObject())
        ///		{
        ///			//do stuff
        ///		}
        /// }
        /// This object will be automatically destructed when it goes out of scope
        /// This is deterministic destruction, not relying on the GC
        /// </summary>
        #region Dispose

        /// <summary>
        /// The Dispose method
        /// </summary>
        private void Dispose(bool dispose)
        {
            // _disposed turns any repeated call into a no-op.
            if (!_disposed)
            {
                _disposed = true;
                // The handler is detached first, so OnRequesterUpdate is no longer subscribed when
                // CancelRequest and Dispose run on the requester.
                if (_requester != null)
                {
                    _requester.OnFixUpdate -= OnRequesterUpdate;
                    _requester.CancelRequest();
                    _requester.Dispose();
                    _requester = null;
                }
                // The exchange handler is released under the same lock that Initialise,
                // OnExchangeEvent and RequestInstrumentsForExchanges use.
                lock (_exchangeHandlerLock)
                {
                    if (_exchangeHandler != null)
                    {
                        _exchangeHandler.ExchangeUpdateEvent -=
                            OnExchangeEvent;
                        _exchangeHandler.Dispose();
                        _exchangeHandler = null;
                    }
                }
                if (_euroStock != null)
                {
                    _euroStock.Clear();
                }
                // The expiry service exists only after CallOnDownloadComplete has run.
                if(_instrumentExpiryService != null) _instrumentExpiryService.Dispose();
            }

        }

        /// <summary>
        /// This is non-deterministic cleanup
        /// it is called by the GC and therefore cannot have 
        /// any dependancies on other objects being in a known state
        /// </summary>
        ~InstrumentDefinitionService()
        {
            Logger.LogDebug("Enter ~InstrumentDefinitionService");
            Dispose(false);
        }

        /// <summary>
        /// Call this function if you wish for deterministic destruction
        /// of this object
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue 
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        #endregion Dispose

        #endregion IDisposable Members

        /// <summary>
        /// Before CallOnDownloadComplete has created the expiry service, both Stop and Start do
        /// nothing.
        /// </summary>
        public void StopInstrumentExpiryService()
        {
            if (_instrumentExpiryService != null) _instrumentExpiryService.Stop();
        }

        public void StartInstrumentExpiryService()
        {
            if (_instrumentExpiryService != null) _instrumentExpiryService.Start();
        }

        /// <summary>
        /// Sends a locally built message through the same path as requester messages, with this
        /// service as the sender.
        /// </summary>
        private void InjectMessage(FixMessage message)
        {
            OnRequesterUpdate(this, new EventArgs<FixMessage>(message));
        }

        public void PreGetInstrumentsWithALT(List<string> symbolPreGetList)
        {
            _instrumentProvider.PreGetInstrumentsWithALT(symbolPreGetList);
        }

        /// <summary>
        /// Any message that reaches OnRequesterUpdate with the SnapshotDownload trigger is passed
        /// to SnapshotUpdate instead of being stored.
        /// </summary>
        public void RequestSnapshot(string key)
        {
            _requester.DownloadInstrumentsSnapshot(key);
        }

        /// <summary>
        /// UpdateEvent1 fires for each stored add (OP.Add) or removal (OP.Delete), including those
        /// caused by the messages RemoveExchange injects.
        /// </summary>
        public void OnUpdateEvent1(UpdateEventArgs e)
        {
            EventHandler<UpdateEventArgs> handler = this.UpdateEvent1;
            if (handler != null) handler(this, e);
        }

        public void OnSnapshotUpdate(FixMessage e)
        {
            EventHandler<FixMessage> handler = this.SnapshotUpdate;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// OnRequesterUpdate calls the three InstrumentUpdate raise methods according to
        /// UpdateType, before it changes the provider.
        /// </summary>
        public void OnInstrumentUpdateEventAdded(InstrumentUpdate e)
        {
            EventHandler<InstrumentUpdate> handler = this.InstrumentUpdateEventAdded;
            handler?.Invoke(this, e);
        }

        public void OnInstrumentUpdateEventRemoved(InstrumentUpdate e)
        {
            EventHandler<InstrumentUpdate> handler = this.InstrumentUpdateEventRemoved;
            handler?.Invoke(this, e);
        }

        public void OnInstrumentUpdateEventModified(InstrumentUpdate e)
        {
            EventHandler<InstrumentUpdate> handler = this.InstrumentUpdateEventModified;
            handler?.Invoke(this, e);
        }

        /// <summary>
        /// Fired by CallOnDownloadComplete; when reached through ProcessFixMessge, it fires from
        /// inside the _snapshotRequester lock.
        /// </summary>
        public event MethodInvoker OnDownloadComplete;
        public event EventHandler<UpdateEventArgs> UpdateEvent1;
        /// <summary>
        /// Raised from the timer callback with a batch of keys, once for each 5000 ms window that
        /// started with a queued key.
        /// </summary>
        public event EventHandler<InstrumentVersionChangedEventArgs> InstrumentVersionChanged;
        public event EventHandler<FixMessage> SnapshotUpdate;
        public event EventHandler<InstrumentUpdate> InstrumentUpdateEventAdded;
        public event EventHandler<InstrumentUpdate> InstrumentUpdateEventRemoved;
        public event EventHandler<InstrumentUpdate> InstrumentUpdateEventModified;

        private readonly bool _isBetInputUser;
        private readonly IInstrumentProvider _instrumentProvider;
        private BusinessProxyInstrumentDefinition_Requester _requester;
        /// <summary>
        /// Sorted list filled by AddEuropeanSymbol; the reference is readonly, and Dispose clears
        /// the contents.
        /// </summary>
        private readonly List<string> _euroStock;
        private bool _disposed;
        /// <summary>
        /// Changes from false to true once, when the last pending exchange completes; until then no
        /// version changes are queued.
        /// </summary>
        private bool _downloadComplete;
        /// <summary>
        /// Set once by RequestInstrumentsForExchanges under _exchangeHandlerLock; it gates both the
        /// initial request and OnExchangeEvent.
        /// </summary>
        private bool _downloadRequested;
        private readonly object _exchangeHandlerLock = new object();
        private ExchangeDefinition_Handler _exchangeHandler;
        /// <summary>
        /// Maps an exchange key to its request state; an entry lives from the initial request until
        /// that exchange's completion marker arrives, and the dictionary serves as its own lock.
        /// </summary>
        private readonly Dictionary<string, InstrumentDefinitionRequest> _snapshotRequester = new Dictionary<string, InstrumentDefinitionRequest>();
        private InstrumentDefinition.Core.InstrumentExpiryService _instrumentExpiryService;
        private System.Threading.Timer _instrumentVersionChangedToOutgoingTimer;
        /// <summary>
        /// True while the batching timer is armed; it is guarded by _instrumentsThatHaveUpdatedLock
        /// along with the list.
        /// </summary>
        private bool _instrumentVersionChangedToOutgoingTimerActiveFlag;
        private readonly object _instrumentsThatHaveUpdatedLock = new object();
        /// <summary>
        /// The timer callback replaces this list instead of clearing it, because the old instance
        /// is handed to event subscribers.
        /// </summary>
        private List<string> _instrumentsThatHaveUpdated = new List<string>();

        public void AddInterestInInstrument(string key, Action<StoredInstrument> callBack)
        {
            _instrumentProvider.AddInterestInInstrument(key, callBack);
        }
    }
}
