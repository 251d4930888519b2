/*
 * An exception carrying an account name, readable through Account; the constructor passes no
 * message or inner exception to the base class, so Account is the only detail it holds.
 */
using System;

namespace CALRIRIX.Business.AccountStreamingFigures
{
    public class StreamingFiguresTimeoutException : ApplicationException
    {
        #region Member variables
        private readonly string _account;
        #endregion

        #region Construction
        public StreamingFiguresTimeoutException(string account)
        {
            _account = account;
        }
        #endregion

        #region Properties
        public string Account
        {
            get { return _account; }
        }
        #endregion
    }
}
