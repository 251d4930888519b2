/*
 * Keeps instrument records in a per-user, per-environment SQLite file and answers lookups by key,
 * exchange, alternate code, symbol prefix and free-text search. Every database call runs under
 * _dbLock on one lazily opened connection, which GetConnection creates on first use and
 * CloseConnection drops when the user or environment changes or on Dispose. Add merges an incoming
 * record with the stored one inside a transaction and then, outside the lock, calls the callbacks
 * registered through AddInterestInInstrument for that key. Multi-value lookups split their values
 * into chunks of at most 500 bound parameters. A search can be cancelled by id from another thread
 * while it runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business.Instruments
{
    /// <summary>
    /// The instrument store on disk: one SQLite table "Instruments" (the 23 columns DBOperationInsert
    /// writes, the raw FIX fields last) per user and environment, under Config\&lt;user&gt;\&lt;environment&gt;.
    /// It is kept between sessions, so a logon only downloads what is newer than the stored
    /// versions. One connection is shared and every call takes the store's lock.
    /// </summary>
    public class DiskBasedInstruments : IDisposable
    {
        private const string DbFileName = "Instruments.s3db";
        private const string DefaultUser = "Default";
        /// <summary>
        /// Upper bound on the bound parameters in one IN (...) query; Chunks splits longer value
        /// lists into several queries.
        /// </summary>
        private const int MaxParametersPerQuery = 500;
        /// <summary>
        /// Once this many cancelled search ids are held, CancelSearch empties the whole set before
        /// adding the next one.
        /// </summary>
        private const int MaxCancelledSearches = 1000;

        /// <summary>
        /// Every column is TEXT, so VersionNum is cast to INTEGER wherever versions are compared.
        /// </summary>
        private const string TableColumns =
            "ID TEXT, Symbol TEXT, SymbolSfx TEXT, L2_InstrumentType TEXT, SecurityID TEXT, Currency TEXT, SecurityDesc TEXT, " +
            "L2_RICCode TEXT, L2_RICCodeFutures TEXT, L2_RICCodeMultileg TEXT, IsFuture TEXT, IsEquity TEXT, IsFX TEXT, IsOTC TEXT, " +
            "IsRENVOLIO TEXT, VersionNum TEXT, SOR TEXT, TickMatrix TEXT, MTFTicker TEXT, SecurityStatus TEXT, IsOrderBook TEXT, " +
            "IsQuoteBook TEXT, Fields TEXT";

        /// <summary>
        /// Static, so it collects deletions from every instance in the process; it is locked on
        /// itself rather than on _dbLock.
        /// </summary>
        private static readonly Dictionary<StoredInstrument, string> _deletedInstruments = new Dictionary<StoredInstrument, string>();

        /// <summary>
        /// Guards _connection and the writes to _environment and _user, so a connection is never
        /// swapped while a query is using it.
        /// </summary>
        private readonly object _dbLock = new object();
        /// <summary>
        /// Guards only _cancelledSearches, so a search in progress can be cancelled without waiting
        /// for _dbLock.
        /// </summary>
        private readonly object _searchLock = new object();
        /// <summary>
        /// Ids of cancelled searches; ForgetSearch removes an id once its search returns.
        /// </summary>
        private readonly HashSet<string> _cancelledSearches = new HashSet<string>();
        /// <summary>
        /// Key, normalised by StoredInstrument.GenerateKey, to the callbacks registered for it;
        /// entries are never removed, and the dictionary is locked on itself.
        /// </summary>
        private readonly Dictionary<string, List<Action<StoredInstrument>>> _interests = new Dictionary<string, List<Action<StoredInstrument>>>();

        /// <summary>
        /// Null until GetConnection first succeeds, and again after CloseConnection.
        /// </summary>
        private SQLiteConnection _connection;
        private string _environment;
        private string _user;

        /// <summary>
        /// The instruments deleted from any store in this process, with the UTC time of the
        /// deletion. Returns a copy.
        /// </summary>
        public static Dictionary<StoredInstrument, string> DeletedInstruments
        {
            get
            {
                // The copy is made under the lock, so a caller can enumerate it while other
                // threads keep deleting.
                lock (_deletedInstruments)
                {
                    return new Dictionary<StoredInstrument, string>(_deletedInstruments);
                }
            }
        }

        /// <summary>
        /// Changing the environment or the user moves the store to that one's file.
        /// </summary>
        public string Environment
        {
            get { return _environment; }
            set
            {
                // Only the old connection is closed here; the new file is opened by the next call
                // that needs it.
                lock (_dbLock)
                {
                    // Setting the same value again keeps the open connection.
                    if (_environment == value) return;
                    _environment = value;
                    CloseConnection();
                }
            }
        }

        public string User
        {
            get { return _user; }
            set
            {
                lock (_dbLock)
                {
                    // An empty or null user maps to the Default folder in GetConnection.
                    if (_user == value) return;
                    _user = value;
                    CloseConnection();
                }
            }
        }

        #region Add and delete

        /// <summary>
        /// Stores the instrument. A record already stored under the key is replaced when the new
        /// one is on another exchange, merged with the new fields when the new one is not older,
        /// and kept as it is when the new one is older. Those interested in the key are then told.
        /// </summary>
        public void Add(StoredInstrument si)
        {
            // A record without a symbol is ignored and nobody is told about it.
            if (si == null || string.IsNullOrEmpty(si.Symbol)) return;

            StoredInstrument stored = null;
            lock (_dbLock)
            {
                var cnn = GetConnection();
                if (cnn == null) return;

                // The lookup and the write below happen under one lock, so no other thread can
                // store the key in between.
                var existing = SelectIDLocked(cnn, si.Key);
                // With no stored record, or with one on another exchange, the new record is
                // written as it arrives.
                if (existing == null || existing.HasDifferentExchangeSymbol(si.Message))
                {
                    stored = si;
                }
                else if (existing.IsOlderThan(si.Message) || existing.IsSameVersion(si.Message))
                {
                    existing.MergeInstrumentMessage(si);
                    // A fresh StoredInstrument is built from the merged message, so its key and
                    // column values are read again from the merged fields.
                    stored = new StoredInstrument(existing.Message);
                }

                if (stored != null)
                {
                    // The delete and insert are committed together; an exception before Commit
                    // leaves the transaction uncommitted, and disposing it rolls it back, so the
                    // old row stays.
                    using (var transaction = cnn.BeginTransaction())
                    {
                        using (var delete = new DBOperationDelete(cnn))
                        {
                            // Deleting the key first keeps one row per key even though the table
                            // has no unique constraint.
                            delete.Delete(stored.Key);
                        }
                        using (var insert = new DBOperationInsert(cnn))
                        {
                            insert.Insert(stored.Key, stored.Symbol, stored.SymbolSFX, stored.L2_InstrumentType,
                                stored.SecurityID, stored.Currency, stored.SecurityDesc, stored.L2_RICCode, stored.L2_RICCodeFutures, stored.L2_RICCodeMultileg,
                                stored.IsFuture, stored.IsEquity, stored.IsFX, stored.IsOTC, stored.IsRENVOLIO, stored.Version,
                                stored.SOR, stored.TickMatrixName, stored.L2_MTFTicker, stored.SecurityStatus, stored.IsOrderBook, stored.IsQuoteBook,
                                stored.Fields);
                        }
                        transaction.Commit();
                    }
                }
            }

            // Callbacks run after the lock is released, so a slow callback does not hold up other
            // store calls.
            if (stored != null)
                TellInterested(stored);
        }

        /// <summary>
        /// Deletes the record of the instrument's key and notes it in DeletedInstruments.
        /// </summary>
        public void DeleteID(StoredInstrument si)
        {
            if (si == null || string.IsNullOrEmpty(si.Key)) return;

            bool deleted;
            lock (_dbLock)
            {
                var cnn = GetConnection();
                if (cnn == null) return;
                using (var delete = new DBOperationDelete(cnn))
                {
                    // Delete reports whether a row went; only then is the instrument listed among
                    // the deleted.
                    deleted = delete.Delete(si.Key);
                }
            }

            if (deleted)
            {
                lock (_deletedInstruments)
                {
                    // The time is written in the round-trip "o" format, so it keeps its UTC offset
                    // and full precision; a later entry for the same key object replaces the
                    // earlier time.
                    _deletedInstruments[si] = DateTime.UtcNow.ToString("o");
                }
            }
        }

        /// <summary>
        /// Calls callBack with the stored record each time an instrument with the key is stored.
        /// </summary>
        public void AddInterestInInstrument(string key, Action<StoredInstrument> callBack)
        {
            if (string.IsNullOrEmpty(key) || callBack == null) return;
            // The key goes through the same GenerateKey step that Keys applies, so it has to match
            // the Key of the record Add later stores for TellInterested to find it.
            key = StoredInstrument.GenerateKey(key);
            lock (_interests)
            {
                List<Action<StoredInstrument>> callBacks;
                if (!_interests.TryGetValue(key, out callBacks))
                {
                    callBacks = new List<Action<StoredInstrument>>();
                    _interests.Add(key, callBacks);
                }
                // Callbacks are not de-duplicated, so a callback registered twice is called twice.
                callBacks.Add(callBack);
            }
        }

        #endregion

        #region Selects by key, code and exchange

        /// <summary>
        /// The record stored under the key, or null.
        /// </summary>
        public StoredInstrument SelectID(string key)
        {
            if (string.IsNullOrEmpty(key)) return null;
            lock (_dbLock)
            {
                var cnn = GetConnection();
                // The key is looked up as given, without passing through GenerateKey.
                return cnn == null ? null : SelectIDLocked(cnn, key);
            }
        }

        /// <summary>
        /// The record stored under the key on the exchange (symbol suffix), or null.
        /// </summary>
        public StoredInstrument SelectID(string key, string exchange)
        {
            if (string.IsNullOrEmpty(key)) return null;
            lock (_dbLock)
            {
                var cnn = GetConnection();
                if (cnn == null) return null;
                using (var select = new DBOperationSelectOnID(cnn, exchange))
                {
                    return ToStoredInstrument(select.Select(key, exchange));
                }
            }
        }

        /// <summary>
        /// The records stored under the symbols' keys; symbols not stored are left out.
        /// </summary>
        public List<StoredInstrument> SelectAllIDs(List<string> symbols)
        {
            // Keys turns each symbol into its key, so rows are matched on the ID column; the
            // result has no set order and may be shorter than the input.
            return SelectFieldsIn("ID", Keys(symbols)).Select(f => new StoredInstrument(f)).ToList();
        }

        /// <summary>
        /// Key to raw fields of the records stored under the keys.
        /// </summary>
        public Dictionary<string, string> SelectAllFieldsAndIDs(List<string> keys)
        {
            var result = new Dictionary<string, string>();
            var keyList = Keys(keys);
            // Returning before the lock means an empty or null list never opens the store.
            if (keyList.Count == 0) return result;

            lock (_dbLock)
            {
                var cnn = GetConnection();
                if (cnn == null) return result;
                foreach (var chunk in Chunks(keyList))
                {
                    using (var cmd = CreateInCommand(cnn, "SELECT ID, Fields FROM Instruments WHERE ID IN ({0})", chunk))
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var id = reader.GetValue(0) as string;
                            var fields = reader.GetValue(1) as string;
                            // When two rows share an id, the first row read is kept.
                            if (id != null && fields != null && !result.ContainsKey(id))
                                result.Add(id, fields);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The instrument whose alternate code (SecurityID) is isin, or null.
        /// </summary>
        public StoredInstrument SelectISIN(string isin)
        {
            if (string.IsNullOrEmpty(isin)) return null;
            lock (_dbLock)
            {
                var cnn = GetConnection();
                if (cnn == null) return null;
                using (var select = new DBOperationSelectOnISIN(cnn))
                {
                    return ToStoredInstrument(select.Select(isin));
                }
            }
        }

        /// <summary>
        /// The instruments whose alternate code (SecurityID) is one of the codes.
        /// </summary>
        public List<StoredInstrument> SelectAlts(List<string> codes)
        {
            // Codes are used as given, without GenerateKey; empty codes and repeats are removed
            // before the query.
            var codeList = codes == null ? new List<string>() : codes.Where(c => !string.IsNullOrEmpty(c)).Distinct().ToList();
            return SelectFieldsIn("SecurityID", codeList).Select(f => new StoredInstrument(f)).ToList();
        }

        /// <summary>
        /// The instruments whose symbol starts with symBeg (any case).
        /// </summary>
        public List<StoredInstrument> SelectSymbolLike(string symBeg)
        {
            lock (_dbLock)
            {
                var cnn = GetConnection();
                // When the store cannot be opened, an empty list is returned instead of null.
                if (cnn == null) return new List<StoredInstrument>();
                using (var select = new DBOperationSelectOnSymbolBegining(cnn))
                {
                    return select.Select(symBeg).Select(f => new StoredInstrument(f)).ToList();
                }
            }
        }

        /// <summary>
        /// The instruments of the exchange (symbol suffix).
        /// </summary>
        public List<StoredInstrument> SelectSymbolSfx(string symbolSfx)
        {
            lock (_dbLock)
            {
                var cnn = GetConnection();
                if (cnn == null) return new List<StoredInstrument>();
                using (var select = new DBOperationSelectOnSymbolSfx(cnn))
                {
                    return select.Select(symbolSfx).Select(f => new StoredInstrument(f)).ToList();
                }
            }
        }

        #endregion

        #region Search

        /// <summary>
        /// The instruments whose symbol, RIC codes, MTF ticker, currency or description (not for
        /// FX) starts with searchString. Empty when the search is cancelled before it ends.
        /// </summary>
        public List<StoredInstrument> SearchForAllBegining(string searchString, string searchId)
        {
            var results = new List<StoredInstrument>();
            // An id cancelled before the search starts makes it return at once; ForgetSearch then
            // clears the id so it can be used again.
            if (IsCancelled(searchId)) return ForgetSearch(searchId, results);

            DataSet ds;
            lock (_dbLock)
            {
                var cnn = GetConnection();
                // Cancellation is checked again once the lock is held, since waiting for the lock
                // may have taken a while.
                if (cnn == null || IsCancelled(searchId)) return ForgetSearch(searchId, results);
                using (var select = new DBOperationSelectOnSearchTerms(cnn))
                {
                    // The query itself cannot be interrupted; cancellation can only take effect
                    // before it starts or while its rows are read.
                    ds = select.Select(searchString);
                }
            }

            // The rows are turned into records outside the lock, so other store calls are not held
            // up by a long result.
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                // A cancellation while rows are read throws away the partial results and returns
                // an empty list, as the summary says.
                if (IsCancelled(searchId)) return ForgetSearch(searchId, new List<StoredInstrument>());
                // Column 0 of the search result holds the raw FIX fields of each match.
                var fields = row[0] as string;
                if (!string.IsNullOrEmpty(fields))
                    results.Add(new StoredInstrument(fields));
            }
            return ForgetSearch(searchId, results);
        }

        /// <summary>
        /// Makes the search with that id stop and return nothing.
        /// </summary>
        public void CancelSearch(string searchId)
        {
            if (searchId == null) return;
            lock (_searchLock)
            {
                // A search cancelled after it ended leaves its id behind; the set is kept small.
                if (_cancelledSearches.Count >= MaxCancelledSearches)
                    _cancelledSearches.Clear();
                // Ids are stored as given; cancelling an id that no search ever uses leaves it in
                // the set until the set is emptied.
                _cancelledSearches.Add(searchId);
            }
        }

        #endregion

        #region Exchange and type queries

        /// <summary>
        /// The distinct non-empty instrument types stored.
        /// </summary>
        public List<string> GetInstrumentTypes()
        {
            // Empty and null types are filtered by the query, and SelectStrings drops any left
            // over.
            return SelectStrings("SELECT DISTINCT L2_InstrumentType FROM Instruments WHERE L2_InstrumentType IS NOT NULL AND L2_InstrumentType <> '' ORDER BY L2_InstrumentType");
        }

        /// <summary>
        /// Segment to the highest instrument version stored for it; segments with no instruments
        /// are left out.
        /// </summary>
        public Dictionary<string, string> GetHighestVersionNumberForTheseSegIDs(List<string> segs)
        {
            var result = new Dictionary<string, string>();
            var segList = segs == null ? new List<string>() : segs.Where(s => !string.IsNullOrEmpty(s)).Distinct().ToList();
            if (segList.Count == 0) return result;

            lock (_dbLock)
            {
                var cnn = GetConnection();
                if (cnn == null) return result;
                foreach (var chunk in Chunks(segList))
                {
                    // VersionNum is text, so MAX is taken over its integer cast; otherwise "9"
                    // would rank above "10" and a segment holding versions 9 and 10 would report
                    // 9.
                    using (var cmd = CreateInCommand(cnn, "SELECT SymbolSfx, MAX(CAST(VersionNum AS INTEGER)) FROM Instruments WHERE SymbolSfx IN ({0}) GROUP BY SymbolSfx", chunk))
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var seg = reader.GetValue(0) as string;
                            var version = reader.GetValue(1);
                            // A group whose versions are all NULL gives DBNull from MAX and is
                            // left out.
                            if (seg != null && version != null && version != DBNull.Value)
                                result[seg] = Convert.ToString(version, System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The symbols stored on the segments.
        /// </summary>
        public List<string> GetSymbolsForTheseSegments(List<string> segs)
        {
            var segList = segs == null ? new List<string>() : segs.Where(s => !string.IsNullOrEmpty(s)).Distinct().ToList();
            var result = new List<string>();
            if (segList.Count == 0) return result;

            lock (_dbLock)
            {
                var cnn = GetConnection();
                if (cnn == null) return result;
                foreach (var chunk in Chunks(segList))
                {
                    using (var cmd = CreateInCommand(cnn, "SELECT Symbol FROM Instruments WHERE SymbolSfx IN ({0})", chunk))
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var symbol = reader.GetValue(0) as string;
                            // Symbols are not de-duplicated, so one symbol stored under two
                            // suffixes appears twice.
                            if (!string.IsNullOrEmpty(symbol)) result.Add(symbol);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The symbols whose expiry date is before today.
        /// </summary>
        public List<string> SelectAllExpiredSymbols()
        {
            // Local today is used: an instrument expiring today is not yet expired, and one that
            // expired yesterday is.
            var today = DateTime.Today;
            var result = new List<string>();
            // Every row is read and parsed, since the expiry date is found inside the raw fields
            // rather than in a column of its own.
            foreach (var fields in SelectStrings("SELECT Fields FROM Instruments"))
            {
                var si = new StoredInstrument(fields);
                var expiry = si.Message.ParseExpiryDate();
                // Rows without a parsable expiry date or without a symbol are skipped.
                if (expiry.HasValue && expiry.Value.Date < today && !string.IsNullOrEmpty(si.Symbol))
                    result.Add(si.Symbol);
            }
            return result;
        }

        /// <summary>
        /// Table 0 has one row per instrument with a SOR value: column 0 the symbol, column 1 the
        /// SOR (parent) symbol.
        /// </summary>
        public DataSet GetSORMappings()
        {
            return SelectDataSet("SELECT Symbol, SOR FROM Instruments WHERE SOR IS NOT NULL AND SOR <> ''");
        }

        /// <summary>
        /// Table 0 has one row per segment and tick-matrix name in use: column 0 the segment
        /// (symbol suffix), column 1 the tick-matrix name.
        /// </summary>
        public DataSet GetTickMatriciesForSegment()
        {
            // DISTINCT makes each segment and tick-matrix pair appear once, however many
            // instruments share it.
            return SelectDataSet("SELECT DISTINCT SymbolSfx, TickMatrix FROM Instruments WHERE TickMatrix IS NOT NULL AND TickMatrix <> ''");
        }

        #endregion

        public void Dispose()
        {
            // The connection is only closed; a later call on this instance opens it again through
            // GetConnection.
            lock (_dbLock)
            {
                CloseConnection();
            }
        }

        #region Private methods

        /// <summary>
        /// Must be called under _dbLock. Opens the file of the current user and environment,
        /// creating it and its table when missing; null when it cannot be opened.
        /// </summary>
        private SQLiteConnection GetConnection()
        {
            // The open connection is reused until CloseConnection clears it.
            if (_connection != null) return _connection;

            try
            {
                var folder = Path.Combine(".", "Config", string.IsNullOrEmpty(_user) ? DefaultUser : _user);
                if (!string.IsNullOrEmpty(_environment))
                    folder = Path.Combine(folder, _environment);
                // CreateDirectory does nothing when the folder already exists, so this runs on
                // every open.
                Directory.CreateDirectory(folder);

                var connection = new SQLiteConnection("Data Source=" + Path.Combine(folder, DbFileName));
                connection.Open();
                using (var cmd = connection.CreateCommand())
                {
                    // IF NOT EXISTS lets the same statements run against both a new and an
                    // existing file.
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS Instruments (" + TableColumns + ")";
                    cmd.ExecuteNonQuery();
                    // The three indexes cover the columns the lookups filter on: ID for keys,
                    // SymbolSfx for segments and SecurityID for alternate codes.
                    cmd.CommandText = "CREATE INDEX IF NOT EXISTS IX_Instruments_ID ON Instruments (ID)";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "CREATE INDEX IF NOT EXISTS IX_Instruments_SymbolSfx ON Instruments (SymbolSfx)";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "CREATE INDEX IF NOT EXISTS IX_Instruments_SecurityID ON Instruments (SecurityID)";
                    cmd.ExecuteNonQuery();
                }
                // The connection is kept only once the table and indexes are in place.
                _connection = connection;
            }
            catch (Exception ex)
            {
                Logger.LogError("Cannot open the instrument store: " + ex.Message, ex);
                // On failure the caller gets null, and because _connection stays null the next
                // call tries to open the file again.
                _connection = null;
            }
            return _connection;
        }

        private void CloseConnection()
        {
            if (_connection == null) return;
            try
            {
                _connection.Close();
                _connection.Dispose();
            }
            catch (Exception ex)
            {
                Logger.LogError("Cannot close the instrument store: " + ex.Message, ex);
            }
            // Cleared even when closing fails, so the next GetConnection opens a fresh connection
            // rather than reusing a broken one.
            _connection = null;
        }

        /// <summary>
        /// The caller must already hold _dbLock; Add uses this inside its own locked block.
        /// </summary>
        private static StoredInstrument SelectIDLocked(SQLiteConnection cnn, string key)
        {
            using (var select = new DBOperationSelectOnID(cnn))
            {
                return ToStoredInstrument(select.Select(key));
            }
        }

        private static StoredInstrument ToStoredInstrument(string fields)
        {
            // An empty or null fields string means no row was found.
            return string.IsNullOrEmpty(fields) ? null : new StoredInstrument(fields);
        }

        private static List<string> Keys(IEnumerable<string> symbols)
        {
            if (symbols == null) return new List<string>();
            // Duplicates are removed after key generation, so two symbols that produce the same
            // key are queried once.
            return symbols.Where(s => !string.IsNullOrEmpty(s)).Select(StoredInstrument.GenerateKey).Distinct().ToList();
        }

        private static IEnumerable<List<string>> Chunks(List<string> values)
        {
            // Splits the list into consecutive slices: 1201 values give slices of 500, 500 and
            // 201, and an empty list gives none.
            for (int i = 0; i < values.Count; i += MaxParametersPerQuery)
                yield return values.GetRange(i, Math.Min(MaxParametersPerQuery, values.Count - i));
        }

        /// <summary>
        /// A command whose {0} is replaced by one parameter placeholder per value.
        /// </summary>
        private static SQLiteCommand CreateInCommand(SQLiteConnection cnn, string format, List<string> values)
        {
            var cmd = cnn.CreateCommand();
            // Three values give "?, ?, ?"; the values are bound positionally in the same order,
            // never written into the SQL text.
            cmd.CommandText = string.Format(format, string.Join(", ", values.Select(v => "?")));
            foreach (var value in values)
            {
                var parameter = cmd.CreateParameter();
                parameter.Value = value;
                cmd.Parameters.Add(parameter);
            }
            return cmd;
        }

        private List<string> SelectFieldsIn(string column, List<string> values)
        {
            var result = new List<string>();
            // An empty list would produce "IN ()", so no query is run.
            if (values.Count == 0) return result;

            lock (_dbLock)
            {
                var cnn = GetConnection();
                if (cnn == null) return result;
                foreach (var chunk in Chunks(values))
                {
                    // The column name is joined into the SQL text while the values are bound as
                    // parameters; this class calls it only with the literals "ID" and
                    // "SecurityID".
                    using (var cmd = CreateInCommand(cnn, "SELECT Fields FROM Instruments WHERE " + column + " IN ({0})", chunk))
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var fields = reader.GetValue(0) as string;
                            if (!string.IsNullOrEmpty(fields)) result.Add(fields);
                        }
                    }
                }
            }
            return result;
        }

        private List<string> SelectStrings(string sql)
        {
            var result = new List<string>();
            lock (_dbLock)
            {
                var cnn = GetConnection();
                if (cnn == null) return result;
                using (var cmd = cnn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Values that are not strings, along with null and empty ones, are
                            // dropped.
                            var value = reader.GetValue(0) as string;
                            if (!string.IsNullOrEmpty(value)) result.Add(value);
                        }
                    }
                }
            }
            return result;
        }

        private DataSet SelectDataSet(string sql)
        {
            var ds = new DataSet();
            // The empty table is added first so callers can always read Tables[0], even when the
            // store cannot be opened.
            ds.Tables.Add();
            lock (_dbLock)
            {
                var cnn = GetConnection();
                if (cnn == null) return ds;
                using (var cmd = cnn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    using (var adapter = new SQLiteDataAdapter(cmd))
                    {
                        adapter.Fill(ds.Tables[0]);
                    }
                }
            }
            return ds;
        }

        private bool IsCancelled(string searchId)
        {
            // A search without an id can never be cancelled.
            if (searchId == null) return false;
            lock (_searchLock)
            {
                return _cancelledSearches.Contains(searchId);
            }
        }

        private List<StoredInstrument> ForgetSearch(string searchId, List<StoredInstrument> results)
        {
            if (searchId != null)
            {
                lock (_searchLock)
                {
                    // Clearing the id lets it be used for a later search without that search being
                    // cancelled at once.
                    _cancelledSearches.Remove(searchId);
                }
            }
            return results;
        }

        private void TellInterested(StoredInstrument si)
        {
            Action<StoredInstrument>[] callBacks;
            lock (_interests)
            {
                List<Action<StoredInstrument>> list;
                if (!_interests.TryGetValue(si.Key, out list)) return;
                // Callbacks run on a copy, so one that registers another interest does not change
                // the list while it is being enumerated.
                callBacks = list.ToArray();
            }

            foreach (var callBack in callBacks)
            {
                try
                {
                    // An exception from one callback is logged and does not stop the others or the
                    // Add that caused it.
                    callBack(si);
                }
                catch (Exception ex)
                {
                    Logger.LogError("Instrument interest callback failed: " + ex.Message, ex);
                }
            }
        }

        #endregion
    }
}
