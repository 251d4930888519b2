/*
 * Keeps a cache of scaling factors, keyed by symbol, and fills it on demand from instrument
 * definitions. A lookup checks _cache first. On the first miss for a symbol, it records the symbol
 * in _cacheMisses and loads the factor through BeginGetScaleFactor, which caches positive factors
 * and raises ScaleFactorCacheUpdated; the lookup then retries once, and decimal.MinValue marks a
 * symbol that is still unknown. The public getters turn that marker into 1.0 and return the
 * reciprocal only for OTC, non-betting shares or currency CFDs. A lazily created singleton,
 * guarded by a timed lock, is the usual entry point.
 */
using System;
using System.Collections.Generic;

using CALRIRIX.Business.Instruments;
using CALRIRIX.GeneralFunctionLibrary.Extension;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using CALRIRIX.Protobuf.Models;

using Newtonsoft.Json;

using GFL = CALRIRIX.GeneralFunctionLibrary;

namespace CALRIRIX.Business.ScaleFactor
{
    public class ScaleFactorService : IScaleFactorService
    {
        private static readonly Logger _logger = new Logger(typeof(ScaleFactorService));
        /// <summary>
        /// Timeout in milliseconds for both padlocks. When a lock is not taken in time, GetInstance
        /// throws, while the scale factor getters fall back to 1.0.
        /// </summary>
        private const int TLOCK = 3000; //ms
        private static readonly object _singletonPadlock = new object();
        /// <summary>
        /// Serialises the public GetScaleFactorFor* methods. The dictionaries underneath are locked
        /// separately, always _cache before _cacheMisses.
        /// </summary>
        private static readonly object _scaleFactorPadlock = new object();
        /// <summary>
        /// Volatile so that a reference written inside the lock is seen by threads doing the first
        /// null check outside it.
        /// </summary>
        private static volatile ScaleFactorService _instance;

        /// <summary>
        /// Maps a symbol to its factor and is locked on itself. When it is injected through the
        /// public constructor, the caller shares the same dictionary object.
        /// </summary>
        private readonly Dictionary<string, decimal> _cache;
        private readonly IInstrumentDefinitionService _instrumentDefinitionService;

        //---------------------------------------------------------------------
        /// <summary>
        /// Remember if an instrument is passed for which there is no cached scale factor,
        /// so that we don't continually attempt to find the scale factor for an instrument that cannot be matched
        /// </summary>
        private readonly Dictionary<String, bool> _cacheMisses = new Dictionary<string, bool>();


        /// <summary>
        /// Uses double-checked creation. The service argument is used only on the first successful
        /// call; later calls return the existing instance whatever service they pass. Throws
        /// InvalidOperationException if the padlock is not acquired within 3000 ms.
        /// </summary>
        public static ScaleFactorService GetInstance(IInstrumentDefinitionService instrumentDefinitionService)
        {
            if (_instance == null)
            {
                using (var l = new GFL.TimedAccessLock<object>(_singletonPadlock, TLOCK))
                {
                    if (l.LockSuccessful)
                    {
                        if (_instance == null)
                        {
                            _instance = new ScaleFactorService(instrumentDefinitionService);
                        }
                    }
                    else
                    {
                        throw new InvalidOperationException("Deadlock");
                    }
                }
            }
            return _instance;
        }
        public static ScaleFactorService Instance
        {
            get
            {
                return GetInstance(InstrumentDefinitionService.Instance);
            }
        }

        /// <summary>
        /// Builds an independent service that is not stored in _instance, so Instance and
        /// GetInstance never return it.
        /// </summary>
        public ScaleFactorService(IInstrumentDefinitionService instrumentDefinitionService, Dictionary<String, decimal> cache)
        {
            _instrumentDefinitionService = instrumentDefinitionService;
            _cache = cache;
        }

        private ScaleFactorService(IInstrumentDefinitionService instrumentDefinitionService)
        {
            _instrumentDefinitionService = instrumentDefinitionService;
            _cache = new Dictionary<string, decimal>();
        }

        private void FireScaleFactorCacheUpdated(string instrument, decimal scalingFactor)
        {
            // Copying the delegate to a local means a subscriber removed between the null check
            // and the call cannot cause a NullReferenceException.
            var handler = ScaleFactorCacheUpdated;
            if (handler != null)
            {
                handler(this, new ScalingFactorUpdatedEventArgs(instrument, scalingFactor));
            }
        }

        /// <summary>
        /// Runs synchronously. It reads the factor already held on the instrument definition, may
        /// cache it, and calls onScalingFactorUpdated before returning. A null instrument returns
        /// without calling the handler.
        /// </summary>
        public void BeginGetScaleFactor(InstrumentDefinitionClass instrument,
                                        EventHandler<ScalingFactorUpdatedEventArgs> onScalingFactorUpdated)
        {
            if (instrument == null)
                return;

            // An OTC alternative replaces the passed instrument. The alternative's symbol and
            // factor are then the ones cached and reported.
            if (instrument.AltInstrument != null && instrument.AltInstrument is InstrumentDefinitionOTC)
            {
                instrument = instrument.AltInstrument;
            }

            // Subscribes the handler to later changes on the instrument, adding another
            // subscription each time this runs.
            instrument.ScalingFactorChanged += onScalingFactorUpdated;
            decimal scalingFactor;
            // Parses with the current culture. For example, "100" caches 100 and reports 100, and
            // "0" parses but is not cached, though it is still reported.
            if (decimal.TryParse(instrument.ScalingFactor, out scalingFactor))
            {
                //----------------------------------------
                // If downloaded scaling factor is zero, it is not useful (it will crash at scaling or commission calculation),
                // therefore do not include it in the cache
                //----------------------------------------------
                if (scalingFactor > 0)
                {
                    _logger.Debug("ScalingService: instrument {0} has scaling factor = {1} (from instrument download)", instrument.Symbol, scalingFactor);
                    AddSFToCache(instrument.Symbol, scalingFactor);
                }
            }
            else
            {
                // Unparsable text is logged, nothing is cached and the handler receives 1.0.
                _logger.Error("Scaling service: could not get scaling factor for {0}", instrument);
                scalingFactor = 1.0m;
            }
            //----------------------------------------
            // fire event anyway, so the client has to check validity of scaling factor (<= 0) !!!
            //----------------------------------------------
            if (onScalingFactorUpdated != null)
                onScalingFactorUpdated(this, new ScalingFactorUpdatedEventArgs(instrument.Symbol, scalingFactor));
        }


        public event EventHandler<ScalingFactorUpdatedEventArgs> ScaleFactorCacheUpdated;

        /// <summary>
        /// A first-time factor of 1.0 is not stored. For example, with "X" absent, 1.0 changes
        /// nothing and raises no event. With "X" cached at 100, a new 100 is ignored, but a new 1.0
        /// replaces the 100 and raises the event, because the skip applies only when the symbol is
        /// absent.
        /// </summary>
        private void AddSFToCache(string symbol, decimal scalingFactor)
        {
            lock (_cache)
            {
                decimal cachedScalingFactor;
                if (_cache.TryGetValue(symbol, out cachedScalingFactor))
                {
                    if (cachedScalingFactor == scalingFactor)
                    {
                        // The value is already in the cache.
                        return;
                    }
                }
                else
                {
                    // The Math.Abs comparison is true only when scalingFactor is exactly 1.0.
                    if (Math.Abs(scalingFactor - 1.0m) == 0M)
                    {
                        // No scaler in cache, and the new factor is 1.0 hence a "not found" type thing
                        return;
                    }
                }

                // The value is not in the cache, or different. Add/Update it and fire event.
                _cache[symbol] = scalingFactor;
            }
            _logger.Debug("ScalingService: set SF of {0} to {1}", symbol, scalingFactor);
            // Raised after the lock on _cache is released, so subscribers run without holding it.
            FireScaleFactorCacheUpdated(symbol, scalingFactor);
        }

        /// <summary>
        /// Returns the cached factor, or decimal.MinValue for a symbol already known to miss. The
        /// first miss is recorded before loading, so the retry below finds either a cache entry or
        /// the miss entry and recurses at most once. Miss entries are never removed, but the cache
        /// is checked first, so a later cached value still wins.
        /// </summary>
        public decimal GetSFFromCache(string symbol)
        {
            lock (_cache)
            {
                if (_cache.ContainsKey(symbol)) return _cache[symbol];
            }

            lock (_cacheMisses)
            {
                if (_cacheMisses.ContainsKey(symbol)) return decimal.MinValue;
                _cacheMisses[symbol] = true;
            }

            // This is for backward compatibility, where a string is passed instead of an InstrumentDefinitionClass
            BeginGetScaleFactor(symbol, null);
            // The loading step resolves the symbol as an Epic identifier. If no definition is
            // found, only the miss entry remains and this retry returns decimal.MinValue.
            return GetSFFromCache(symbol);
        }

        /// <summary>
        /// Same flow as the string overload, keyed on instrument.Symbol. A null instrument throws a
        /// NullReferenceException.
        /// </summary>
        public decimal GetSFFromCache(InstrumentDefinitionClass instrument)
        {
            lock (_cache)
            {
                if (_cache.ContainsKey(instrument.Symbol)) return _cache[instrument.Symbol];
            }

            lock (_cacheMisses)
            {
                if (_cacheMisses.ContainsKey(instrument.Symbol)) return decimal.MinValue;
                _cacheMisses[instrument.Symbol] = true;
            }

            BeginGetScaleFactor(instrument, null);
            return GetSFFromCache(instrument);
        }

        public void BeginGetScaleFactor(string symbol,
                                        EventHandler<ScalingFactorUpdatedEventArgs> onScalingFactorUpdated)
        {
            //This is for backwards compatibility, where a string is passed instead of an InstrumentDefinitionClass
            InstrumentDefinitionClass instrument;
            // Resolves the symbol as an Epic through the injected definition service.
            _instrumentDefinitionService.GetInstrument(
                new InstrumentIdentifier { Value = symbol, Type = InstrumentIdentifier.IdentifierType.Epic },
                out instrument);

            // When no definition is found, only an error is logged and onScalingFactorUpdated is
            // never called.
            if (instrument != null)
            {
                BeginGetScaleFactor(instrument, onScalingFactorUpdated);
            }
            else
           
                _logger.Error("No instrument definition found for symbol '{0}'", symbol);
        }

        /// <summary>
        /// Works without the cache: it returns a multiplier for each symbol. OTC entries in altSyms
        /// are indexed by symbol, and a duplicate OTC symbol makes Add throw. Each item takes its
        /// OTC alternative's factor when one is found, otherwise its own. The OTC, betting and type
        /// checks always use the item's own flags. For example, "100" on an OTC, non-betting share
        /// gives 0.01, the same on a non-OTC item gives 1, and unparsable text gives 1. A repeated
        /// symbol keeps its first value.
        /// </summary>
        public Dictionary<string, double> BeginGetScaleFactor(List<SymbolSearchResultElement> listOfViewableInstruments, Dictionary<string, SymbolSearchResultElement> altSyms)
        {
            Dictionary<string, SymbolSearchResultElement> altList = new Dictionary<string, SymbolSearchResultElement>();
            foreach (KeyValuePair<string, SymbolSearchResultElement> alt in altSyms)
            {
                if (alt.Value.IsOTC)
                {
                    altList.Add(alt.Value.Symbol, alt.Value);
                }
            }

            Dictionary<string, double> returnList = new Dictionary<string,double>();
            foreach (SymbolSearchResultElement item in listOfViewableInstruments)
            {
                string symbol = item.Symbol;
                string scalingFactorToUse = string.Empty;

                if (!string.IsNullOrEmpty(item.AltInstrument))
                {
                    SymbolSearchResultElement altItem;
                    if (altList.TryGetValue(item.AltInstrument, out altItem))
                    {
                        scalingFactorToUse = altItem.ScalingFactor;
                    }
                    else
                    {
                        scalingFactorToUse = item.ScalingFactor;
                    }
                }
                else
                {
                    scalingFactorToUse = item.ScalingFactor;
                }

                double scalingFactor = 1d;
                double toSend = 1d;
                if (double.TryParse(scalingFactorToUse, out scalingFactor))
                { 
                    // A zero factor is treated as 1 to avoid dividing by zero. Negative values are
                    // left as they are.
                    if(scalingFactor == 0)
                        scalingFactor = 1d;
                    if (item.IsOTC && !item.IsBetting && IsCorrectTypeOTC(item.IsShare, item.IsCurrency, item.IsCFD))
                    {
                        toSend = 1d/scalingFactor;
                    }
                }

                if (!returnList.ContainsKey(symbol))
                    returnList.Add(symbol, toSend);
            }
            return returnList;
        }

        // Find the scale factor for the DMA (GTS) instrument, using the DMA instrument or failing this the Alt instrument
        public decimal GetScaleFactorForDMAInstrument(InstrumentDefinitionClass instrument)
        {
            // Needs an alternative instrument with both a symbol and a suffix. It tries the
            // instrument's own symbol, then the alternative's, and returns the raw cached factor
            // without any currency adjustment. Every other path, including a lock timeout, gives
            // 1.0.
            if (instrument != null && instrument.AltInstrument != null)
            {
                if (!string.IsNullOrEmpty(instrument.AltInstrument.Symbol) && !string.IsNullOrEmpty(instrument.AltInstrument.SymbolSfx))
                {
                    using (var sfL = new GFL.TimedAccessLock<object>(_scaleFactorPadlock, TLOCK))
                    {
                        if (sfL.LockSuccessful)
                        {
                            decimal scaleFactor = GetSFFromCache(instrument.Symbol);
                            if (scaleFactor == decimal.MinValue)
                                scaleFactor = GetSFFromCache(instrument.AltInstrument.Symbol);

                            if (scaleFactor != decimal.MinValue)
                                return scaleFactor;
                        }
                    }
                }
            }
            return 1.0m;
        }

        /// <summary>
        /// The suffix is only checked for being non-empty and plays no part in the lookup. On a
        /// hit, the result comes from AdjustScaleFactorForCurrency. For example, a cached 100
        /// becomes 0.01 for an OTC, non-betting share but 1.0 for a non-OTC instrument. A miss or a
        /// lock timeout also gives 1.0.
        /// </summary>
        public decimal GetScaleFactorForInstrument(string symbol, string symbolSfx, bool isShare)
        {
            if (!(String.IsNullOrEmpty(symbol) || String.IsNullOrEmpty(symbolSfx)))
            {
                using (var sfL = new GFL.TimedAccessLock<object>(_scaleFactorPadlock, TLOCK))
                {
                    if (sfL.LockSuccessful)
                    {
                        decimal scaleFactor = GetSFFromCache(symbol);
                        if (scaleFactor != decimal.MinValue)
                        {
                            return AdjustScaleFactorForCurrency(symbol, scaleFactor, isShare);
                        }
                    }
                }
            }
            return 1.0m;
        }

        /// <summary>
        /// Same as the string overload, but looked up by instrument. A null instrument throws a
        /// NullReferenceException.
        /// </summary>
        public decimal GetScaleFactorForInstrument(InstrumentDefinitionClass instrument, bool isShare)
        {
            if (!(String.IsNullOrEmpty(instrument.Symbol) || String.IsNullOrEmpty(instrument.SymbolSfx)))
            {
                using (var sfL = new GFL.TimedAccessLock<object>(_scaleFactorPadlock, TLOCK))
                {
                    if (sfL.LockSuccessful)
                    {
                        decimal scaleFactor = GetSFFromCache(instrument);
                        if (scaleFactor != decimal.MinValue)
                        {
                            return AdjustScaleFactorForCurrency(instrument, scaleFactor, isShare);
                        }
                    }
                }
            }
            return 1.0m;
        }

        /// <summary>
        /// For example, an unscaled value of 250 with an adjusted factor of 0.01 gives 2.5.
        /// </summary>
        public double GetScaledValueForInstrument(string symbol, string symbolSfx, double unscaledValue, bool isShare)
        {
            return unscaledValue * Convert.ToDouble(GetScaleFactorForInstrument(symbol, symbolSfx, isShare));
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this means isShare || (isCurrency &amp;&amp;
        /// isCFD). A share qualifies whether or not it is a CFD, but a currency qualifies only if
        /// it is a CFD.
        /// </summary>
        private static bool IsCorrectTypeOTC(bool isShare, bool isCurrency, bool isCFD)
        {
            return isShare || isCurrency && isCFD;
        }

        /// <summary>
        /// Returns 1 / scaleFactor only for OTC, non-betting instruments whose factor passes
        /// IsL2Valid and whose type qualifies. Every other case returns 1.0.
        /// </summary>
        private static decimal AdjustScaleFactorForCurrency(decimal scaleFactor, bool isShare, bool isCurrency, bool isCFD, bool isOTC, bool isBetting)
        {
            decimal ret = 1.0m;

            if (isOTC && !isBetting)
            {
                if (scaleFactor.IsL2Valid())
                {
                    if (IsCorrectTypeOTC(isShare, isCurrency, isCFD))
                    {
                        ret = decimal.One / scaleFactor;
                    }
                }
            }
            return ret;
        }

        private decimal AdjustScaleFactorForCurrency(string symbol, decimal scaleFactor, bool isShare)
        {
            InstrumentDefinitionClass instrument;
            // The lookup goes through the global InstrumentDefinitionService.Instance, not the
            // injected _instrumentDefinitionService. An unknown symbol gives 1.0.
            InstrumentDefinitionService.Instance.GetInstrument(symbol, InstrumentIdentifier.IdentifierType.Epic,
                                                               out instrument);

            var instrumentDefinationOTC = instrument as InstrumentDefinitionOTC;
            if (instrument != null)
            {
                return AdjustScaleFactorForCurrency(scaleFactor, isShare,
                                                    instrumentDefinationOTC != null && instrumentDefinationOTC.IsCurrency,
                                                    instrument.IsCFD, instrumentDefinationOTC != null, instrument.IsBetting);
            }

            return 1.0m;
        }


        private decimal AdjustScaleFactorForCurrency(InstrumentDefinitionClass instrument, decimal scaleFactor, bool isShare)
        {         
            // The currency flag can only be true for an OTC definition, and any non-OTC definition
            // fails the isOTC test and gets 1.0.
            var instrumentDefinationOTC = instrument as InstrumentDefinitionOTC;
            if (instrument != null)
            {
                return AdjustScaleFactorForCurrency(scaleFactor, isShare,
                                                    instrumentDefinationOTC != null && instrumentDefinationOTC.IsCurrency,
                                                    instrument.IsCFD, instrumentDefinationOTC != null, instrument.IsBetting);
            }

            return 1.0m;
        }        
    }

    /// <summary>
    /// Immutable payload for both update events. The factor may be 0, negative or the 1.0 fallback,
    /// so receivers must check it.
    /// </summary>
    public class ScalingFactorUpdatedEventArgs : EventArgs
    {
        private readonly string _symbol;
        private readonly decimal _scalingFactor;

        public ScalingFactorUpdatedEventArgs(String symbol, decimal scalingFactor)
        {
            _symbol = symbol;
            _scalingFactor = scalingFactor;
        }

        public decimal ScalingFactor
        {
            get { return _scalingFactor; }
        }

        public String Symbol
        {
            get { return _symbol; }
        }
    }
}
