/*
 * Provides one process-wide map from segment name to ExchangeSegment. The instance is created
 * lazily under a static lock and can be dropped by DisposeInstance. The Safe methods guard data
 * access with a timed lock on a per-instance object, while the inherited dictionary members take
 * no lock.
 */
using System.Collections.Generic;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business
{
    public interface ISegmentLookup : IDictionary<string, ExchangeSegment>
    {
        bool TryGetValueSafe(string name,out ExchangeSegment exchSeg);
        void AddSafe(string name, ExchangeSegment exchSeg);
        void RemoveSafe(string segName);
    }

    public class SegmentLookup : Dictionary<string, ExchangeSegment>, ISegmentLookup
    {
        #region Static variables

        private static SegmentLookup _instance;
        private readonly object _dataPadlock = new object();    
        private static readonly object Padlock = new object();

        public static ISegmentLookup Instance
        {
            get { lock (Padlock) return (_instance ?? (_instance = new SegmentLookup())); }
        }

        #endregion

        private SegmentLookup()
        {
        }        

        public bool TryGetValueSafe(string name, out ExchangeSegment exchSeg)
        {
            var result = false;
            // If the timed lock cannot be taken, the lookup reports false with a null segment, the
            // same as a missing name.
            using (var timedLock = new TimedAccessLock<object>(_dataPadlock, 10000))
            {
                if (timedLock.LockSuccessful)
                {
                    result = TryGetValue(name, out exchSeg);
                }
                else
                {
                    exchSeg = null;
                }
            }

            return result;
        }

        public void AddSafe(string name, ExchangeSegment exchSeg)
        {
            using (var timedLock = new TimedAccessLock<object>(_dataPadlock, 10000))
            {
                // An existing entry is replaced, so the last registration for a name wins. If the
                // lock times out, the add is skipped without notice.
                if (timedLock.LockSuccessful)
                {
                    if (!ContainsKey(name))
                    {
                        Add(name, exchSeg);
                    }
                    else
                    {
                        Remove(name);
                        Add(name, exchSeg);
                    }
                }
            }
        }

        public void RemoveSafe(string segName)
        {
            using (var timedLock = new TimedAccessLock<object>(_dataPadlock, 10000))
            {
                // Removing an unknown name, or timing out on the lock, does nothing.
                if (timedLock.LockSuccessful)
                {
                    if (ContainsKey(segName))
                    {
                        Remove(segName);
                    }
                }
            }
        }

        /// <summary>
        /// The next Instance call builds a fresh, empty map; references already obtained keep
        /// pointing at the old one.
        /// </summary>
        public static void DisposeInstance()
        {
            lock (Padlock)
            {
                _instance = null;
            }
        }

    }
}
