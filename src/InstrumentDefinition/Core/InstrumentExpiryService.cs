/*
 * Polls the instrument definition service for expired instrument symbols every ten seconds on a
 * thread-pool timer. It passes each newly seen symbol to the shared hierarchy manager for removal.
 * The timer is created idle, so nothing runs until Start is called; Stop idles it again and
 * Dispose releases it. Symbols already passed on are remembered for the life of the service, so
 * each is sent at most once.
 */
using System;
using System.Collections.Generic;
using CALRIRIX.Business.Dictionary.Hierarchy;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business.InstrumentDefinition.Core
{
    public class InstrumentExpiryService : IDisposable
    {
        private bool _disposed;
        private InstrumentDefinitionService _instrumentDefinitionService;
        private HierarchyManager _hierarchyManager;
        /// <summary>
        /// Every symbol already handed to the hierarchy; nothing removes entries, which is what
        /// stops a symbol from being passed on twice.
        /// </summary>
        private List<string> _previousSymbols = new List<string>();
        private System.Threading.Timer _timer;

        public InstrumentExpiryService(InstrumentDefinitionService instrumentDefinitionService)
        {
            _instrumentDefinitionService = instrumentDefinitionService;
            _hierarchyManager = HierarchyManager.Instance;
            _timer = new System.Threading.Timer(TimerCallback);

            // A due time of -1 keeps the timer from firing; the ten-second period only matters
            // once Start sets a real due time.
            _timer.Change(-1, 10 * 1000);
        }

        private void TimerCallback(object state)
        {
            List<string> allSymbols = _instrumentDefinitionService.GetExpiredInstruments();
            List<string> hierarchySymbols = new List<string>();

            foreach (string symbol in allSymbols)
            {
                if (!string.IsNullOrWhiteSpace(symbol))
                {
                    // For example, ticks returning [A, "", B] and then [A, C] pass on A and B the
                    // first time and only C the second time.
                    if (!_previousSymbols.Contains(symbol))
                    {
                        hierarchySymbols.Add(symbol);
                        _previousSymbols.Add(symbol);
                    }
                }
            }

            allSymbols = hierarchySymbols;

            if (allSymbols.Count > 0) Logger.LogInfo("Expiry service found " + allSymbols.Count);

            // Reached on every tick, even when no new symbols were found and the list is empty.
            _hierarchyManager.RemovedExpiredInstrumentsFromHierarchy(allSymbols);
        }

        internal void Start()
        {
            // The first tick comes about one millisecond after Start, then one every ten seconds.
            _timer.Change(1, 10 * 1000);
        }

        internal void Stop()
        {
            // A due time of -1 halts the timer, so the twenty-second period has no effect while it
            // stays halted.
            _timer.Change(-1, 20 * 1000);
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Releases the reference to the shared hierarchy singleton without disposing it, as other users rely on it.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed) return;
            if (disposing)
            {
                _timer.Dispose();
                _instrumentDefinitionService = null;
                _hierarchyManager = null;
            }
            _disposed = true;
        }

        #endregion

    }
}
