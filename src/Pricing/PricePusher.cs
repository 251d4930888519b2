using System;
using System.Threading;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business.Pricing
{
    /// <summary>
    /// Raises PushPriceUpdates on its own background thread: after each WakeUp, but no more often
    /// than once per interval, so updates that arrive close together go out as one batch.
    /// </summary>
    public sealed class PricePusher
    {
        private readonly int _intervalMilliseconds;
        private readonly AutoResetEvent _wakeUp = new AutoResetEvent(false);
        private readonly object _sync = new object();
        private Thread _thread;
        private volatile bool _running;

        public PricePusher(int intervalMilliseconds)
        {
            _intervalMilliseconds = intervalMilliseconds;
        }

        public event EventHandler PushPriceUpdates;

        public void Start()
        {
            lock (_sync)
            {
                if (_running)
                    return;

                _running = true;
                _thread = new Thread(Run) { IsBackground = true, Name = "PricePusher" };
                _thread.Start();
            }
        }

        public void Stop()
        {
            Thread thread;
            lock (_sync)
            {
                if (!_running)
                    return;

                _running = false;
                thread = _thread;
                _thread = null;
            }

            _wakeUp.Set();
            if (thread != null && thread != Thread.CurrentThread)
                thread.Join(_intervalMilliseconds * 5);
        }

        /// <summary>
        /// Asks for a push; several calls within one interval give one push.
        /// </summary>
        public void WakeUp()
        {
            _wakeUp.Set();
        }

        private void Run()
        {
            while (_running)
            {
                _wakeUp.WaitOne();
                if (!_running)
                    break;

                // Let the interval pass so the updates of the interval are pushed together.
                Thread.Sleep(_intervalMilliseconds);
                if (!_running)
                    break;

                try
                {
                    PushPriceUpdates?.Invoke(this, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    Logger.LogError("PricePusher - push failed", ex);
                }
            }
        }
    }
}
