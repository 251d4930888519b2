// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace CALRIRIX.GeneralFunctionLibrary
{
    /// <summary>
    /// Times server round trips. Each Add...Request notes when a request went out; the matching
    /// Add...Response takes the oldest outstanding request with the same kind and key and logs the
    /// elapsed time at debug level. A response with no outstanding request is logged as such.
    /// </summary>
    public sealed class PerformanceTracker
    {
        private static readonly PerformanceTracker _instance = new PerformanceTracker();

        private readonly Dictionary<string, Queue<long>> _outstanding = new Dictionary<string, Queue<long>>();
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private readonly object _sync = new object();

        private PerformanceTracker()
        {
        }

        public static PerformanceTracker Instance
        {
            get { return _instance; }
        }

        /// <summary>Account details request (UUAD).</summary>
        public void AddUUADRequest() { Request("UUAD", string.Empty); }

        public void AddUUADResponse() { Response("UUAD", string.Empty); }

        /// <summary>Account location request (UUIGC).</summary>
        public void AddUUIGCRequest(string account) { Request("UUIGC", account); }

        public void AddUUIGCResponse(string account) { Response("UUIGC", account); }

        /// <summary>Tiered margins request for one account and epic (UTM).</summary>
        public void AddUTMRequest(string account, string epic) { Request("UTM", account + "/" + epic); }

        public void AddUTMResponse(string account, string epic) { Response("UTM", account + "/" + epic); }

        /// <summary>Tiered margins bulk request for one account.</summary>
        public void AddUTMBulkRequest(string account) { Request("UTMBulk", account); }

        public void AddUTMBulkResponse(string account) { Response("UTMBulk", account); }

        public void AddStreamingFiguresRequest(string requestId) { Request("StreamingFigures", requestId); }

        public void AddStreamingFiguresResponse(string requestId) { Response("StreamingFigures", requestId); }

        private void Request(string kind, string key)
        {
            string id = kind + ":" + key;
            lock (_sync)
            {
                Queue<long> queue;
                if (!_outstanding.TryGetValue(id, out queue))
                {
                    queue = new Queue<long>();
                    _outstanding.Add(id, queue);
                }
                queue.Enqueue(_clock.ElapsedMilliseconds);
            }
        }

        private void Response(string kind, string key)
        {
            string id = kind + ":" + key;
            long now = _clock.ElapsedMilliseconds;
            long? sentAt = null;
            lock (_sync)
            {
                Queue<long> queue;
                if (_outstanding.TryGetValue(id, out queue) && queue.Count > 0)
                {
                    sentAt = queue.Dequeue();
                    if (queue.Count == 0)
                        _outstanding.Remove(id);
                }
            }
            if (!Logger.Logger.IsDebugEnabled())
                return;
            if (sentAt.HasValue)
                Logger.Logger.LogDebug(string.Format("PerformanceTracker: {0} round trip {1} ms", id, now - sentAt.Value));
            else
                Logger.Logger.LogDebug(string.Format("PerformanceTracker: {0} response with no outstanding request", id));
        }
    }
}
