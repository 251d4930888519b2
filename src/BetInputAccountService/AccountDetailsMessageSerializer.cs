/*
 * Runs queued callbacks one at a time and in arrival order on a thread-pool thread. AddMessage
 * enqueues under a lock and starts a worker only when none is running. The worker drains the queue
 * and clears the running flag under the same lock once it finds the queue empty, so at most one
 * worker exists at a time.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business.BetInputAccountService
{
    public class AccountDetailsMessageSerializer
    {
        private static readonly object _instanceLock = new object();
        /// <summary>
        /// Volatile, together with the second null check inside the lock, means at most one
        /// instance is built even when several threads read Instance at once.
        /// </summary>
        private static volatile AccountDetailsMessageSerializer _instance = null;

        public static AccountDetailsMessageSerializer Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_instanceLock)
                    {
                        if (_instance == null) {
                            _instance = new AccountDetailsMessageSerializer();
                        }
                    }
                }
                return _instance;
            }
        }

        private readonly Queue<AccountRequesterSequentialResponseDelegate> _queue = new Queue<AccountRequesterSequentialResponseDelegate>();
        private readonly object _queueLock = new object();

        private AccountDetailsMessageSerializer()
        {
        }

        public void AddMessage(AccountRequesterSequentialResponseDelegate theDel) {
            lock(_queueLock) {
                _queue.Enqueue(theDel);
                // A message added while the worker is still draining is picked up by that worker,
                // so no second worker starts and ordering holds.
                if (!processingWork) {
                    processingWork = true;
                    ThreadPool.UnsafeQueueUserWorkItem(ProcessQueuedItems, null);
                }
            }
        }

        private bool processingWork = false;
        private void ProcessQueuedItems(object ignored) {
            for(;;) {
                AccountRequesterSequentialResponseDelegate del;
                lock(_queueLock) {
                    if (_queue.Count == 0) {
                        // The flag is cleared inside the lock. If it were cleared after release,
                        // AddMessage could enqueue in between, see the flag still set and start no
                        // worker, leaving its item stranded.
                        processingWork = false;
                        return;
                    }
                    del = _queue.Dequeue();
                }
                if (del != null) {
                    // Each target of a multicast delegate is called on its own, so a target that
                    // throws is logged and the remaining targets still run.
                    foreach (Delegate method in del.GetInvocationList()) {
                        try {
                            ((AccountRequesterSequentialResponseDelegate)method)();
                        } catch (Exception ex) {
                            Logger.LogError("Exception thrown by target of delegate.", ex);
                        }
                    }
                }
            }
        }
    }
}
