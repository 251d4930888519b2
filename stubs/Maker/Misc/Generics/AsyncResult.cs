// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
using System;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace CALRIRIX.GeneralFunctionLibrary.Generics
{
    /// <summary>
    /// The IAsyncResult of a Begin/End pair. The worker completes it once with a result or an
    /// exception; that releases the waiters and then calls the callback. End blocks on
    /// GetOperationResult, which hands back the result or rethrows the exception.
    /// </summary>
    public class AsyncResult<T> : IAsyncResult
    {
        private readonly AsyncCallback _callback;
        private readonly object _state;
        private readonly object _lock = new object();
        private ManualResetEvent _waitHandle;
        private volatile bool _isCompleted;
        private bool _completedSynchronously;
        private T _result;
        private Exception _exception;

        public AsyncResult(AsyncCallback callback, object state)
        {
            _callback = callback;
            _state = state;
        }

        public object AsyncState
        {
            get { return _state; }
        }

        public bool CompletedSynchronously
        {
            get { return _completedSynchronously; }
        }

        public bool IsCompleted
        {
            get { return _isCompleted; }
        }

        /// <summary>
        /// Signalled once the operation has completed (created on first use).
        /// </summary>
        public WaitHandle AsyncWaitHandle
        {
            get
            {
                lock (_lock)
                {
                    if (_waitHandle == null)
                    {
                        _waitHandle = new ManualResetEvent(_isCompleted);
                    }
                    return _waitHandle;
                }
            }
        }

        /// <summary>
        /// Completes the operation with its result. Only the first completion counts.
        /// </summary>
        public void SetOperationResult(T result, bool completedSynchronously)
        {
            Complete(result, null, completedSynchronously);
        }

        /// <summary>
        /// Completes the operation with the exception End will rethrow. Only the first completion
        /// counts.
        /// </summary>
        public void SetOperationResult(Exception exception, bool completedSynchronously)
        {
            Complete(default(T), exception ?? new ArgumentNullException(nameof(exception)), completedSynchronously);
        }

        /// <summary>
        /// Blocks until the operation completes, then returns its result or rethrows its exception.
        /// </summary>
        public T GetOperationResult()
        {
            if (!_isCompleted)
            {
                AsyncWaitHandle.WaitOne();
            }

            if (_exception != null)
            {
                ExceptionDispatchInfo.Capture(_exception).Throw();
            }
            return _result;
        }

        private void Complete(T result, Exception exception, bool completedSynchronously)
        {
            lock (_lock)
            {
                if (_isCompleted)
                {
                    return;
                }
                _result = result;
                _exception = exception;
                _completedSynchronously = completedSynchronously;
                _isCompleted = true;
                _waitHandle?.Set();
            }

            _callback?.Invoke(this);
        }
    }
}
