using System;
using System.Threading;

namespace CALRIRIX.Business.AccountManagement.Coordination
{
    /// <summary>
    /// Holds the coordinator's mutex for as long as it is alive. Release or Dispose must be called
    /// on the thread that acquired it, because ReleaseMutex throws on any other thread.
    /// </summary>
    public class IdentityCoordinationToken<T> : IDisposable where T : ICoordinator
    {
        private readonly T _coordinator;
        private readonly Mutex _mutex;

        private bool _isDisposed;

        internal IdentityCoordinationToken(T coordinator, Mutex mutex)
        {
            _coordinator = coordinator;
            _mutex = mutex;
        }

        /// <summary>
        /// The finalizer never releases the mutex because it runs on the finalizer thread. A token
        /// that is never disposed leaves the mutex owned.
        /// </summary>
        ~IdentityCoordinationToken()
        {
            Dispose(false);
        }

        public T Coordinator
        {
            get { return _coordinator; }
        }

        public void Release()
        {
            Dispose();
        }

        #region IDisposable Members

        private void Dispose(bool isDisposing)
        {
            // Repeated Release or Dispose calls are ignored, so the mutex is released at most
            // once.
            if (_isDisposed)
                return;

            if (isDisposing)
                _mutex.ReleaseMutex();

            _isDisposed = true;
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
