// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
using System;
using System.Collections.Generic;
using System.Threading;

namespace CALRIRIX.GeneralFunctionLibrary
{
    /// <summary>
    /// Collects items and hands them over in batches through the Flush event: every
    /// flushIntervalMilliseconds while items are waiting, and at once when maxItems are waiting.
    /// Batches are delivered one at a time, in order. Dispose stops the timer and hands over what
    /// is still waiting; items added after that are dropped.
    /// </summary>
    public class AutoflushBuffer<T> : IDisposable
    {
        private readonly object _sync = new object();
        private readonly object _flushSync = new object();
        private readonly int _maxItems;
        private readonly Timer _timer;
        private List<T> _items = new List<T>();
        private bool _disposed;

        public AutoflushBuffer(int flushIntervalMilliseconds, int maxItems)
        {
            if (flushIntervalMilliseconds <= 0)
                throw new ArgumentOutOfRangeException(nameof(flushIntervalMilliseconds));
            _maxItems = maxItems > 0 ? maxItems : int.MaxValue;
            _timer = new Timer(_ => FlushNow(), null, flushIntervalMilliseconds, flushIntervalMilliseconds);
        }

        /// <summary>Receives each batch; the list belongs to the handler.</summary>
        public event EventHandler<List<T>> Flush;

        public void Add(T item)
        {
            bool full;
            lock (_sync)
            {
                if (_disposed)
                    return;
                _items.Add(item);
                full = _items.Count >= _maxItems;
            }
            if (full)
                ThreadPool.QueueUserWorkItem(_ => FlushNow());
        }

        private void FlushNow()
        {
            lock (_flushSync)
            {
                List<T> batch;
                lock (_sync)
                {
                    if (_items.Count == 0)
                        return;
                    batch = _items;
                    _items = new List<T>();
                }
                EventHandler<List<T>> handler = Flush;
                if (handler == null)
                    return;
                try
                {
                    handler(this, batch);
                }
                catch (Exception ex)
                {
                    Logger.Logger.LogError("AutoflushBuffer: flush handler threw", ex);
                }
            }
        }

        public void Dispose()
        {
            lock (_sync)
            {
                if (_disposed)
                    return;
                _disposed = true;
            }
            _timer.Dispose();
            FlushNow();
        }
    }
}
