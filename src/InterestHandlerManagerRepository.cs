/*
 * Keeps one InterestHandlerManager per group name behind a lazily created shared instance.
 * Callbacks are added to or removed from the manager for their group under a single lock, so
 * creating or dropping a manager never races with its use. A manager is created by the first
 * registration for a name and discarded once it has no callbacks left, so the next registration
 * for that name starts a new one.
 */
using System.Collections.Generic;

namespace CALRIRIX.Business
{
    public class InterestHandlerManagerRepository : IInterestHandlerManagerRepository
    {
        private static IInterestHandlerManagerRepository _instance = null;
        private static readonly object _instanceLock = new object();

        public static IInterestHandlerManagerRepository Instance
        {
            get
            {
                // Double-checked creation: the outer test skips the lock once the instance exists,
                // and the inner test stops two racing threads from each building one.
                if (_instance == null)
                {
                    lock (_instanceLock)
                    {
                        if (_instance == null)
                        {
                            _instance = new InterestHandlerManagerRepository();
                        }
                    }
                }
                return _instance;
            }
        }
        
        /// <summary>
        /// Keyed by group name only, and guarded by _lockManagers together with every manager call
        /// made through it.
        /// </summary>
        Dictionary<string, InterestHandlerManager> _managers = new Dictionary<string, InterestHandlerManager>();
        object _lockManagers = new object();

        public void AddInterest(string group, string groupType, string messageType, L2MsgHandler ParsedBM)
        {
            lock (_lockManagers)
            {
                InterestHandlerManager manager = null;
                if (!_managers.TryGetValue(group, out manager))
                {
                    // groupType and messageType take effect only here. A later registration for an
                    // existing name inherits the first registration's settings.
                    manager = new InterestHandlerManager(group, groupType, messageType);
                    _managers.Add(group, manager);
                }

                manager.AddInterest(ParsedBM);
            }
        }

        public void RemoveInterest(string group, L2MsgHandler ParsedBM)
        {
            lock (_lockManagers)
            {
                InterestHandlerManager manager = null;
                if (_managers.TryGetValue(group, out manager))
                {
                    manager.RemoveInterest(ParsedBM);
                    // Dropping an empty manager lets the next AddInterest for this name build a
                    // new one with its own settings. An unknown group name is ignored.
                    if (manager.NumInterestedParties == 0)
                    {
                        _managers.Remove(group);
                    }
                }
            }
        }
    }
}
