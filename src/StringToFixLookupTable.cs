using System.Collections.Generic;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business
{
    /// <summary>
    /// Process-wide cache from a tag name as it arrives in an update ("Symbol", "55") to its
    /// FixTag, so each name is resolved once. Use the Safe members, which take an internal lock;
    /// the plain dictionary members do not.
    /// </summary>
    public class StringToFixLookupTable : Dictionary<string, FixTag>
    {
        private static readonly StringToFixLookupTable _instance = new StringToFixLookupTable();
        private readonly object _dataPadlock = new object();

        private StringToFixLookupTable()
        {
        }

        public static StringToFixLookupTable Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// A miss, or a lock timeout, gives false with FixTag.Undefined.
        /// </summary>
        public bool TryGetValueSafe(string name, out FixTag tag)
        {
            tag = FixTag.Undefined;
            if (name == null) return false;

            using (var timedLock = new TimedAccessLock<object>(_dataPadlock, 10000))
            {
                if (timedLock.LockSuccessful)
                {
                    return TryGetValue(name, out tag);
                }
            }

            return false;
        }

        /// <summary>
        /// Adds the name or replaces its tag.
        /// </summary>
        public void AddSafe(string name, FixTag tag)
        {
            if (name == null) return;

            using (var timedLock = new TimedAccessLock<object>(_dataPadlock, 10000))
            {
                if (timedLock.LockSuccessful)
                {
                    this[name] = tag;
                }
            }
        }
    }
}
