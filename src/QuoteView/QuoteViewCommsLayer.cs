/*
 * Shares one comms object per TStrategy type. It forwards requests and commits to a strategy and
 * raises that strategy's messages again as OnResponseReceived. The first Instance access builds
 * the layer, which creates and activates the strategy. Dispose deactivates the strategy and clears
 * the shared instance, so the next access starts fresh.
 */
using System;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using CALRIRIX.GeneralFunctionLibrary.Delegates;

namespace CALRIRIX.Business.QuoteView
{
    public sealed class QuoteViewCommsLayer<TStrategy> : IQuoteViewComms, IDisposable where TStrategy : IQuoteViewCommsStrategy, new()
    {
        //##### INSTANCE #####
        static volatile IQuoteViewComms _instance;
        readonly IQuoteViewCommsStrategy _commsStrategy;
        private bool _isDisposed = false;

        private static readonly object _instanceLock = new Object();

        private QuoteViewCommsLayer()
        {
            //create the messaging strategy layer and initial it, it will start attempting connection
            _commsStrategy = new TStrategy();
            // Attached before Activate so messages raised as soon as the strategy starts reach
            // subscribers.
            _commsStrategy.OnQuoteViewMessageReceived += CommsStrategy_OnQuoteViewMessageReceived;
            _commsStrategy.Activate();
        }

        public static IQuoteViewComms Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_instanceLock)
                    {
                        // Checked again inside the lock because another thread may have created
                        // the instance while this one waited.
                        if (_instance == null)
                        {
                            _instance = new QuoteViewCommsLayer<TStrategy>();
                        }
                    }
                }
                return _instance;
            }
        }

        //##### EVENTS #####
        public event StringEventHandler OnResponseReceived;

        //##### METHODS #####
        public void SendRequest()
        {
            _commsStrategy.RequestData();
        }

        public void SendCommitData(string data)
        {
            _commsStrategy.CommitData(data);
        }

        private void CommsStrategy_OnQuoteViewMessageReceived(object sender, string e)
        {
            //message relevant to quote view received, raise event
            var handler = OnResponseReceived;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        ~QuoteViewCommsLayer()
        {
            Dispose(false);
        }

        //##### DISPOSE #####
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (_isDisposed) return;
            // Only an explicit Dispose touches the strategy; the finalizer path skips Deactivate,
            // as the dispose pattern requires.
            if (disposing)
            {
                _commsStrategy.Deactivate();
            }
            // Clearing the shared reference makes the next Instance call build a new layer and
            // strategy.
            _instance = null;
            _isDisposed = true;
        }
    }
}
