/*
 * Coordinates position lists, PositionKeeper sessions and one command queue. Bind and Unsubscribe
 * queue their store work on the dispatcher thread. Then, under the _sessions lock, they record
 * which accounts each list uses and start or stop the account's session. A PositionKeeper
 * announce, or a direct call, rebuilds every session, and Status sums up their states.
 * DispatchCommand feeds a static queue read by one lazily started background thread, which runs
 * commands first in, first out and logs any that throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CALRIRIX.Business.Positions.Binding;
using CALRIRIX.Business.Positions.Repository;
using CALRIRIX.Business.Positions.Session;
using CALRIRIX.Business.Positions.Status;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business.Positions
{
    /// <summary>
    /// The positions model's dispatcher: commands run one at a time, in the order they were
    /// dispatched, on one background thread, so price, store and binding changes never overlap.
    /// Its Instance keeps the position store and one PositionKeeper session per bound account; a
    /// message on PositionKeeperAnnounce (the PositionKeeper restarted) resets every session.
    /// </summary>
    public class PositionsController : IPositionsController
    {
        private static readonly object _instanceLock = new object();
        private static PositionsController _instance;

        public static PositionsController Instance
        {
            get
            {
                lock (_instanceLock)
                {
                    // The constructor is private, so this lazy, locked path is the only way an
                    // instance is made.
                    if (_instance == null)
                        _instance = new PositionsController(UserManager.Instance);
                    return _instance;
                }
            }
        }

        private readonly IUserManager _userManager;
        private readonly PagedPositionStore _store = new PagedPositionStore();
        /// <summary>
        /// One session per account; the lock on this dictionary also guards _boundLists.
        /// </summary>
        private readonly Dictionary<string, PositionKeeperSession> _sessions = new Dictionary<string, PositionKeeperSession>();
        /// <summary>
        /// The accounts each bound list uses, keyed by the list object; it tells Unsubscribe when
        /// an account has no list left.
        /// </summary>
        private readonly Dictionary<object, List<string>> _boundLists = new Dictionary<object, List<string>>();
        private readonly InterestHandler _announce;

        private PositionsController(IUserManager userManager)
        {
            _userManager = userManager;
            _announce = new InterestHandler(InterestGroup.L2PositionKeeperAnnounce);
            // Any announce message, whatever its content, rebuilds every session and then raises
            // OnPosKeeperReset.
            _announce.UpdateEvent += message =>
            {
                ResetAllSessions();
                OnPosKeeperReset?.Invoke(this, EventArgs.Empty);
            };
        }

        /// <summary>
        /// A plain delegate property, not an event: assigning it replaces any handler set before.
        /// </summary>
        public EventHandler OnPosKeeperReset { get; set; }

        public PositionControllerStatus Status
        {
            get
            {
                List<SessionState> states;
                // States are copied under the lock so the checks below run without holding it.
                lock (_sessions)
                    states = _sessions.Values.Select(s => s.CurrentState).ToList();

                // Error outranks Loading, which outranks Streaming; e.g. one Streaming and one
                // DownloadingSnapshot session give Loading, and no sessions give Inactive.
                if (states.Contains(SessionState.Error))
                    return PositionControllerStatus.Error;
                if (states.Contains(SessionState.RequestedSnapshot) || states.Contains(SessionState.DownloadingSnapshot))
                    return PositionControllerStatus.Loading;
                if (states.Contains(SessionState.Streaming))
                    return PositionControllerStatus.Streaming;
                return PositionControllerStatus.Inactive;
            }
        }

        public void BindToOpenPositions<T>(AdaptedPositionList<T> adaptedList, string account) where T : IPositionAdapter
        {
            Bind(adaptedList, account, () => _store.BindToOpenPositions(adaptedList, account));
        }

        public void BindToWorkingOrders<T>(AdaptedPositionList<T> adaptedList, string account) where T : IPositionAdapter
        {
            Bind(adaptedList, account, () => _store.BindToWorkingOrders(adaptedList, account));
        }

        public void BindToPhysicalHoldings<T>(AdaptedPositionList<T> adaptedList, string account) where T : IPositionAdapter
        {
            Bind(adaptedList, account, () => _store.BindToPhysicalHoldings(adaptedList, account));
        }

        /// <summary>
        /// Binding runs on the dispatcher, behind the store changes already queued; the account's
        /// session starts with its first list.
        /// </summary>
        private void Bind(object adaptedList, string account, Action bind)
        {
            // The store binding is only queued here; the bookkeeping and session start below run
            // at once on the calling thread.
            DispatchCommand(bind);

            lock (_sessions)
            {
                List<string> accounts;
                if (!_boundLists.TryGetValue(adaptedList, out accounts))
                    _boundLists[adaptedList] = accounts = new List<string>();
                if (!accounts.Contains(account))
                    accounts.Add(account);

                PositionKeeperSession session;
                if (!_sessions.TryGetValue(account, out session))
                    _sessions[account] = session = new PositionKeeperSession(account, _store, _userManager);
                // Go runs for new and existing sessions alike; a SessionStateException it raises
                // is logged, not thrown.
                Go(session);
            }
        }

        /// <summary>
        /// Unbinds the list; an account no list is bound to any more has its session stopped and
        /// its store emptied.
        /// </summary>
        public void Unsubscribe<T>(AdaptedPositionList<T> adaptedList) where T : IPositionAdapter
        {
            DispatchCommand(() => adaptedList.Unbind());

            lock (_sessions)
            {
                List<string> accounts;
                if (!_boundLists.TryGetValue(adaptedList, out accounts))
                    return;
                // Removed before the check below, so this list's own accounts do not keep their
                // sessions alive.
                _boundLists.Remove(adaptedList);

                foreach (string account in accounts)
                {
                    // E.g. lists A and B both on account X: unsubscribing A keeps X's session, and
                    // unsubscribing B then stops and disposes it.
                    if (_boundLists.Values.Any(a => a.Contains(account)))
                        continue;

                    PositionKeeperSession session;
                    if (_sessions.TryGetValue(account, out session))
                    {
                        _sessions.Remove(account);
                        Stop(session);
                        session.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Ends every session and starts it again from a new snapshot, the stores emptied first;
        /// a session in Error is replaced by a new one.
        /// </summary>
        public void ResetAllSessions()
        {
            lock (_sessions)
            {
                // Keys are copied first because the loop writes to the dictionary.
                foreach (string account in _sessions.Keys.ToList())
                {
                    PositionKeeperSession session = _sessions[account];
                    // A session in Error is disposed without Stop; every session, errored or not,
                    // is replaced below.
                    if (session.CurrentState != SessionState.Error)
                        Stop(session);
                    session.Dispose();
                    // The account's store is reset before the new session starts, so the new
                    // snapshot does not mix with old records.
                    _store.ResetAccount(account, false);

                    _sessions[account] = session = new PositionKeeperSession(account, _store, _userManager);
                    Go(session);
                }
            }
        }

        private static void Go(PositionKeeperSession session)
        {
            try
            {
                session.Go();
            }
            catch (SessionStateException ex)
            {
                Logger.LogError("PositionKeeper session for " + session.Account + " did not start: " + ex.Message, ex);
            }
        }

        private static void Stop(PositionKeeperSession session)
        {
            try
            {
                session.Stop();
            }
            catch (SessionStateException ex)
            {
                Logger.LogError("PositionKeeper session for " + session.Account + " did not stop: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// The queue and worker are static and guarded by the lock on _commands.
        /// </summary>
        private static readonly Queue<Action> _commands = new Queue<Action>();
        private static Thread _worker;

        public static void DispatchCommand(Action command)
        {
            if (command == null)
                return;

            lock (_commands)
            {
                _commands.Enqueue(command);

                // The first command starts the worker, which finds it already queued; later ones
                // pulse in case the worker waits. A pulse with no waiter is lost, but the worker
                // checks Count before waiting, so no command is missed.
                if (_worker == null)
                {
                    _worker = new Thread(RunCommands);
                    _worker.Name = "Positions Controller";
                    _worker.IsBackground = true;
                    _worker.Start();
                }
                else
                {
                    Monitor.Pulse(_commands);
                }
            }
        }

        /// <summary>
        /// The argument is captured when the command is dispatched, and the command runs with it
        /// later on the worker.
        /// </summary>
        public static void DispatchCommand<T>(Action<T> command, T arg)
        {
            if (command != null)
                DispatchCommand(() => command(arg));
        }

        public static void DispatchCommand<T1, T2>(Action<T1, T2> command, T1 arg1, T2 arg2)
        {
            if (command != null)
                DispatchCommand(() => command(arg1, arg2));
        }

        private static void RunCommands()
        {
            while (true)
            {
                Action command;
                lock (_commands)
                {
                    // A loop, not an if, so the count is checked again after each wake.
                    while (_commands.Count == 0)
                        Monitor.Wait(_commands);

                    command = _commands.Dequeue();
                }

                // The command runs outside the lock, so other threads, and the command itself, can
                // dispatch while it runs.
                try
                {
                    command();
                }
                catch (Exception ex)
                {
                    // A failing command is logged and the loop moves on; the thread never exits,
                    // and as a background thread it does not keep the process alive.
                    Logger.LogError("Positions command failed: " + ex.Message, ex);
                }
            }
        }
    }
}
