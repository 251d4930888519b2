/*
 * Each coordinator instance holds a current identifier, a current account identifier, two lists of
 * available identifiers and a change event for each, and hands out an exclusive token. Services
 * from the factory built in the constructor edit the lists and call the internal On methods, so
 * changes reach subscribers through RaiseEventHandler, which logs handler failures instead of
 * letting them escape. Callers pair BeginAcquireIdentityCoordinationToken with
 * EndAcquireIdentityCoordinationToken. A worker thread waits on a one-slot semaphore and completes
 * the async result with a token or a TokenAcquisitionException. Disposing the token frees the
 * semaphore for the next waiter.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using CALRIRIX.GeneralFunctionLibrary.Generics;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business.AccountManagement.Coordination
{
    public abstract class AbstractIdentityCoordinator<TCoordinator> : IAbstractCoordinator<TCoordinator> where TCoordinator : ICoordinator
    {
        /// <summary>
        /// Count of one, so at most one token from this coordinator is outstanding at a time; a
        /// token's Dispose releases it once, and a second Dispose does nothing.
        /// </summary>
        private readonly SemaphoreSlim _mutex;
        /// <summary>
        /// Pending results, kept in step with _timeoutQueue. Both queues are enqueued together in
        /// BeginAcquireIdentityCoordinationToken and dequeued together in
        /// AcquireIdentityCoordinationTokenInternal under _queueLock, so the nth result always
        /// pairs with the nth timeout.
        /// </summary>
        private readonly Queue<AsyncResult<IdentityCoordinationToken<AbstractIdentityCoordinator<TCoordinator>>>> _queue;

        private readonly ICoordinatationServiceFactory _identityCoordinatorFactory;

        /// <summary>
        /// Current selections; each setter raises its change event on every assignment, including
        /// null or the value already held.
        /// </summary>
        private IAbstractIdentifier _identifier;
        private IAbstractIdentifier<IAccountDetails> _accountIdentifier;

        /// <summary>
        /// The lists the coordination services edit in place; the coordinator itself only exposes
        /// them and raises events about them.
        /// </summary>
        private readonly List<IAbstractIdentifier> _availableIdentifiers;
        private readonly List<IAbstractIdentifier<IAccountDetails>> _availableAccountIdentifiers;

        /// <summary>
        /// Backing delegates for the custom event accessors; each has its own lock object below, so
        /// subscribing to one event never waits on another.
        /// </summary>
        private EventHandler<IdentifierChangedEventArgs> _identifierChanged;
        private EventHandler<AccountIdentifierChangedEventArgs> _accountIdentifierChanged;
        private EventHandler<AvailableIdentifiersChangedEventArgs<IAbstractIdentifier>> _availableIdentifiersChanged;
        private EventHandler<AvailableIdentifiersChangedEventArgs<IAbstractIdentifier<IAccountDetails>>> _availableAccountIdentifiersChanged;

        private readonly object _identifierChangedLock = new object();
        private readonly object _accountIdentifierChangedLock = new object();
        private readonly object _availableIdentifiersChangedLock = new object();
        private readonly object _availableAccountIdentifiersChangedLock = new object();
        private readonly object _queueLock = new object();
        private readonly Queue<int> _timeoutQueue = new Queue<int>();

        protected AbstractIdentityCoordinator()
        {
            // One holder at a time. A semaphore has no thread affinity, so the token taken on the
            // worker thread can be released from the caller's thread.
            _mutex = new SemaphoreSlim(1, 1);
            _queue = new Queue<AsyncResult<IdentityCoordinationToken<AbstractIdentityCoordinator<TCoordinator>>>>();

            _availableIdentifiers = new List<IAbstractIdentifier>();
            _availableAccountIdentifiers = new List<IAbstractIdentifier<IAccountDetails>>();

            // The factory keeps this coordinator, so every service it creates reads and writes
            // these same lists and raises these same events.
            _identityCoordinatorFactory = new IdentityCoordinationServiceFactory<TCoordinator>(this);
        }

        /// <summary>
        /// Subscribing is locked but raising is not: RaiseEventHandler receives a copy of the
        /// delegate field and walks that fixed invocation list.
        /// </summary>
        public event EventHandler<IdentifierChangedEventArgs> IdentifierChanged
        {
            add
            {
                lock (_identifierChangedLock)
                    _identifierChanged += value;
            }
            remove
            {
                lock(_identifierChangedLock)
                    _identifierChanged -= value;
            }
        }

        public event EventHandler<AccountIdentifierChangedEventArgs> AccountIdentifierChanged
        {
            add
            {
                lock (_accountIdentifierChangedLock)
                    _accountIdentifierChanged += value;
            }
            remove
            {
                lock (_accountIdentifierChangedLock)
                    _accountIdentifierChanged -= value;
            }
        }

        public event EventHandler<AvailableIdentifiersChangedEventArgs<IAbstractIdentifier>> AvailableIdentifiersChanged
        {
            add
            {
                lock (_availableIdentifiersChangedLock)
                    _availableIdentifiersChanged += value;
            }
            remove
            {
                lock (_availableIdentifiersChangedLock)
                    _availableIdentifiersChanged -= value;
            }
        }

        public event EventHandler<AvailableIdentifiersChangedEventArgs<IAbstractIdentifier<IAccountDetails>>> AvailableAccountIdentifiersChanged
        {
            add
            {
                lock (_availableAccountIdentifiersChangedLock)
                    _availableAccountIdentifiersChanged += value;
            }
            remove
            {
                lock (_availableAccountIdentifiersChangedLock)
                    _availableAccountIdentifiersChanged -= value;
            }
        }

        public IAbstractIdentifier Identifier
        {
            get
            {
                return _identifier;
            }
            // Only code in this assembly, such as
            // ClientIdentityCoordinationService.UpdateIdentifier, can set this. The field is
            // stored before the event is raised on the setting thread.
            internal set
            {
                _identifier = value;
                OnIdentifierChanged(new IdentifierChangedEventArgs(_identifier));
            }
        }

        public IAbstractIdentifier<IAccountDetails> AccountIdentifier
        {
            get
            {
                return _accountIdentifier;
            }
            // Public, unlike Identifier's setter;
            // AccountIdentityCoordinationService.UpdateIdentifier also goes through here.
            set
            {
                _accountIdentifier = value;
                OnAccountIdentifierChanged(new AccountIdentifierChangedEventArgs(_accountIdentifier));
            }
        }

        /// <summary>
        /// Returns the live list, not a copy, so the services' Add, Remove and Clear change this
        /// coordinator's state directly; the services' GetIdentifiers is what hands out copies.
        /// </summary>
        internal List<IAbstractIdentifier> AvailableIdentifiers
        {
            get { return _availableIdentifiers; }
        }

        internal List<IAbstractIdentifier<IAccountDetails>> AvailableAccountIdentifiers
        {
            get { return _availableAccountIdentifiers; }
        }

        #region Public Methods

        /// <summary>
        /// Queues the async result, then starts a background thread that waits on the mutex. The
        /// background thread does not keep the process alive at exit. The token may be released
        /// from any thread.
        /// </summary>
        public IAsyncResult BeginAcquireIdentityCoordinationToken(int millisecondsTimeout, AsyncCallback asyncCallback, object state)
        {
            // Created first so it can be returned to the caller at once; the worker completes it
            // later with a token or an exception.
            var asyncResult = new AsyncResult<IdentityCoordinationToken<AbstractIdentityCoordinator<TCoordinator>>>(asyncCallback, state);

            lock (_queueLock)
            {
                _queue.Enqueue(asyncResult);
                _timeoutQueue.Enqueue(millisecondsTimeout);
            }

            // One dedicated thread per request. The timeout passed into the lambda is overwritten
            // by the one the worker dequeues.
            var thread = new Thread(() => AcquireIdentityCoordinationTokenInternal(millisecondsTimeout));
            thread.IsBackground = true;
            thread.Start();

            return asyncResult;
        }

        /// <summary>
        /// Each worker serves the oldest waiting request. Results and timeouts are paired by queue
        /// position, so which worker serves which request does not change the outcome.
        /// </summary>
        private void AcquireIdentityCoordinationTokenInternal(int millisecondsTimeout)
        {
            AsyncResult<IdentityCoordinationToken<AbstractIdentityCoordinator<TCoordinator>>> asyncResult;

            lock (_queueLock)
            {
                asyncResult = _queue.Dequeue();
                millisecondsTimeout = _timeoutQueue.Dequeue();
            }

            // SemaphoreSlim.Wait takes -1 for no limit and 0 to test without blocking. For
            // example, with a token held and a timeout of 0 it returns false at once, and the
            // result gets a TokenAcquisitionException whose MillisecondsTimeout is 0.
            bool mutexAcquired = _mutex.Wait(millisecondsTimeout);

            // The token carries this coordinator and the semaphore it will release. The caller
            // owns it from here, and every later request waits or times out until it is disposed.
            if (mutexAcquired)
                asyncResult.SetOperationResult(new IdentityCoordinationToken<AbstractIdentityCoordinator<TCoordinator>>(this, _mutex), false);
            else
                asyncResult.SetOperationResult(new TokenAcquisitionException(millisecondsTimeout), false);
        }

        /// <summary>
        /// Casts to the concrete AsyncResult type, so the argument must come from
        /// BeginAcquireIdentityCoordinationToken on a coordinator with the same TCoordinator, or an
        /// InvalidCastException is thrown.
        /// </summary>
        public IdentityCoordinationToken<AbstractIdentityCoordinator<TCoordinator>> EndAcquireIdentityCoordinationToken(IAsyncResult asyncResult)
        {
            var result = (AsyncResult<IdentityCoordinationToken<AbstractIdentityCoordinator<TCoordinator>>>)asyncResult;
            var identityCoordinationToken = result.GetOperationResult();

            return identityCoordinationToken;
        }

        #endregion

        #region Event Invocation

        private void OnIdentifierChanged(IdentifierChangedEventArgs e)
        {
            RaiseEventHandler(_identifierChanged, e);
        }

        private void OnAccountIdentifierChanged(AccountIdentifierChangedEventArgs e)
        {
            RaiseEventHandler(_accountIdentifierChanged, e);
        }

        internal void OnAvailableIdentifiersChanged(
            AvailableIdentifiersChangedEventArgs<IAbstractIdentifier> e)
        {
            RaiseEventHandler(_availableIdentifiersChanged, e);
        }

        internal void OnAvailableAccountIdentifiersChanged(
            AvailableIdentifiersChangedEventArgs<IAbstractIdentifier<IAccountDetails>> e)
        {
            RaiseEventHandler(_availableAccountIdentifiersChanged, e);
        }

        public ICoordinatationServiceFactory Factory
        {
            get { return _identityCoordinatorFactory; }
        }

        /// <summary>
        /// Shared by every event here and by subclasses such as BetInputIdentityCoordinator.
        /// Handlers run in subscription order on the calling thread, with this coordinator as
        /// sender, and all receive the same event args object.
        /// </summary>
        protected void RaiseEventHandler<TEventArgs>(EventHandler<TEventArgs> eventHandler, TEventArgs e) where TEventArgs : EventArgs
        {
            if (eventHandler == null)
                return;

            try
            {
                Delegate[] delegates = eventHandler.GetInvocationList();

                // The foreach casts each delegate to EventHandler<TEventArgs>. A failed cast lands
                // in the outer catch and skips the remaining handlers, while a handler that throws
                // is logged by the inner catch and the loop goes on.
                foreach (EventHandler<TEventArgs> invocation in delegates)
                {
                    try
                    {
                        invocation(this, e);
                    }
                    catch(Exception exception)
                    {
                        Logger.LogError("Delegate invocation failure.", exception);
                    }
                }
            }
            catch(Exception exception)
            {
                Logger.LogError("Delegate cast failure.", exception);
            }
        }

        #endregion
    }
}
