using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using CALRIRIX.Business.CacheService;
using CALRIRIX.Business.SORLookupService;

namespace CALRIRIX.Business.Instruments
{
    /// <summary>
    /// What every instrument store shares: the definition cache, the ALT (alternate code) maps
    /// and their change callbacks, the search history, the exchange observers, and the hand-off
    /// of SOR links and tick-matrix names.
    /// </summary>
    public abstract class MainInstrumentBase
    {
        #region Nested types

        /// <summary>
        /// Kind of change reported to an exchange observer.
        /// </summary>
        public enum SearchOp
        {
            Added,
            Removed
        }

        /// <summary>
        /// Receives the instruments of an exchange, first all of them as Added, then each later
        /// add or removal.
        /// </summary>
        public delegate void SearchUpdate(IEnumerable<SymbolSearchResultElement> results, SearchOp searchOp);

        /// <summary>
        /// Decides whether a search row is kept.
        /// </summary>
        public delegate bool InstrumentFilterDel(SymbolSearchResultElement element);

        /// <summary>
        /// Receives the results of an asynchronous search for searchString, with the number of
        /// them that came from the search history.
        /// </summary>
        public delegate void InstrumentSearchResultsDel(string searchString, IList<SymbolSearchResultElement> results, int numHistoryEntries);

        #endregion

        #region Protected fields

        /// <summary>
        /// Most recent searched symbols first; at most SearchLimit are saved.
        /// </summary>
        protected readonly List<string> _searchHistory = new List<string>();

        /// <summary>
        /// Sorted copy of _searchHistory without duplicates, for BinarySearch.
        /// </summary>
        protected readonly List<string> _searchHistoryContainsCache = new List<string>();

        protected const int SearchLimit = 20;

        /// <summary>
        /// Guards the three ALT maps below.
        /// </summary>
        protected readonly object _altSearchLock = new object();

        /// <summary>
        /// Instrument key to the callbacks run when that ALT instrument changes.
        /// </summary>
        protected readonly Dictionary<string, MethodInvoker> _altInstChangeCallbacks = new Dictionary<string, MethodInvoker>();

        /// <summary>
        /// Alternate code to the key of the instrument that has it (string.Empty when none has).
        /// </summary>
        protected readonly Dictionary<string, string> _altInstLookup = new Dictionary<string, string>();

        /// <summary>
        /// Instrument key to the alternate codes mapped onto it.
        /// </summary>
        protected readonly Dictionary<string, List<string>> _altInstReverseLookup = new Dictionary<string, List<string>>();

        protected readonly InstrumentCacheService _instCacheDb = new InstrumentCacheService();

        /// <summary>
        /// Exchange (symbol suffix) to the observer of its instruments.
        /// </summary>
        protected readonly Dictionary<string, SearchUpdate> _exchangeObservers = new Dictionary<string, SearchUpdate>();

        #endregion

        public InstrumentCacheService InstCacheDb
        {
            get { return _instCacheDb; }
        }

        /// <summary>
        /// Runs and drops the change callbacks of the key and removes the key's ALT mappings.
        /// </summary>
        protected abstract void HandleAltInstrumentMappings(string key);

        #region Cache

        /// <summary>
        /// Puts the instruments into the definition cache; nulls are skipped.
        /// </summary>
        public void RegisterInstrument(params InstrumentDefinitionClass[] ins)
        {
            if (ins == null) return;
            foreach (var instrument in ins)
            {
                if (instrument != null)
                    _instCacheDb.AddOrReplace(instrument);
            }
        }

        /// <summary>
        /// Takes the instruments out of the definition cache and, like a removal, runs their ALT
        /// change callbacks and drops their ALT mappings; nulls are skipped.
        /// </summary>
        public void UnregisterInstrument(params InstrumentDefinitionClass[] ins)
        {
            if (ins == null) return;
            foreach (var instrument in ins)
            {
                var key = instrument?.GetPrimaryKey();
                if (string.IsNullOrEmpty(key)) continue;
                _instCacheDb.Remove(key);
                HandleAltInstrumentMappings(key);
            }
        }

        public Task AddOrReplaceCacheAsync(InstrumentDefinitionClass ins)
        {
            return _instCacheDb.AddOrReplaceAsync(ins);
        }

        #endregion

        #region ALT

        /// <summary>
        /// Adds the callback for the instrument key altSymbol; subscribe and unsubscribe with the
        /// same delegate instance.
        /// </summary>
        public void LetMeKnowIfThisSymbolsAltInstrumentChanges(string altSymbol, MethodInvoker mInstrumentDefinitionAltInstrumentChanged)
        {
            if (string.IsNullOrEmpty(altSymbol) || mInstrumentDefinitionAltInstrumentChanged == null) return;
            lock (_altSearchLock)
            {
                MethodInvoker existing;
                _altInstChangeCallbacks.TryGetValue(altSymbol, out existing);
                _altInstChangeCallbacks[altSymbol] = (MethodInvoker)Delegate.Combine(existing, mInstrumentDefinitionAltInstrumentChanged);
            }
        }

        public void StopTellingMeAboutThisSymbolsAltInstrumentChanges(string altsymbol, MethodInvoker mInstrumentDefinitionAltInstrumentChanged)
        {
            if (string.IsNullOrEmpty(altsymbol) || mInstrumentDefinitionAltInstrumentChanged == null) return;
            lock (_altSearchLock)
            {
                MethodInvoker existing;
                if (_altInstChangeCallbacks.TryGetValue(altsymbol, out existing))
                {
                    var remaining = (MethodInvoker)Delegate.Remove(existing, mInstrumentDefinitionAltInstrumentChanged);
                    if (remaining == null)
                        _altInstChangeCallbacks.Remove(altsymbol);
                    else
                        _altInstChangeCallbacks[altsymbol] = remaining;
                }
            }
        }

        /// <summary>
        /// True when the code has been looked up before; alt is then the key of the instrument
        /// that has it, or string.Empty when none has.
        /// </summary>
        public bool TryGetAltSymbolFromCache(string symbol, out string alt)
        {
            alt = null;
            if (symbol == null) return false;
            lock (_altSearchLock)
            {
                return _altInstLookup.TryGetValue(symbol, out alt);
            }
        }

        /// <summary>
        /// Maps the alternate code onto the instrument key (string.Empty records a miss) and keeps
        /// the reverse list of the key in step.
        /// </summary>
        protected void AddToALTCache(string altSymbol, string key)
        {
            if (altSymbol == null) return;
            lock (_altSearchLock)
            {
                string oldKey;
                if (_altInstLookup.TryGetValue(altSymbol, out oldKey) && !string.IsNullOrEmpty(oldKey) && oldKey != key)
                {
                    List<string> oldList;
                    if (_altInstReverseLookup.TryGetValue(oldKey, out oldList))
                        oldList.Remove(altSymbol);
                }

                _altInstLookup[altSymbol] = key ?? string.Empty;

                if (!string.IsNullOrEmpty(key))
                {
                    List<string> list;
                    if (!_altInstReverseLookup.TryGetValue(key, out list))
                    {
                        list = new List<string>();
                        _altInstReverseLookup.Add(key, list);
                    }
                    if (!list.Contains(altSymbol))
                        list.Add(altSymbol);
                }
            }
        }

        #endregion

        #region SOR and tick matrices

        /// <summary>
        /// Links the symbol under its SOR (parent) symbol in the SOR lookup.
        /// </summary>
        protected void RegisterSOR(string sor, string symbol)
        {
            if (string.IsNullOrEmpty(sor) || string.IsNullOrEmpty(symbol) || sor == symbol) return;
            SORLookup.Instance.Add(symbol, sor);
        }

        /// <summary>
        /// Undoes RegisterSOR; note the other argument order.
        /// </summary>
        protected void UnregisterSOR(string symbol, string sor)
        {
            if (string.IsNullOrEmpty(sor) || string.IsNullOrEmpty(symbol) || sor == symbol) return;
            SORLookup.Instance.Remove(symbol, sor);
        }

        /// <summary>
        /// Has the segment of the suffix request the named tick matrix (each name is requested
        /// once per process). Nothing happens while the segment is unknown.
        /// </summary>
        protected void TriggerTickMatrixDownload(string symbolSfx, string tickMatrixName)
        {
            if (string.IsNullOrEmpty(symbolSfx) || string.IsNullOrEmpty(tickMatrixName)) return;

            ExchangeSegment segment;
            SegmentLookup.Instance.TryGetValueSafe(symbolSfx, out segment);
            if (segment == null)
            {
                var exchangeDefinitionService = ExchangeDefinitionService.Instance(false);
                if (exchangeDefinitionService != null)
                    segment = exchangeDefinitionService.GetSegment(symbolSfx);
            }

            segment?.Initialise(tickMatrixName, "0");
        }

        #endregion
    }
}
