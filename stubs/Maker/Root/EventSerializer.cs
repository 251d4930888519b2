// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
using System;
using System.Collections.Generic;
using System.Threading;

namespace CALRIRIX.GeneralFunctionLibrary
{
    /// <summary>A unit of work queued on an EventSerializer.</summary>
    public delegate void EventSerializerDelegate();

    /// <summary>
    /// Runs queued callbacks one at a time, in the order they were added, away from the caller's
    /// thread. At most one pool thread drains the queue at any moment. A callback that throws is
    /// logged and the next one still runs.
    /// </summary>
    public class EventSerializer
    {
        private readonly Queue<EventSerializerDelegate> _queue = new Queue<EventSerializerDelegate>();
        private readonly object _sync = new object();
        private bool _draining;

        public void AddMessage(EventSerializerDelegate message)
        {
            if (message == null)
                return;
            lock (_sync)
            {
                _queue.Enqueue(message);
                if (_draining)
                    return;
                _draining = true;
            }
            ThreadPool.QueueUserWorkItem(_ => Drain());
        }

        private void Drain()
        {
            while (true)
            {
                EventSerializerDelegate next;
                lock (_sync)
                {
                    if (_queue.Count == 0)
                    {
                        _draining = false;
                        return;
                    }
                    next = _queue.Dequeue();
                }
                try
                {
                    next();
                }
                catch (Exception ex)
                {
                    Logger.Logger.LogError("EventSerializer: queued callback threw", ex);
                }
            }
        }
    }
}
