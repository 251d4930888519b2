/*
 * Read-only event data pairing an account with streaming figures; StreamingFiguresSubscription
 * raises it with its account and its current figures on subscribing and on each accepted update.
 */
using System;

namespace CALRIRIX.Business.AccountStreamingFigures
{
    public class StreamingFiguresUpdateEventArgs: EventArgs
    {
        #region Member variables
        private readonly string _account;
        private readonly IStreamingFigures _streamingFigures;
        #endregion

        #region Construction
        public StreamingFiguresUpdateEventArgs(string account, IStreamingFigures streamingFigures)
        {
            _account = account;
            _streamingFigures = streamingFigures;
        }
        #endregion

        #region Properties
        public string Account
        {
            get { return _account; }
        }

        public IStreamingFigures StreamingFigures
        {
            get { return _streamingFigures; }
        }
        #endregion
        
    }
}
