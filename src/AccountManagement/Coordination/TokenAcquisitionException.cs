/*
 * Becomes the async result's outcome when the semaphore is not obtained in time. It keeps that
 * timeout in milliseconds and passes no message to the base exception.
 */
using System;

namespace CALRIRIX.Business.AccountManagement.Coordination
{
    public class TokenAcquisitionException : ApplicationException
    {
        private readonly int _millisecondsTimeout;

        public TokenAcquisitionException(int millisecondsTimeout)
        {
            _millisecondsTimeout = millisecondsTimeout;
        }

        public int MillisecondsTimeout
        {
            get { return _millisecondsTimeout; }
        }
    }
}
