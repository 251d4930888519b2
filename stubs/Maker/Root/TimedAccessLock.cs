// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
using System;
using System.Threading;

namespace CALRIRIX.GeneralFunctionLibrary
{
    /// <summary>
    /// Tries to take the Monitor lock of an object within a timeout. LockSuccessful says whether
    /// it was taken; Dispose releases it if it was. Monitor locks are re-entrant, so a thread that
    /// already holds the lock gets it again at once.
    /// </summary>
    public sealed class TimedAccessLock<T> : IDisposable where T : class
    {
        private readonly T _target;
        private bool _lockTaken;

        public TimedAccessLock(T target, int timeoutMilliseconds)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));
            _target = target;
            Monitor.TryEnter(_target, timeoutMilliseconds, ref _lockTaken);
        }

        public bool LockSuccessful
        {
            get { return _lockTaken; }
        }

        public void Dispose()
        {
            if (_lockTaken)
            {
                _lockTaken = false;
                Monitor.Exit(_target);
            }
        }
    }
}
