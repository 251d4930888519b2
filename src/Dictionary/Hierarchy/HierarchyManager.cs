/*
 * Keeps an in-memory instrument hierarchy: trees of SymbolEntry nodes keyed by root path, a flat
 * map from symbol to its latest entry, and a table of the highest version seen for each exchange.
 * Once the exchange service has finished downloading, LogonReceived rebuilds the version table
 * from the permitted exchanges and asks the requester for deltas or full downloads. Incoming XML
 * blocks are split into entries, filtered by exchange permission, merged into the trees by
 * UpdateTree, and their versions are folded into the table. HierarchyUpdateLock guards the two
 * symbol dictionaries and ExchangesUpdateLock guards the version table. Gzip XML save and load
 * live under a folder for each environment.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using System.IO.Compression;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using CALRIRIX.GeneralFunctionLibrary.InstrumentDatabase;
using CALRIRIX.Business.Dictionary.DataModel;
using CALRIRIX.Business.Dictionary.DataModel.DTO;
using CALRIRIX.Business.InstrumentDefinition.Core.Misc;


namespace CALRIRIX.Business.Dictionary.Hierarchy
{
    /// <summary>
    /// Try to make a Singleton here.
    /// </summary>
    public sealed class HierarchyManager : IDisposable
    {
        #region Singleton Constructor
        
        /// <summary>
        /// Autosave interval in milliseconds (30 s). RestartSaveTimer resets it on every received
        /// block, so it elapses only after 30 s with no blocks.
        /// </summary>
        private const int SaveTimerInterval = 30000;
        /// <summary>
        /// Chains to the full constructor with the process-wide service instances and a stock-files
        /// folder under the user's Personal folder. Being private, it is reached through
        /// Nested.Instance.
        /// </summary>
        private HierarchyManager() : this(new DBHHierarchyRequester(), ExchangeDefinitionService.Instance(false), InstrumentDefinitionService.Instance, UserManager.Instance, InstrumentDatabase.Instance, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), StockFilesDirectory), new Logger(typeof(HierarchyManager)))
        {
        }

        /// <summary>
        /// True until the first hierarchy block arrives. That block enables the autosave timer and
        /// writes a single log line, then this flag turns false.
        /// </summary>
        bool _firstUpdate = true;

        #endregion

        #region Readonly shared data structures

        readonly IUserManager _um;
        readonly ILogger _logger;

        /// <summary>
        /// Set while a hierarchy file is being loaded, so UpdateNode raises no UpdateEvent for each
        /// loaded node.
        /// </summary>
        bool _suppressNotifications;
        
        private const string StockFilesDirectory = @"My L2Dealer\Stock Files";
        /// <summary>
        /// Base folder for saved files. BuildFilePath appends the environment name to it.
        /// </summary>
        private readonly string _stockFilesDir;
        private readonly IExchangeDefinitionService _exchangeService;
        private readonly IDBHHierarchyRequester _dbhHierarchyRequester;
        private readonly IInstrumentDefinitionService _instrumentDefinitionService;

        #endregion

        #region Public Events

        /// <summary>
        /// Raised at the end of each LogonReceived pass that finds the exchange download complete.
        /// </summary>
        public event EventHandler HierarchyDataLoadedEvent;
        /// <summary>
        /// Raised by RequestHierarchyData once per root node, or once with a null entry when there
        /// are no roots.
        /// </summary>
        public event EventHandler<SymbolEntryUpdateEventArgs> HierarchyDataRequestedEvent;
        /// <summary>
        /// Raised by UpdateNode with the root node of a tree that has just changed, not with the
        /// changed leaf.
        /// </summary>
        public event EventHandler<SymbolEntryUpdateEventArgs> UpdateEvent;
        /// <summary>
        /// Raised once for each call of RemovedExpiredInstrumentsFromHierarchy, carrying every
        /// entry it marked deleted.
        /// </summary>
        public event EventHandler<SymbolEntryMassUpdateEventArgs> InstrumentsExpiredEvent;

        #endregion

        #region Variables
        
        /// <summary>
        /// Root path to root node. Each root owns a tree built by UpdateTree. This is the live
        /// dictionary exposed as SymbolDictionary.
        /// </summary>
        private readonly Dictionary<string, SymbolEntry> _rootSymbolToRootNodeDictionary;
        /// <summary>
        /// Symbol to the latest non-deleted entry received for it. A deleted update removes the
        /// key. RemovedExpiredInstrumentsFromHierarchy looks up expired symbols here.
        /// </summary>
        private readonly Dictionary<string, SymbolEntry> _leafNodeToSymbolEntryDictionary;
        /// <summary>
        /// Exchange ID or symbol suffix to the highest version received. A value of 0 means nothing
        /// has been received yet, which RequestNewExchangesDownload treats as a request from
        /// scratch.
        /// </summary>
        private readonly Dictionary<string, long> _exchangeVersions;
        /// <summary>
        /// Reused for every single SYMBOL_ENTRY element in LoadSymbolEntryFromXml, so the
        /// serializer is built once rather than per element.
        /// </summary>
        private readonly XmlSerializer _serializer;
        
        /// <summary>
        /// Guards both symbol dictionaries. It is public and static, so any code enumerating
        /// SymbolDictionary can take the same lock, as RequestHierarchyData does.
        /// </summary>
        public static readonly object HierarchyUpdateLock = new object();
        /// <summary>
        /// Guards _exchangeVersions and the delete of the exchange versions file.
        /// </summary>
        public static readonly object ExchangesUpdateLock = new object();
       
        /// <summary>
        /// Count of hierarchy blocks received since construction. Every 25th block is logged.
        /// </summary>
        private int _blocksRx;
        
        private bool _disposed;
        private bool _initialized;
        
        private string _environment = string.Empty;
        private System.Timers.Timer _saveTimer;

        /// <summary>
        /// Only grows, through the FileVersion setter. It is written into the SUMMARY of the
        /// exchange versions file.
        /// </summary>
        private long _fileVersion;

        #endregion

        #region Constructors

        /// <summary>
        /// Builds the empty dictionaries and subscribes to the requester, user manager and exchange
        /// service. Nothing is requested until LogonReceived runs. The environment is read once
        /// here, and BuildFilePath depends on it from then on.
        /// </summary>
        private HierarchyManager(IDBHHierarchyRequester dbhHierarchyRequester, IExchangeDefinitionService exchangeDefinitionService, InstrumentDefinitionService instrumentDefinitionService, IUserManager userManager, IInstrumentDatabase instrumentDatabase, string stockFilesDir, ILogger logger)
        {
            _serializer = new XmlSerializer(typeof(SYMBOL_ENTRY));
            _exchangeVersions = new Dictionary<string, long>();
            _rootSymbolToRootNodeDictionary = new Dictionary<string, SymbolEntry>();
            _leafNodeToSymbolEntryDictionary = new Dictionary<string, SymbolEntry>();

            _dbhHierarchyRequester = dbhHierarchyRequester;
            _dbhHierarchyRequester.HierarchyUpdateReceivedEvent += OnHierarchyUpdateReceived;

            UpdateEnvironment(instrumentDatabase);

            _um = userManager;
            _logger = logger;
            _stockFilesDir = stockFilesDir;

            _um.UpdateEvent += OnUserManagerUpdate;

            _exchangeService = exchangeDefinitionService;
            _exchangeService.UpdateEvent += OnExchangeServiceUpdate;
            _exchangeService.OnDownloadComplete += OnExchangeServiceDownloadComplete;

            _instrumentDefinitionService = instrumentDefinitionService;
            InitializeTimer();
        }

        #endregion

        #region Public properties/methods

        /// <summary>
        /// LogonReceived does nothing while the exchange download is incomplete. In that case
        /// OnExchangeServiceDownloadComplete runs it later.
        /// </summary>
        public void Initialize()
        {
            LogonReceived();
        }

        /// <summary>
        /// The instance lives in a static field of the nested class. Its explicit static
        /// constructor makes creation happen on first access to Nested.Instance rather than
        /// earlier.
        /// </summary>
        public static HierarchyManager Instance
        {
            get { return Nested.Instance; }
        }

        public class Nested
        {
            static Nested()
            {
            }

            internal static readonly HierarchyManager Instance = new HierarchyManager();
        }
        
        /// <summary>
        /// Returns the live dictionary, not a copy. Callers that enumerate it should hold
        /// HierarchyUpdateLock while doing so.
        /// </summary>
        public Dictionary<string, SymbolEntry> SymbolDictionary
        {
            get { return _rootSymbolToRootNodeDictionary; }
        }

        /// <summary>
        /// Set to true by RaiseHierarchyLoadedEvent after the loaded handlers have run.
        /// </summary>
        public bool Initialized
        {
            get { return _initialized; }
            set { _initialized = value; }
        }

        /// <summary>
        /// UpdateTree calls this with the root after each change. It is skipped while
        /// _suppressNotifications is set, which is during DeserializeInstrumentHierarchy.
        /// </summary>
        public void UpdateNode(SymbolEntry node)
        {
            if (UpdateEvent == null) return;

            if (_suppressNotifications)
            {
                return;
            }

            var handler = UpdateEvent;
            if (handler != null) handler(this, new SymbolEntryUpdateEventArgs(node));
        }

        /// <summary>
        /// Takes a snapshot of the root nodes under the lock, then raises the event outside it, so
        /// handlers do not run while the lock is held. With three roots, the handler runs three
        /// times. With none, it runs once with a null SymbolEntry, so subscribers still get a
        /// reply.
        /// </summary>
        public void RequestHierarchyData()
        {
            var handler = HierarchyDataRequestedEvent;

            if (handler == null) return;

            var values = new List<SymbolEntry>();
            lock (HierarchyUpdateLock)
            {
                values.AddRange(SymbolDictionary.Values);
            }

            if (values.Count == 0)
            {
                handler(this, new SymbolEntryUpdateEventArgs(null));
            }
            else
            {
                foreach (var node in values)
                {
                    handler.Invoke(this, new SymbolEntryUpdateEventArgs(node));
                }
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Reading Instance creates the singleton if it does not exist yet, so this disposes a
        /// fresh instance when none was used before.
        /// </summary>
        public static void DisposeInstance()
        {
            Instance.Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// _disposed makes repeated calls do nothing. Handlers are unsubscribed before the
        /// requester and exchange service are disposed. The dictionaries are then cleared, each
        /// under its own lock.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed) return;

            if (disposing)
            {
                _dbhHierarchyRequester.HierarchyUpdateReceivedEvent -= OnHierarchyUpdateReceived;
                _dbhHierarchyRequester.Dispose();

                _um.UpdateEvent -= OnUserManagerUpdate;

                _exchangeService.UpdateEvent -= OnExchangeServiceUpdate;
                _exchangeService.OnDownloadComplete -= OnExchangeServiceDownloadComplete;
                _exchangeService.Dispose();

                if (_saveTimer != null)
                {
                    _saveTimer.Stop();
                    _saveTimer.Dispose();
                }

                CleanSymbolDictionary();
                CleanExchangeVersions();
            }

            _disposed = true;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The timer is created stopped and only enabled by the first hierarchy block. The null
        /// guard keeps TimerElapsed from being attached twice.
        /// </summary>
        private void InitializeTimer()
        {

            if (_saveTimer != null) return;

            _saveTimer = new System.Timers.Timer();
            _saveTimer.Interval = SaveTimerInterval;
            _saveTimer.Elapsed +=  TimerElapsed;
        }


        /// <summary>
        /// Stops the timer, so it stays idle until the next block restarts it.
        /// </summary>
        private void TimerElapsed(Object sender, System.Timers.ElapsedEventArgs e)
        {
            _saveTimer.Stop();
        }

        /// <summary>
        /// Stop followed by Start restarts the countdown from the full interval, so the timer
        /// measures quiet time since the last block.
        /// </summary>
        private void RestartSaveTimer()
        {
            _saveTimer.Stop();
            _saveTimer.Start();
        }

        /// <summary>
        /// A public hierarchy is enough on its own. Otherwise instruments must be visible and at
        /// least one of tradable, level 1 or level 2 must be set, because &amp;&amp; binds before
        /// ||. Example: PublicHierarchy false, VisibleInstruments true, PermissionLevel2 true gives
        /// true. With VisibleInstruments false the result is false whatever the levels are.
        /// </summary>
        private bool HasExchangePermission(IExchangeDefinition exchange)
        {
            var result = exchange.PublicHierarchy || 
                         exchange.VisibleInstruments &&
                         (exchange.Tradable || exchange.PermissionLevel1 || exchange.PermissionLevel2);
            return result;
        }

        /// <summary>
        /// The suffix is tried first as an exchange ID, then as a segment ID. An unknown suffix
        /// yields false, so its entries are dropped in LoadSymbolEntryFromXml.
        /// </summary>
        private bool HasExchangePermission(string symbolSfx)
        {
            var exchange = _exchangeService.GetExchange(symbolSfx) ??
                           _exchangeService.GetExchangeBySegmentID(symbolSfx);

            return exchange != null && HasExchangePermission(exchange);
        }


        private void OnExchangeServiceDownloadComplete()
        {
            LogonReceived();
        }

        /// <summary>
        /// Updates before the download completes are ignored, because LogonReceived builds the full
        /// state then. Only updates that carry a PermissionLevel change matter. Gaining permission
        /// requests a delta from the stored version, or from 0 for a new exchange. Losing
        /// permission removes only the version entry. RemoveExchange does not touch the symbol
        /// trees.
        /// </summary>
        private void OnExchangeServiceUpdate(IUpdate update)
        {
            if (!_exchangeService.DownloadComplete) return;


            // The pattern fails for a null update or any other update type, which returns early.
            if (!((update as ExchangeDefinitionUpdate) is ExchangeDefinitionUpdate exchangeUpdate) ||
                exchangeUpdate.Exchange == null)
            {
                return;
            }


            if (!exchangeUpdate.Contains(ExchangeUpdate.PermissionLevel)) return;

            if (HasExchangePermission(exchangeUpdate.Exchange))
            {
                RequestExchangeDelta(exchangeUpdate.Exchange.ExchangeID);
            }
            else
            {
                RemoveExchange(exchangeUpdate.Exchange.ExchangeID);
            }
        }

        /// <summary>
        /// The setter ignores values that are not larger, so this holds a running maximum. Setting
        /// 12 and then 9 leaves 12.
        /// </summary>
        private long FileVersion
        {
            get { return _fileVersion; }
            set
            {
                if (value > _fileVersion)
                {
                    _fileVersion = value;
                }
            }
        }

        /// <summary>
        /// The order matters: the version table must be rebuilt before BuildInstrumentHierarchy
        /// reads it. Since GetPermissionedExchangeVersions enters each permitted exchange with
        /// version 0, the requests that follow ask for those exchanges from 0. The loaded event is
        /// raised even when BuildInstrumentHierarchy returns early because the environment is
        /// empty.
        /// </summary>
        private void LogonReceived()
        {
            if (!_exchangeService.DownloadComplete) return;

            GetPermissionedExchangeVersions();

            BuildInstrumentHierarchy();

            RaiseHierarchyLoadedEvent();
        }

        /// <summary>
        /// Initialized turns true only after the handlers return, so a handler reading it during
        /// the first raise sees false.
        /// </summary>
        private void RaiseHierarchyLoadedEvent()
        {
            var handler = HierarchyDataLoadedEvent;
            if (handler != null) handler(this, EventArgs.Empty);
            Initialized = true;
        }

        /// <summary>
        /// Only user updates that carry the Level1AccessArray tag rerun LogonReceived. Other user
        /// changes are ignored.
        /// </summary>
        private void OnUserManagerUpdate(IUpdate param)
        {
            var update = param as UserDefinitionUpdate;
            if (update == null) return;
            if (update.Contains(FixTag.Level1AccessArray))
            {
                LogonReceived();
            }
        }

        /// <summary>
        /// Read once in the constructor. A later change to the database environment is not picked
        /// up.
        /// </summary>
        private void UpdateEnvironment(IInstrumentDatabase instrumentDatabase)
        {
            _environment = instrumentDatabase.Environment;
        }

        /// <summary>
        /// Runs once per received block. Each block is parsed and merged before the autosave
        /// countdown is restarted.
        /// </summary>
        private void OnHierarchyUpdateReceived(string update, bool complete)
        {
            if (_firstUpdate)
            {
                _saveTimer.Enabled = true; // start the autosave timer.
                _firstUpdate = false;
                _logger.Info("Received DBH Hierarchy update");
            }
            _blocksRx++;
            if (_blocksRx % 25 == 0)
            {
                _logger.Info("Received from DBH block no: " + _blocksRx);
            }

            ProcessSymbolEntryUpdate(update);
            RestartSaveTimer();
        }

        /// <summary>
        /// The clears run under HierarchyUpdateLock so they do not interleave with UpdateTree or
        /// lookups that take the same lock.
        /// </summary>
        private void CleanSymbolDictionary()
        {
            lock (HierarchyUpdateLock)
            {
                if (_rootSymbolToRootNodeDictionary != null)
                {
                    _rootSymbolToRootNodeDictionary.Clear();
                }
                if (_leafNodeToSymbolEntryDictionary != null)
                {
                    _leafNodeToSymbolEntryDictionary.Clear();
                }
            }
        }

        private void CleanExchangeVersions()
        {
            lock (ExchangesUpdateLock)
            {
                if (_exchangeVersions != null)
                {
                    _exchangeVersions.Clear();
                }
            }
        }

        /// <summary>
        /// Rebuilds the version table from scratch. It is cleared under the lock, then every
        /// permitted exchange is added with versionNumber, which starts at 0. The ContainsKey check
        /// lets an exchange that appears twice be added only once.
        /// </summary>
        private void GetPermissionedExchangeVersions()
        {
            var exchanges = _exchangeService.GetExchanges();

            Dictionary<string, long> exchangeVersions = null;

            lock (ExchangesUpdateLock)
            {
                _exchangeVersions.Clear();
            }

            foreach (var exchange in exchanges.Values)
            {
                if (HasExchangePermission(exchange))
                {
                    long versionNumber = 0;
                    if (exchangeVersions != null)
                    {
                        exchangeVersions.TryGetValue(exchange.ExchangeID, out versionNumber);
                    }

                    lock (ExchangesUpdateLock)
                    {
                        if (!_exchangeVersions.ContainsKey(exchange.ExchangeID))
                        {
                            _exchangeVersions.Add(exchange.ExchangeID, versionNumber);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Flattens each root and all its descendants into one list of transfer objects, root
        /// first, then its children. The list is serialized under a DOC root element into a gzip
        /// file that overwrites any earlier one. It returns false when the dictionary is empty or
        /// when any exception occurs (logged), and the caller then skips the versions file.
        /// </summary>
        private bool SaveHierarchyDataToFile(string directoryPath)
        {
            if (SymbolDictionary != null && SymbolDictionary.Count > 0)
            {
                var filePath = Path.Combine(directoryPath, "InstrumentHierarchy.xml");
                
                _logger.Info(string.Format("Saving Instrument Hierarchy file: {0}", filePath));
                var nodes = new List<SYMBOL_ENTRY>();

                try
                {
                    var serializer =
                        new XmlSerializer(typeof(List<SYMBOL_ENTRY>), new XmlRootAttribute("DOC"));
                    foreach (var symbol in SymbolDictionary.Values)
                    {
                        var node = SymbolEntryRepository.GetDataTransferObject(symbol);

                        nodes.Add(node);
                        if (symbol.Children != null)
                        {
                            SymbolEntryRepository.GetChildrenRecursively(symbol, ref nodes);
                        }
                    }

                    // Disposing the GZipStream also closes the FileStream it wraps, so the single
                    // using block releases the file.
                    var fileStream =
                        new GZipStream(new FileStream(filePath, FileMode.Create), CompressionMode.Compress);
                    using (var gzipOutStream = fileStream)
                    {
                        serializer.Serialize(gzipOutStream, nodes);
                    }
                    nodes.Clear();
                    return true;
                }
                catch
                {
                    _logger.Error("Error writing Instrument Hierarchy!");
                }
            }

            return false;
        }

        #region Exchange versions

        /// <summary>
        /// Returns an empty string when no environment is known. BuildInstrumentHierarchy and
        /// SaveInstrumentAndExchangeDataToFile treat that as a signal to stop. With environment
        /// "X", the result is _stockFilesDir\X.
        /// </summary>
        private string BuildFilePath()
        {
            string directoryPath = string.Empty;
            if (!string.IsNullOrEmpty(_environment))
            {
                directoryPath = Path.Combine(_stockFilesDir, _environment);
            }

            return directoryPath;
        }

        /// <summary>
        /// A missing file is a no-op. Delete errors are logged, not thrown, so the save that
        /// follows still runs.
        /// </summary>
        private void DeleteExchangeVersionsFile(string directoryPath)
        {
            var filePath = Path.Combine(directoryPath, "ExchangeVersions.xml");

            lock (ExchangesUpdateLock)
            {
                if (!File.Exists(filePath)) return;

                try
                {
                    File.Delete(filePath);
                }
                catch(Exception e)
                {
                    _logger.Error(e);
                }
            }

            
        }

        /// <summary>
        /// Writes a SUMMARY holding FileVersion and one EXCHANGE per table entry. The entries are
        /// copied under the lock and serialized after it is released. Any failure is logged and
        /// swallowed.
        /// </summary>
        private void SaveExchangeVersionsToFile(string directoryPath)
        {
            var filePath = Path.Combine(directoryPath, "ExchangeVersions.xml");
            _logger.Info(string.Format("Saving Exchange version file: {0}", filePath));

            try
            {
                var exchanges = new EXCHANGE_VERSIONS();

                var serializer =
                    new XmlSerializer(typeof(EXCHANGE_VERSIONS));

                exchanges.SUMMARY = new SUMMARY(FileVersion);

                lock (ExchangesUpdateLock)
                {
                    foreach (var item in _exchangeVersions)
                    {
                        exchanges.EXCHANGES.Add(new EXCHANGE(item.Key, item.Value));
                    }
                }

                using (Stream stream = new FileStream(filePath, FileMode.Create))
                {
                    serializer.Serialize(stream, exchanges);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error saving Exchange versions file", ex);
            }
        }

        #endregion

        /// <summary>
        /// Known exchanges get delta requests first, then exchanges at version 0 get full requests.
        /// The directory path is used here only as a gate on having an environment.
        /// </summary>
        private void BuildInstrumentHierarchy()
        {
            var directoryPath = BuildFilePath();
            if (string.IsNullOrEmpty(directoryPath))
            {
                return;
            }

            RequestExchangeDeltas();
            RequestNewExchangesDownload();
        }

        /// <summary>
        /// Sends only entries with a positive version, plus their maximum. Example: {A:5, B:0, C:9}
        /// sends {A:5, C:9} with 9. When nothing is positive, no request is made.
        /// </summary>
        private void RequestExchangeDeltas()
        {
            var exchangeVersions = new Dictionary<string, long>();
            long maxVersionNumber = 0;
            lock (ExchangesUpdateLock)
            {
                foreach (var item in _exchangeVersions)
                {
                    if (item.Value > 0)
                    {
                        exchangeVersions.Add(item.Key, item.Value);
                        maxVersionNumber = Math.Max(maxVersionNumber, item.Value);
                    }
                }
            }

            if (exchangeVersions.Count > 0)
            {
                _dbhHierarchyRequester.RequestDBHExchangeDeltas(exchangeVersions, maxVersionNumber);
            }
        }

        /// <summary>
        /// A known exchange is requested from its stored version. An unknown one is first recorded
        /// at 0 and then requested from 0. The request is made while ExchangesUpdateLock is held.
        /// </summary>
        private void RequestExchangeDelta(string exchange)
        {
            if (string.IsNullOrEmpty(exchange))
            {
                return;
            }

            lock (ExchangesUpdateLock)
            {
                var exchangeVersions = new Dictionary<string, long>();
                if (_exchangeVersions.ContainsKey(exchange))
                {
                    var versionNumber = _exchangeVersions[exchange];
                    exchangeVersions.Add(exchange, versionNumber);
                    _dbhHierarchyRequester.RequestDBHExchangeDeltas(exchangeVersions, versionNumber);
                }
                else
                {
                    _exchangeVersions.Add(exchange, 0);
                    exchangeVersions.Add(exchange, 0);
                    _dbhHierarchyRequester.RequestDBHExchangeDeltas(exchangeVersions, 0);
                }
            }
        }

        /// <summary>
        /// Collects every entry below 1 and sends it as 0. The requester is called even when the
        /// collected map is empty.
        /// </summary>
        private void RequestNewExchangesDownload()
        {
            var exchangeVersions = new Dictionary<string, long>();
            lock (ExchangesUpdateLock)
            {
                foreach (var item in _exchangeVersions)
                {
                    if (item.Value < 1)
                    {
                        exchangeVersions.Add(item.Key, 0);
                    }
                }
            }
            _dbhHierarchyRequester.RequestDBHExchangeDeltas(exchangeVersions, 0);
        }

        /// <summary>
        /// Removes only the version entry. Nodes already in the trees stay where they are.
        /// </summary>
        private void RemoveExchange(string exchange)
        {
            lock (ExchangesUpdateLock)
            {
                if (_exchangeVersions.ContainsKey(exchange))
                {
                    _exchangeVersions.Remove(exchange);
                }
            } 
        }

        /// <summary>
        /// The directory is created first, and the old versions file is deleted before the
        /// hierarchy is written. The new versions file is written only when the hierarchy save
        /// returns true, so a failed hierarchy save leaves no versions file beside it.
        /// </summary>
        private void SaveInstrumentAndExchangeDataToFile()
        {
            var directoryPath = BuildFilePath();
            if (string.IsNullOrEmpty(directoryPath))
            {
                return;
            }

            CreateDirectoryIfNotExists(directoryPath);
            DeleteExchangeVersionsFile(directoryPath);
            if (SaveHierarchyDataToFile(directoryPath))
            {
                SaveExchangeVersionsToFile(directoryPath);
            }
        }

        /// <summary>
        /// Notifications are off for the whole load, so merging each entry raises no UpdateEvent.
        /// The finally resets the flag when deserialization throws. Entries go through
        /// AddOrUpdateSymbolDictionary like live updates, but the version table is not touched.
        /// Returns false after logging any exception.
        /// </summary>
        private bool DeserializeInstrumentHierarchy(string fileName)
        {

            try
            {
                _suppressNotifications = true;
                
                    var fileStream = new GZipStream(new FileStream(fileName, FileMode.Open), CompressionMode.Decompress);
                    try
                    {
                        using (var gzipOutStream = fileStream)
                        {
                            var serializer =
                                new XmlSerializer(typeof(List<SYMBOL_ENTRY>), new XmlRootAttribute("DOC"));

                            var nodes = serializer.Deserialize(gzipOutStream) as List<SYMBOL_ENTRY>;
                            
                            if (nodes != null)
                            {
                                foreach (var node in nodes)
                                {
                                    AddOrUpdateSymbolDictionary(SymbolEntryRepository.GetSymbolEntry(node, false));
                                }

                                nodes.Clear();
                            }
                        }
                    }
                    finally
                    {
                        _suppressNotifications = false;
                    }

                return true;
            }
            catch(Exception e)
            {
                _logger.Error("Error loading Hierarchy entries file", e);
            }

            return false;

        }

        /// <summary>
        /// A missing file skips deserialization and only logs.
        /// </summary>
        private void ReadInstrumentHierarchyFromFile(string directoryPath)
        {
            var filePath = Path.Combine(directoryPath, "InstrumentHierarchy.xml");

            _logger.Info(string.Format("Loading Instrument Hierarchy file: {0}", filePath));

            if ( !File.Exists(filePath) || !DeserializeInstrumentHierarchy(filePath))
            {
                _logger.Info("Error reading instrument Hierarchy.");
            }
            _logger.Info("Loaded Instrument Hierarchy file.");
        }

        private void CreateDirectoryIfNotExists(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        #region Updates

        /// <summary>
        /// A null XmlResolver stops the document from resolving external resources while parsing.
        /// Each child element of the root is one SYMBOL_ENTRY. An exception stops the rest of the
        /// block, but entries merged before it stay applied.
        /// </summary>
        private void ProcessSymbolEntryUpdate(string xmlData)
        {
            try
            {
                var xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                xmlDocument.LoadXml(xmlData);

                var documentElement = xmlDocument.DocumentElement;
                if (documentElement == null)
                {
                    return;
                }

                foreach (XmlNode child in documentElement.ChildNodes)
                {
                    var node = LoadSymbolEntryFromXml(child);

                    if (node != null)
                    {
                        AddOrUpdateSymbolDictionary(node);
                        AddOrUpdateExchangeVersions(node.SymbolSfx, node.VersionNumber);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error reading hierarchy string data", ex);
            }
        }

        /// <summary>
        /// Lookup is done under the lock. Returns null when no root has this path.
        /// </summary>
        private SymbolEntry FindRootNodeInDictionary(string path)
        {
            SymbolEntry node = null;
            lock (HierarchyUpdateLock)
            {
                if (_rootSymbolToRootNodeDictionary.ContainsKey(path))
                {
                    node = _rootSymbolToRootNodeDictionary[path];
                }
            }

            return node;
        }

        /// <summary>
        /// The path is split on '#'. Chunk 0 is the root, so the walk starts at 1. Missing
        /// intermediate nodes are created for non-deleted updates. The last chunk is added, updated
        /// or deleted. A parent left with no children is marked deleted and removed by a recursive
        /// call. Example: "R#A#B" finds or creates A (path R#A), then adds or updates B under it.
        /// </summary>
        private void UpdateTree(SymbolEntry rootNode, SymbolEntry updateNode)
        {
            var pathChunks = updateNode.Path.Split(new[] { '#' });
            var node = rootNode;
            for (var i = 1; i < pathChunks.Length; i++)
            {
                var currentPath = pathChunks[i];
                // Once a deleted update meets a missing intermediate node, childNode stays null,
                // and every deeper level is skipped.
                if (node == null) continue;
                var childNode = node.FindChild(currentPath);
                if (childNode == null)
                {
                        if (i == pathChunks.Length - 1)
                        {
                            // The target node is not in the tree, yet the delete is still passed
                            // to the parent. Emptiness of the parent is then checked to prune it.
                            if (updateNode.Deleted)
                            {
                                node.DeleteChild(updateNode);
                                // now delete the whole branch if empty
                                if (node.Children == null || node.Children.Count == 0)
                                {
                                    node.Deleted = true;
                                    // Reruns the walk with the emptied parent as a deleted update,
                                    // which removes it from its own parent. This can cascade
                                    // upward and raise UpdateNode once per level.
                                    UpdateTree(rootNode, node);
                                }
                            }
                            else
                                node.AddChild(updateNode);
                        }
                        else
                        {
                            if (!updateNode.Deleted)
                            {
                                // The new intermediate node's path is its parent's path plus this
                                // chunk, and it carries the update's exchange suffix.
                                childNode = SymbolEntryRepository.GetSymbolEntry(pathChunks[i], string.Format("{0}#{1}", node.Path, currentPath), updateNode.SymbolSfx);
                                node.AddChild(childNode);
                            }
                        }
                 }
                else
                {
                    if (i == pathChunks.Length - 1)
                    {
                        if (updateNode.Deleted) 
                            node.DeleteChild(updateNode);
                        else
                            node.UpdateChild(updateNode);
                    }
                }
                // Moves one level down. After the last chunk this value is no longer read.
                node = childNode;
            }
            
            UpdateNode(rootNode);
        }

        /// <summary>
        /// Each symbol found in the leaf map is marked deleted and sent through
        /// AddOrUpdateSymbolDictionary, which removes it from the leaf map and its tree. Unknown
        /// symbols are skipped. A null list does nothing. A non-null list raises the event once,
        /// even when nothing was found. Exceptions are logged through the static Logger.
        /// </summary>
        public void RemovedExpiredInstrumentsFromHierarchy(List<string> instruments)
        {
            if (instruments != null)
            {
                try
                {
                    List<SymbolEntry> entries = new List<SymbolEntry>();

                    instruments.ForEach(x =>

                    {
                        SymbolEntry node;
                        if (_leafNodeToSymbolEntryDictionary.TryGetValue(x, out node))
                        {
                            node.Deleted = true;
                            AddOrUpdateSymbolDictionary(node);
                            entries.Add(node);
                        }
                    });

                    var handler = InstrumentsExpiredEvent;
                    if (handler != null)
                    {
                        InstrumentsExpiredEvent.Invoke(this, new SymbolEntryMassUpdateEventArgs(entries));
                    }
                }
                catch(Exception e)
                {
                    Logger.LogError("Error in HierarchyManager " +e.Message);
                }
            }
        }

        /// <summary>
        /// When _um.IsBrightpoolUser is set, only suffixes passing IsBrightPoolExchange or
        /// IsCurrencyExchange are kept. Entries whose suffix equals the FactoryKey are never
        /// merged. European symbols are registered before the deleted check, so deletions register
        /// too. The leaf map is changed under the lock, then the tree is updated.
        /// </summary>
        private void AddOrUpdateSymbolDictionary(SymbolEntry updateNode)
        {
            if (_um.IsBrightpoolUser && !(InstrumetHelperCls.IsBrightPoolExchange(updateNode.SymbolSfx) || InstrumetHelperCls.IsCurrencyExchange(updateNode.SymbolSfx)))
            {
                return;    // do not allow an update that is not brightpool, we get all the updates by default
            }

            // NOTE: This prevents accidental deletion of master instrument
            if (updateNode.SymbolSfx.Equals(InstrumentDefinitionRENVOLIO.FactoryKey))
            {
                return;
            }

            //check if symbol is UK/IE
            if (updateNode.IsEuropean)
            {
                _instrumentDefinitionService.AddEuropeanSymbol(updateNode.Symbol);
            }

            lock (HierarchyUpdateLock)
            {
                if (updateNode.Deleted)
                {
                    if (_leafNodeToSymbolEntryDictionary.ContainsKey(updateNode.Symbol))
                        _leafNodeToSymbolEntryDictionary.Remove(updateNode.Symbol);
                }
                else
                {
                    if (!_leafNodeToSymbolEntryDictionary.ContainsKey(updateNode.Symbol))
                        _leafNodeToSymbolEntryDictionary.Add(updateNode.Symbol, updateNode);
                    else
                        _leafNodeToSymbolEntryDictionary[updateNode.Symbol] = updateNode;
                }
            }

            // ParentRoot picks the tree when it is set. Otherwise the entry's own Path is the root
            // key. Example: ParentRoot "R" and Path "R#A" use root "R".
            var rootPath = string.IsNullOrEmpty(updateNode.ParentRoot) ? updateNode.Path : updateNode.ParentRoot;
            var rootNode = FindRootNodeInDictionary(rootPath);

            if (rootNode == null)
            {
                // A new root is built and filled by UpdateTree before it is added to the
                // dictionary. So its first UpdateEvent fires while the root is not yet in
                // SymbolDictionary.
                rootNode = SymbolEntryRepository.GetSymbolEntry(rootPath, rootPath, updateNode.SymbolSfx);

                UpdateTree(rootNode, updateNode);
                lock (HierarchyUpdateLock)
                {
                    _rootSymbolToRootNodeDictionary.Add(rootPath, rootNode);
                }
            }
            else
                UpdateTree(rootNode, updateNode);
        }

        /// <summary>
        /// Keeps the larger of the stored and incoming versions for each suffix. Example: stored 7,
        /// incoming 5 stays 7, and incoming 9 becomes 9. FileVersion receives the raw value and
        /// keeps its own maximum. Empty suffixes are ignored.
        /// </summary>
        private void AddOrUpdateExchangeVersions(string symbolSfx, long versionNumber)
        {
            if (string.IsNullOrEmpty(symbolSfx))
            {
                return;
            }

            lock (ExchangesUpdateLock)
            {
                long savedVersion;
                if (_exchangeVersions.TryGetValue(symbolSfx, out savedVersion))
                {
                    _exchangeVersions[symbolSfx] = Math.Max(savedVersion, versionNumber);
                }
                else
                {
                    _exchangeVersions.Add(symbolSfx, versionNumber);
                }

                FileVersion = versionNumber;
            }
        }

        /// <summary>
        /// Each element is deserialized from its own OuterXml. The result is null when PATH or
        /// EXCHANGE is empty, or when the exchange has no permission. Deserialization errors
        /// propagate to the catch in ProcessSymbolEntryUpdate.
        /// </summary>
        private SymbolEntry LoadSymbolEntryFromXml(XmlNode node)
        {
            SymbolEntry symbolEntry = null;

            using (var reader = new StringReader(node.OuterXml))
            {
                var dataTransferObject = (SYMBOL_ENTRY)_serializer.Deserialize(reader);

                if (!string.IsNullOrEmpty(dataTransferObject.PATH) &&
                    !string.IsNullOrEmpty(dataTransferObject.EXCHANGE) &&
                    HasExchangePermission(dataTransferObject.EXCHANGE))
                {
                    symbolEntry = SymbolEntryRepository.GetSymbolEntry(dataTransferObject, true);
                }
            }

            return symbolEntry;
        }
        #endregion
        #endregion
    }
}
