/*
 * Process-wide map from segment names to exchange definitions, which also answers which exchanges
 * the user may view. TryGetValueSafe, AddSafe, RemoveSafe and GetUserExchangeList take the data
 * lock through TimedAccessLock with a 10000 timeout, and simply give up when it is not obtained.
 * The inherited Dictionary members take no lock.
 */
using System.Collections.Generic;
using System.Linq;
using CALRIRIX.GeneralFunctionLibrary;

namespace CALRIRIX.Business
{
    public class SegmentToExchangeLookup
        : Dictionary<string, ExchangeDefinition>, ISegmentToExchangeLookup
    {
        private static SegmentToExchangeLookup _instance;
        private static readonly object Padlock = new object();
        public static SegmentToExchangeLookup Instance
        {
            get
            {
                // Created lazily under its own lock, which is separate from the data lock; after
                // DisposeInstance the next read builds a new, empty map.
                lock (Padlock)
                {
                    return _instance ?? (_instance = new SegmentToExchangeLookup());
                }
            }
        }

        readonly object _dataPadlock = new object();

        private SegmentToExchangeLookup()
            : base()
        {
        }

        public bool TryGetValueSafe(string name, out ExchangeDefinition exchDef)
        {
            bool lsfct = false;
            using (TimedAccessLock<object> accessData = new TimedAccessLock<object>(_dataPadlock, 10000))
            {
                // A lock timeout returns false with a null definition, the same as an unknown
                // name, so callers cannot tell the two apart.
                if (accessData.LockSuccessful)
                {
                    lsfct = TryGetValue(name, out exchDef);
                }
                else
                {
                    exchDef = null;
                }
            }
            return lsfct;
        }

        public void AddSafe(string name, ExchangeDefinition exchDef)
        {
            using (var accessData = new TimedAccessLock<object>(_dataPadlock, 10000))
            {
                if (accessData.LockSuccessful)
                {
                    // Replaces an existing entry, so adding the same name twice keeps the later
                    // definition. On a lock timeout the call returns without adding anything and
                    // without reporting it.
                    if (!ContainsKey(name))
                    {
                        Add(name, exchDef);
                    }
                    else
                    {
                        Remove(name);
                        Add(name, exchDef);
                    }
                }
            }
        }


        internal void RemoveSafe(string segName)
        {
            using (var accessData = new TimedAccessLock<object>(_dataPadlock, 10000))
            {
                if (accessData.LockSuccessful)
                {
                    if (ContainsKey(segName))
                    {
                        Remove(segName);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false both for unknown codes and for lock timeouts; otherwise it returns the
        /// definition's CanViewInstruments flag.
        /// </summary>
        public bool CanUserViewExchangeIns(string exchCode)
        {
            ExchangeDefinition exchDef;
            if (TryGetValueSafe(exchCode, out exchDef))
            {
                return exchDef.CanViewInstruments;
            }
            return false;
        }

        public static void DisposeInstance()
        {
            lock (Padlock)
            {
                // Only clears the static reference; callers holding the old instance keep using it
                // and its contents.
                if (_instance != null)
                {
                    _instance = null;
                }
            }
        }

        public IEnumerable<string> GetUserExchangeList()
        {
            // Snapshot taken under the data lock, so callers iterate a copy. A lock timeout
            // returns an empty list.
            List<string> gen = new List<string>();
            using (var accessData = new TimedAccessLock<object>(_dataPadlock, 10000))
            {
                if (accessData.LockSuccessful)
                {
                    gen = (from e in this
                           where e.Value.CanViewInstruments
                           select e.Key).ToList();
                }
            }

            return gen;
        }
    }
}
