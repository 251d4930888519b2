using System;

namespace CALRIRIX.Business.Positions.Session
{
    /// <summary>
    /// A move a SessionStateMachine does not allow, or one whose work failed.
    /// </summary>
    public class SessionStateException : Exception
    {
        public SessionStateException(string message)
            : base(message)
        {
        }

        public SessionStateException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
