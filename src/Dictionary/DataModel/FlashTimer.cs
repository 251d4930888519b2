using System;
using System.Timers;

namespace CALRIRIX.Business.Dictionary.DataModel
{
    /// <summary>
    /// One clock shared by the pricing rows of a grid, so that every changed cell flashes in step.
    /// Each tick flips FlashOn and raises Tick.
    /// </summary>
    public sealed class FlashTimer : IDisposable
    {
        private readonly Timer _timer;

        public FlashTimer(double intervalMilliseconds)
        {
            _timer = new Timer(intervalMilliseconds) { AutoReset = true };
            _timer.Elapsed += OnElapsed;
        }

        public event EventHandler Tick;

        /// <summary>
        /// The flash phase: true while flashed cells show their highlight.
        /// </summary>
        public bool FlashOn { get; private set; }

        public void Start()
        {
            _timer.Start();
        }

        /// <summary>
        /// Stops the clock and leaves the phase off.
        /// </summary>
        public void Stop()
        {
            _timer.Stop();
            FlashOn = false;
        }

        private void OnElapsed(object sender, ElapsedEventArgs e)
        {
            FlashOn = !FlashOn;
            Tick?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            _timer.Elapsed -= OnElapsed;
            _timer.Dispose();
        }
    }
}
