/*
 * Downloads instrument definitions for every exchange that allows viewing its instruments, writes
 * them into a snapshot database, and logs how that database differs from the deltas database. The
 * constructor sets the database environment and runs a first comparison. In Production or Default
 * it also deletes the database directory once the deltas file is at least 14 days old.
 * InitialiseAsync runs Initialise on the thread pool. Outside Production and Default, that
 * rebuilds the snapshot file and table, requests snapshots in batches of up to 64 exchanges, and
 * compares again. Replies arrive through the SnapshotUpdate event: instrument messages go to the
 * current batch's inserter, and a final-fragment message releases the batch wait for its exchange.
 */
using CALRIRIX.Business.DbConnectionHelper;
using CALRIRIX.Business.Instruments;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace CALRIRIX.Business
{
    public class SnapshotDownloader
    {
        /// <summary>
        /// Created in Initialise and disposed in its finally block; it supplies the list of
        /// exchanges that StartDataRequests requests.
        /// </summary>
        private ExchangeDefinition_Handler _exchangeHandler;
        private Stopwatch _stopWatch = new Stopwatch();
        /// <summary>
        /// Keyed by exchange name and replaced for each batch, so it only ever holds the current
        /// batch's exchanges. ProcessFixMessge reads it from the event callback.
        /// </summary>
        private Dictionary<string, ManualResetEvent> _waitHandles;
        /// <summary>
        /// Bound to the current batch's connection. WriteToDB uses it from the event callback, so
        /// inserts only reach the database while StartDataRequests is inside that batch's using
        /// block.
        /// </summary>
        private DBOperationInsert _inserter;

        private const int MAXIMUM_WAIT_OBJECTS = 64;     //The maximum allowable outstanding instrument requests at once (elements of WaitAll method).
        /// <summary>
        /// Age in days at which the deltas file counts as out of date; a file created 15 days ago
        /// gives 15 &gt;= 14, so IsDeltasDBOutOfDate returns true.
        /// </summary>
        public const int SNAPSHOT_DOWNLOAD_FREQUENCY_DAYS = 14;
        private const int BATCH_WAIT_MINUTES = 10;      //How long a batch waits for its exchanges' final fragments.

        public SnapshotDownloader(string env)
        {
            DbConnectionHelper.DbConnectionHelper.Environment = env;

            // Runs before any deletion so that the log records the differences between the
            // existing files; if either file is missing it only logs an error.
            CompareDBs();

            // Only Production and Default environments can trigger this; the recursive
            // Directory.Delete removes every file under the base path, the deltas and snapshot
            // files included.
            if ((DbConnectionHelper.DbConnectionHelper.Environment == "Production" || DbConnectionHelper.DbConnectionHelper.Environment == "Default") && IsDeltasDBOutOfDate())
            {
                Logger.LogInfo($"Deltas DB older than {SNAPSHOT_DOWNLOAD_FREQUENCY_DAYS} days - deleting to force snapshot download");
                if (Directory.Exists(DbConnectionHelper.DbConnectionHelper.DBBasePath))
                {
                    Directory.Delete(DbConnectionHelper.DbConnectionHelper.DBBasePath, true);
                }
            }
        }

        /// <summary>
        /// Kick off instrument download on another thread when called.
        /// </summary>
        public void InitialiseAsync()
        {
            // Returns at once and does not flow the caller's execution context to the worker;
            // Initialise receives null as its state.
            ThreadPool.UnsafeQueueUserWorkItem(Initialise, null);
        }

        private bool IsDeltasDBOutOfDate()
        {
            FileInfo fileInfo = new FileInfo(DbConnectionHelper.DbConnectionHelper.DbDeltasFilePath);
            // For a file that does not exist, FileInfo reports a creation time far in the past, so
            // a missing deltas file also counts as out of date.
            return DateTime.Now - fileInfo.CreationTime >= TimeSpan.FromDays(SNAPSHOT_DOWNLOAD_FREQUENCY_DAYS);
        }


        private void Initialise(object obj)
        {
            try
            {
                try
                {
                    // Subscribes before any request is sent so that no reply is missed; the
                    // finally block unsubscribes even when the download throws.
                    InstrumentDefinitionService.Instance.SnapshotUpdate += Instance_SnapshotUpdate;

                    _exchangeHandler = new ExchangeDefinition_Handler();

                    // In Production and Default only the subscription and handler setup happen;
                    // the download and second comparison run only in other environments.
                    if (DbConnectionHelper.DbConnectionHelper.Environment != "Production" && DbConnectionHelper.DbConnectionHelper.Environment != "Default")
                    {
                        SetupDB();
                        StartDataRequests();
                        // This second comparison reflects the freshly downloaded snapshot rather
                        // than the files found at construction.
                        CompareDBs();
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError("Snapshot instrument download error", ex);
                }
            }
            finally
            {
                InstrumentDefinitionService.Instance.SnapshotUpdate -= Instance_SnapshotUpdate;
                _exchangeHandler?.Dispose();
            }
        }

        private void DumpDeleted()
        {
            // Each entry is logged as (value)[Symbol, SymbolSFX], both to the logger and to the DB
            // log file.
            Dictionary<StoredInstrument, string> deleted = DiskBasedInstruments.DeletedInstruments;

            string deletedDumpMessage =
                $"Delta instruments deleted ({deleted.Count()}): {string.Join(",", deleted.Select(d => $"({d.Value})[{d.Key.Symbol}, {d.Key.SymbolSFX}]"))}";

            Logger.LogInfo(deletedDumpMessage);
            AppendToLog(deletedDumpMessage);
        }

        private void StartDataRequests()
        {
            _stopWatch.Start();
            Logger.LogInfo("Starting SnapshotDownload");

            // Only exchanges flagged CanViewInstruments are requested; the rest never get a wait
            // handle.
            List<KeyValuePair<string, ExchangeDefinition>> exchangesToDownload = _exchangeHandler.GetExchanges().Where(e => e.Value.CanViewInstruments).ToList();

            // With 150 exchanges this yields batches of 64, 64 and 22, each with its own
            // connection and transaction, so there is one commit per batch.
            foreach (var batch in Batch(exchangesToDownload, MAXIMUM_WAIT_OBJECTS))
            {
                using (var connection = DbConnectionHelper.DbConnectionHelper.GetConnection(true))
                {
                    connection.Open();
                    using (var tr = connection.BeginTransaction())
                    {
                        // Assigning the field lets the event callback insert through this batch's
                        // connection and transaction.
                        using (_inserter = new DBOperationInsert(connection))
                        {
                            // Handles exist before the requests go out, so a final fragment that
                            // arrives quickly still finds its handle; ToDictionary throws if two
                            // exchanges in a batch share a key.
                            _waitHandles = batch.ToDictionary(x => x.Key, x => new ManualResetEvent(false));

                            RequestBatchSnapshotDownload(batch);

                            var waitObjects = _waitHandles.Values.ToArray();

                            // Blocks until every exchange in the batch has received its final
                            // fragment, or for BATCH_WAIT_MINUTES at most; the exchanges still
                            // missing then are logged and the batch is committed as it stands.
                            // WaitAll accepts at most 64 handles, which is why batches are capped
                            // at MAXIMUM_WAIT_OBJECTS.
                            if (!WaitHandle.WaitAll(waitObjects, TimeSpan.FromMinutes(BATCH_WAIT_MINUTES)))
                            {
                                // WaitOne(0) polls each handle without blocking, so only the
                                // exchanges whose handles are still unset are listed.
                                Logger.LogError($"SnapshotDownload incomplete, no final fragment from: {string.Join(",", _waitHandles.Where(w => !w.Value.WaitOne(0)).Select(w => w.Key))}");
                            }
                        }

                        // Runs after the inserter is disposed and whether or not the wait timed
                        // out, so partial batches are kept.
                        tr.Commit();
                    }
                }
            }

            // Integer division truncates: 2500 ms is reported as 2s.
            Logger.LogInfo($"SnapshotDownload completed in {(_stopWatch.ElapsedMilliseconds / 1000)}s");
            _stopWatch.Stop();
            // Appends the completion date as a line in the DB log file.
            AppendToLog(DateTime.Now.ToShortDateString());
        }

        private void CompareDBs()
        {
            // Both files must exist; otherwise nothing is compared and the deleted-instrument dump
            // is skipped too.
            if (!File.Exists(DbConnectionHelper.DbConnectionHelper.DbSnapshotFilePath) || !File.Exists(DbConnectionHelper.DbConnectionHelper.DbDeltasFilePath))
            {
                Logger.LogError("Snapshot compare error: missing DB files");
            }
            else
            {
                IDictionary<string, string> snapshotInstruments = DbConnectionHelper.DbConnectionHelper.GetAllSymbolsAndExchanges(false);
                IDictionary<string, string> deltaInstruments = DbConnectionHelper.DbConnectionHelper.GetAllSymbolsAndExchanges(true);
                
                // Except compares whole symbol/exchange pairs, so a symbol whose exchange differs
                // between the two databases shows up in both lists.
                List<KeyValuePair<string, string>> originalInstruments = deltaInstruments.Except(snapshotInstruments).ToList();
                string dumpMessage =
                    $"Instruments in snapshot DB but not in deltas DB ({originalInstruments.Count()}): {string.Join(",", originalInstruments)}";
                Logger.LogInfo(dumpMessage);
                AppendToLog(dumpMessage);

                List<KeyValuePair<string, string>> newInstruments = snapshotInstruments.Except(deltaInstruments).ToList();
                dumpMessage = $"Instruments in deltas DB but not in snapshot DB ({newInstruments.Count()}): {string.Join(",", newInstruments)}";
                Logger.LogInfo(dumpMessage);
                AppendToLog(dumpMessage);

                DumpDeleted();
            }
        }

        private void AppendToLog(string str)
        {
            // AppendAllText creates the file if it is missing, and each call adds exactly one
            // line.
            File.AppendAllText(DbConnectionHelper.DbConnectionHelper.DbLogFilePath, str + Environment.NewLine);
        }

        private void Instance_SnapshotUpdate(object sender, FixMessage e)
        {
            OnRequesterUpdate(e);
        }

        /// <summary>
        /// Groups by index / batchSize; with batchSize 64, index 63 falls in group 0 and index 64
        /// in group 1, and input order is kept. A batchSize of 0 throws DivideByZeroException once
        /// the result is enumerated.
        /// </summary>
        public IEnumerable<IEnumerable<T>> Batch<T>(IEnumerable<T> items, int batchSize)
        {
            return items.Select((item, index) => new {item, index})
                        .GroupBy(x => x.index / batchSize)
                        .Select(g => g.Select(x => x.item));
        }

        private void RequestBatchSnapshotDownload(IEnumerable<KeyValuePair<string, ExchangeDefinition>> batch)
        {
            foreach (var exchDef in batch)
            {
                InstrumentDefinitionService.Instance.RequestSnapshot(exchDef.Key);
            }
        }

        private void OnRequesterUpdate(FixMessage instrumentUpdateMessage)
        {
            string msgType;
            // Only replies tagged with the SnapshotDownload request handler are handled; all other
            // updates on the shared event are ignored.
            if (instrumentUpdateMessage.TryGet(FixTag.RequestHandler, out msgType) && msgType == "SnapshotDownload")
            {
                string exchange = null;
                if (instrumentUpdateMessage.Exists(FixTag.Symbol))
                {
                    exchange = instrumentUpdateMessage.Get(FixTag.Symbol);
                }

                // A non-empty Symbol marks an instrument definition; a message without one is
                // treated as a control message and checked for a final fragment.
                if (!string.IsNullOrEmpty(exchange))
                {
                    //When instrument deletion occurs, the exchange instrument deletion across a fair few exchanges / symbols
                    //can cause a lot of messages to be returned. To put the lid on this, don't write them to the DB.
                    //In this case all instruments downloaded as part of the request are a perfect subset of the existing instrument database
                    //and there's no point in writing this many redundant messages.
                    if (!IsThisADeleteMessage(instrumentUpdateMessage))
                    {
                        WriteToDB(instrumentUpdateMessage);
                    }
                }
                else
                {
                    ProcessFixMessge(instrumentUpdateMessage);
                }
            }
        }

        /// <summary>
        /// Sets a wait handle only when MsgType is "d", LastFragment is "Y" and SecurityExchange is
        /// present; any other message changes nothing.
        /// </summary>
        public void ProcessFixMessge(FixMessage message)
        {
            string msgCode;
            if (message.TryGet(FixTag.MsgType, out msgCode))
            {
                if(msgCode == "d")
                {
                    string lastFragment;
                    if(message.TryGet(FixTag.LastFragment, out lastFragment))
                    {
                        if(lastFragment == "Y")
                        {
                            string exchange;
                            if(message.TryGet(FixTag.SecurityExchange, out exchange)) //In this case, This is the exchange, not MIC code.
                            {
                                // This releases the wait in StartDataRequests for this exchange.
                                // A late fragment of an exchange outside the current batch, whose
                                // wait timed out, releases nothing.
                                ManualResetEvent waitHandle;
                                // TryGetValue leaves exchanges outside the current batch alone
                                // instead of throwing.
                                if (_waitHandles.TryGetValue(exchange, out waitHandle))
                                    waitHandle.Set();
                            }
                        }
                    }
                }
            }
        }

        private bool IsThisADeleteMessage(FixMessage instrumentUpdateMessage)
        {
            string deleteIndicator;
            if (instrumentUpdateMessage.TryGet(FixTag.InstrumentStatusDeleted, out deleteIndicator))
            {
                // The comparison ignores case, so "y" also marks a deletion; a missing tag counts
                // as not deleted.
                if (deleteIndicator.ToUpper() == "Y") return true;
            }
            return false;
        }
        
        /// <summary>
        /// Deletes the DB log file and any existing snapshot file so the download fills an empty
        /// table; when the base directory is missing it is created instead.
        /// </summary>
        private void SetupDB()
        {
            if(File.Exists(DbConnectionHelper.DbConnectionHelper.DbLogFilePath))
            {
                File.Delete(DbConnectionHelper.DbConnectionHelper.DbLogFilePath);
            }

            //Deltas DB should be blown away as well, but we can't do that. It's in use
            //by the delta manager. This should only be an edge case, and if it happens, the stored instrument
            //downloader should pick the issues up and download a new snapshot.
            if (!Directory.Exists(DbConnectionHelper.DbConnectionHelper.DBBasePath))
            {
                Directory.CreateDirectory(DbConnectionHelper.DbConnectionHelper.DBBasePath);
            }
            else
            {
                if (File.Exists(DbConnectionHelper.DbConnectionHelper.DbSnapshotFilePath))
                {
                    File.Delete(DbConnectionHelper.DbConnectionHelper.DbSnapshotFilePath);
                }
            }

            // Table and indexes must exist before StartDataRequests opens its batch transactions
            // and inserts.
            CreateTable();
        }

        /// <summary>
        /// Creates the Instruments table and its indexes in one transaction; IF NOT EXISTS makes a
        /// repeat call leave existing objects untouched.
        /// </summary>
        private void CreateTable()
        {
            using (var connection = DbConnectionHelper.DbConnectionHelper.GetConnection(true))
            {
                connection.Open();
                using (var tr = connection.BeginTransaction())
                {
                    using (var cmd = connection.CreateCommand())
                    {
                        // ID is the primary key, so each stored row has a distinct ID.
                        cmd.CommandText = "CREATE TABLE IF NOT EXISTS Instruments " +
                                          "(ID TEXT, Symbol TEXT, SymbolSfx TEXT, L2_InstrumentType TEXT, SecurityID TEXT, Currency TEXT, SecurityDesc TEXT, L2_RICCode TEXT, L2_RICCodeFutures TEXT, L2_RICCodeMultileg TEXT, IsFuture TEXT, IsEquity TEXT, IsFX TEXT, IsOTC TEXT, VersionNum TEXT, SOR TEXT, TickMatrix TEXT, MTFTicker TEXT, Fields TEXT, " +
                                          "CONSTRAINT PrimKey_ID PRIMARY KEY (ID))";
                        cmd.ExecuteNonQuery();
                    }
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText =
                            "CREATE INDEX IF NOT EXISTS SymbolIndex ON Instruments (Symbol)";
                        cmd.ExecuteNonQuery();
                    }
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText =
                            "CREATE INDEX IF NOT EXISTS SecurityIDIndex ON Instruments (SecurityID)";
                        cmd.ExecuteNonQuery();
                    }
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText =
                            "CREATE INDEX IF NOT EXISTS L2_RICCodeIndex ON Instruments (L2_RICCode)";
                        cmd.ExecuteNonQuery();
                    }
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText =
                            "CREATE INDEX IF NOT EXISTS MTFTicker ON Instruments (MTFTicker)";
                        cmd.ExecuteNonQuery();
                    }
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText =
                            "CREATE INDEX IF NOT EXISTS L2_RICCodeFuturesIndex ON Instruments (L2_RICCodeFutures)";
                        cmd.ExecuteNonQuery();
                    }
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText =
                            "CREATE INDEX IF NOT EXISTS L2_RICCodeMultilegIndex ON Instruments (L2_RICCodeMultileg)";
                        cmd.ExecuteNonQuery();
                    }
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText =
                            "CREATE INDEX IF NOT EXISTS CurrencyIndex ON Instruments (Currency)";
                        cmd.ExecuteNonQuery();
                    }
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText =
                            "CREATE INDEX IF NOT EXISTS SecurityDescIndex ON Instruments (SecurityDesc)";
                        cmd.ExecuteNonQuery();
                    }
                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// Runs on the event callback thread and depends on _inserter belonging to the batch
        /// currently being waited on.
        /// </summary>
        private void WriteToDB(FixMessage msg)
        {
            StoredInstrument si = new StoredInstrument(msg);
            // Arguments are positional and must stay in the order the inserter expects.
            var res = _inserter.Insert(si.Key, si.Symbol, si.SymbolSFX, si.L2_InstrumentType, si.SecurityID, si.Currency,
                si.SecurityDesc, si.L2_RICCode, si.L2_RICCodeFutures, si.L2_RICCodeMultileg,
                si.IsFuture, si.IsEquity, si.IsFX, si.IsOTC, si.Version, si.SOR, si.TickMatrixName, si.L2_MTFTicker, si.SecurityStatus, si.Fields);
            // A failed insert is only logged; the download continues with the next message.
            if (!res)
            {
                Logger.LogError($"Failed to insert stored instrument {si.Key} to snapshot DB {DbConnectionHelper.DbConnectionHelper.DbSnapshotFilePath}");
            }
        }
    }
}
