using System;
using System.Threading;

namespace CALRIRIX.Business.AccountManagement.Coordination
{
    /// <summary>
    /// Holds the coordinator's lock for as long as it is alive. Release or Dispose gives it back,
    /// from any thread.
    /// </summary>
    public class IdentityCoordinationToken<T> : IDisposable where T : ICoordinator
    {
        private readonly T _coordinator;
        private readonly SemaphoreSlim _mutex;

        private bool _isDisposed;

        internal IdentityCoordinationToken(T coordinator, SemaphoreSlim mutex)
        {
            _coordinator = coordinator;
            _mutex = mutex;
        }

        /// <summary>
        /// The finalizer never releases the lock. A token that is never disposed leaves it held.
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
                _mutex.Release();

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
