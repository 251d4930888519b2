/*
 * Queues pending field updates per instrument ID. FindUpdate returns the field map for an ID,
 * creating an empty one on first use so callers can fill it. GetUpdate hands one whole map back to
 * the consumer and removes it. Writes to the same ID before it is taken accumulate in one map.
 */
namespace Pricing {
    using System;
    using System.Collections.Generic;
    using CALRIRIX.GeneralFunctionLibrary.Fid;
    
    /// <summary>
    /// Represents the update dictionary.
    /// </summary>
    public class UpdateDictionary {

        public int UpdateCount {
            get { return m_mapUpdates.Count; }
        }

        /// <summary>
        /// Gets the update.
        /// </summary>
        /// <param name="strID">The key.</param>
        /// <returns></returns>
        public Dictionary<FidTag, String> GetUpdate(out string strID) {
            // Takes whichever entry enumeration yields first, which a Dictionary does not promise
            // to be the oldest. Returning inside the loop right after Remove keeps the enumerator
            // from being advanced after the change. An empty queue returns null with a null ID.
            lock (m_mapUpdates) {
                foreach (KeyValuePair<string, Dictionary<FidTag, string>> pair in m_mapUpdates) {
                    Dictionary<FidTag, string> map = pair.Value;
                    strID = pair.Key;
                    if (strID != null)
                        m_mapUpdates.Remove(strID);

                    return map;
                }

                strID = null;
                return null;
            }
        }

        /// <summary>
        /// Finds the update.
        /// </summary>
        /// <param name="strID">The key.</param>
        /// <returns></returns>
        public Dictionary<FidTag, string> FindUpdate(string strID) {
            Dictionary<FidTag, string> fidUpdates = null;
            bool hasEntry = m_mapUpdates.TryGetValue(strID, out fidUpdates);
            if (!hasEntry) {
                fidUpdates = new Dictionary<FidTag, string>();
                m_mapUpdates.Add(strID, fidUpdates);
            }
            return fidUpdates;
        }

        /// <summary>
        /// The map updates
        /// </summary>
        protected Dictionary<String, Dictionary<FidTag, string>> m_mapUpdates = new Dictionary<String, Dictionary<FidTag, string>>();

    }
}
