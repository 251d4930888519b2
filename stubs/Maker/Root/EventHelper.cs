// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
using System;
using System.Threading;

namespace CALRIRIX.GeneralFunctionLibrary
{
    /// <summary>
    /// Raises an event whose data is one value, doing nothing when no handler is attached. The
    /// handlers get no sender (null). A handler that throws is logged and the remaining handlers
    /// still run.
    /// </summary>
    public static class EventHelper
    {
        public static void FireEvent<T>(EventHandler<EventArgs<T>> handler, T value)
        {
            if (handler == null)
                return;
            Invoke(handler, new EventArgs<T>(value));
        }

        /// <summary>Queues the handlers on the thread pool and returns at once.</summary>
        public static void FireEventAsync<T>(EventHandler<EventArgs<T>> handler, T value)
        {
            if (handler == null)
                return;
            var args = new EventArgs<T>(value);
            ThreadPool.QueueUserWorkItem(_ => Invoke(handler, args));
        }

        private static void Invoke<T>(EventHandler<EventArgs<T>> handler, EventArgs<T> args)
        {
            foreach (EventHandler<EventArgs<T>> single in handler.GetInvocationList())
            {
                try
                {
                    single(null, args);
                }
                catch (Exception ex)
                {
                    Logger.Logger.LogError("EventHelper: event handler threw", ex);
                }
            }
        }
    }
}
