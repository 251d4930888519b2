// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using Log = CALRIRIX.GeneralFunctionLibrary.Logger.Logger;

namespace CALRIRIX.Messaging
{
    /// <summary>
    /// The connection to the message servers, here an in-process message bus. Subscribers keep
    /// callbacks per interest group (several per group); SendMessage hands the text to the
    /// stand-in server registered for the target name, naming the user the connection is logged on
    /// as (the host's Secom logon), and Publish delivers text to a group's subscribers. Everything
    /// is delivered asynchronously, in the order it was sent, on one worker thread.
    /// </summary>
    public sealed class SecomConnection
    {
        private static readonly SecomConnection _instance = new SecomConnection();

        private readonly object _sync = new object();
        private readonly Dictionary<string, List<DataMessageDelegate>> _interests =
            new Dictionary<string, List<DataMessageDelegate>>(StringComparer.Ordinal);
        private readonly Dictionary<string, Action<string, string, string>> _targets =
            new Dictionary<string, Action<string, string, string>>(StringComparer.OrdinalIgnoreCase);
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _worker;
        private int _messageNumber;

        private SecomConnection()
        {
            _worker = new Thread(Run) { IsBackground = true, Name = "SecomConnection" };
            _worker.Start();
        }

        public static SecomConnection Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Subscribes the callback to the group's messages. The type says how the group is
        /// subscribed (transactional, broadcast, ...); in process every kind is delivered alike.
        /// </summary>
        public void AddInterest(string group, string type, DataMessageDelegate callback)
        {
            if (group == null || callback == null)
                return;

            lock (_sync)
            {
                List<DataMessageDelegate> callbacks;
                if (!_interests.TryGetValue(group, out callbacks))
                {
                    callbacks = new List<DataMessageDelegate>();
                    _interests.Add(group, callbacks);
                }
                callbacks.Add(callback);
            }
        }

        /// <summary>
        /// Subscribes through a shared message box; the box only pools the connection's buffers,
        /// so the subscription is the same as without it.
        /// </summary>
        public void AddInterest(string group, string type, DataMessageDelegate callback, string sharedBox)
        {
            AddInterest(group, type, callback);
        }

        /// <summary>
        /// Removes one subscription of the callback (matched as delegates compare) from the group.
        /// </summary>
        public void RemoveInterest(string group, DataMessageDelegate callback)
        {
            if (group == null || callback == null)
                return;

            lock (_sync)
            {
                List<DataMessageDelegate> callbacks;
                if (!_interests.TryGetValue(group, out callbacks))
                    return;

                int index = callbacks.FindLastIndex(c => c.Equals(callback));
                if (index >= 0)
                    callbacks.RemoveAt(index);
                if (callbacks.Count == 0)
                    _interests.Remove(group);
            }
        }

        /// <summary>
        /// Sends the text to the named server; its replies are to go to the given group. A target
        /// nobody serves is logged and the message dropped, as a server that is down would.
        /// </summary>
        public void SendMessage(string text, string group, string target)
        {
            string user = new FixMessage(LogonInfo.Instance.SecomInfo).Get(FixTag.UserName);
            _queue.Add(() =>
            {
                Action<string, string, string> handler;
                lock (_sync)
                {
                    _targets.TryGetValue(target ?? string.Empty, out handler);
                }

                if (handler == null)
                {
                    Log.LogError(string.Format("SecomConnection: no server '{0}' for a message on group '{1}'", target, group));
                    return;
                }

                handler(text, group, user);
            });
        }

        /// <summary>
        /// Registers a stand-in server under a target name. The handler gets each message sent to
        /// that name, the group its replies are to go to and the user who sent it. A second
        /// registration replaces the first.
        /// </summary>
        public void RegisterTarget(string target, Action<string, string, string> handler)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));
            if (handler == null)
                throw new ArgumentNullException(nameof(handler));

            lock (_sync)
            {
                _targets[target] = handler;
            }
        }

        public void UnregisterTarget(string target)
        {
            if (target == null)
                return;

            lock (_sync)
            {
                _targets.Remove(target);
            }
        }

        /// <summary>
        /// Delivers the text to every subscriber of the group, after everything queued before it.
        /// </summary>
        public void Publish(string group, string text)
        {
            Publish(group, text, string.Empty);
        }

        /// <summary>
        /// Delivers the text to every subscriber of the group, naming the sender.
        /// </summary>
        public void Publish(string group, string text, string fromUser)
        {
            _queue.Add(() =>
            {
                DataMessageDelegate[] callbacks;
                lock (_sync)
                {
                    List<DataMessageDelegate> list;
                    if (group == null || !_interests.TryGetValue(group, out list))
                        return;
                    callbacks = list.ToArray();
                }

                int number = Interlocked.Increment(ref _messageNumber);
                foreach (DataMessageDelegate callback in callbacks)
                {
                    try
                    {
                        callback(text, group, number, fromUser ?? string.Empty);
                    }
                    catch (Exception ex)
                    {
                        Log.LogError(string.Format("SecomConnection: a subscriber of '{0}' failed", group), ex);
                    }
                }
            });
        }

        /// <summary>
        /// Blocks until the queue has run dry, including what the deliveries themselves queue
        /// (replies of stand-in servers), or the timeout passes. Returns false on timeout. Must
        /// not be called from a message callback.
        /// </summary>
        public bool Flush(int millisecondsTimeout)
        {
            if (Thread.CurrentThread == _worker)
                throw new InvalidOperationException("Flush called from the delivery thread");

            DateTime deadline = millisecondsTimeout < 0 ? DateTime.MaxValue : DateTime.UtcNow.AddMilliseconds(millisecondsTimeout);
            while (true)
            {
                var done = new ManualResetEventSlim(false);
                _queue.Add(() => done.Set());
                int left = deadline == DateTime.MaxValue
                    ? Timeout.Infinite
                    : (int)Math.Max(0, (deadline - DateTime.UtcNow).TotalMilliseconds);
                if (!done.Wait(left))
                    return false;
                if (_queue.Count == 0)
                    return true;
            }
        }

        private void Run()
        {
            foreach (Action delivery in _queue.GetConsumingEnumerable())
            {
                try
                {
                    delivery();
                }
                catch (Exception ex)
                {
                    Log.LogError("SecomConnection: delivery failed", ex);
                }
            }
        }
    }
}
