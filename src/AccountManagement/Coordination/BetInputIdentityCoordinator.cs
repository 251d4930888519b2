/*
 * Process-wide coordinator for bet input: a lazily created instance with its own token semaphore,
 * identifier lists and events, plus a RefreshStarted event that Refresh raises.
 */
using System;

using CALRIRIX.GeneralFunctionLibrary.Generics;

namespace CALRIRIX.Business.AccountManagement.Coordination
{
    public class BetInputIdentityCoordinator : AbstractIdentityCoordinator<IBetInputCoordinator>, IBetInputCoordinator
    {
        private static readonly object InstanceLock = new object();
        private static volatile BetInputIdentityCoordinator _instance;
        private static readonly object RefreshStartedLock = new object();
        private EventHandler<EventArgs> _refreshStarted;

        private BetInputIdentityCoordinator()
        {
        }

        public static BetInputIdentityCoordinator Instance
        {
            get
            {
                // Double-checked locking. The volatile field lets the unlocked first check see a
                // fully built instance, and the second check under the lock stops two threads from
                // each creating one.
                if (_instance == null)
                    lock (InstanceLock)
                        if (_instance == null)
                            _instance = new BetInputIdentityCoordinator();

                return _instance;
            }
        }

        public event EventHandler<EventArgs> RefreshStarted
        {
            add
            {
                // The lock object is static while the delegate belongs to the instance; the
                // private constructor means only Instance creates one.
                lock (RefreshStartedLock)
                    _refreshStarted += value;
            }
            remove
            {
                lock (RefreshStartedLock)
                    _refreshStarted -= value;
            }
        }

        /// <summary>
        /// Raises RefreshStarted synchronously on the caller's thread; a handler that throws is
        /// logged and the rest still run.
        /// </summary>
        public void Refresh()
        {
            OnRefreshStarted(new EventArgs());
        }

        private void OnRefreshStarted(EventArgs e)
        {
            RaiseEventHandler(_refreshStarted, e);
        }
    }
}
