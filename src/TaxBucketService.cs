using System;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business
{
    public class TaxBucketService : IDisposable
    {
        public delegate void StatusUpdateHandler(object sender, TaxStatusEventArgs e);
        public event StatusUpdateHandler OnUpdateStatus;

        /// <summary>
        /// Parses only when someone is subscribed; messages of any other type are dropped silently.
        /// </summary>
        private void UpdateStatus(string status)
        {
            if (OnUpdateStatus != null)
            {
                var fixMessage = new FixMessage(status);
                if (fixMessage.TryGet(FixTag.MsgType, out var outs) && outs == MsgType)
                {
                    var args = new TaxStatusEventArgs(fixMessage);
                    OnUpdateStatus(this, args);
                }
            }
        }

        private readonly InterestHandler _transactional;
        /// <summary>
        /// Static, so all instances share one counter; the post-increment makes the first id 0.
        /// </summary>
        private static uint _messageId;
        private const string TaxServiceName = "TaxService";
        const string MsgType = "UCA";
        /// <summary>
        /// Parameters of the last request sent; all null at first, so the first call always sends.
        /// </summary>
        private string _account = null,
            _instrument = null, _exchange = null, _username = null;

        /// <summary>
        /// Sends only when one of the four values differs from the last send; for example two
        /// identical calls send once, and changing only allocAccount sends again. The cache is
        /// updated after SendMessage, so if the send throws the next identical call retries.
        /// </summary>
        public void RequestClearingAccounts(string username, string primarySymbol, string primarySecurityExchange, string allocAccount)
        {
            if (username != _username || _instrument != primarySymbol || _exchange != primarySecurityExchange || _account != allocAccount)
            {
                var fixMessage = new FixMessage();
                fixMessage.Set(FixTag.Username, username);
                fixMessage.Set(FixTag.Destination, TaxServiceName);
                fixMessage.Set(FixTag.MsgType, MsgType);
                fixMessage.Set(FixTag.SecurityExchange, primarySecurityExchange);
                fixMessage.Set(FixTag.Account, allocAccount);
                fixMessage.Set(FixTag.Symbol, primarySymbol);
                _transactional.SendMessage(fixMessage, TaxServiceName, _messageId++);
                _username = username;
                _instrument = primarySymbol;
                _exchange = primarySecurityExchange;
                _account = allocAccount;
            }
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        public TaxBucketService()
        {
            _transactional = new InterestHandler(InterestGroup.Transactional);
            _transactional.UpdateEvent += OnTransactionalUpdateEvent;
        }

        /// <summary>
        /// The message is turned into text here and parsed again in UpdateStatus.
        /// </summary>
        void OnTransactionalUpdateEvent(IL2Message args)
        {
            UpdateStatus(args.ToString());
        }

        /// <summary>
        /// Unsubscribing happens at most once; a call with disposing false only sets the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _transactional.UpdateEvent -= OnTransactionalUpdateEvent;
                }

                disposedValue = true;
            }
        }
        
        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion
    }
}
