using System;
using System.Collections.Generic;
using System.Threading;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business.Positions
{
    /// <summary>
    /// The positions model's dispatcher: commands run one at a time, in the order they were
    /// dispatched, on one background thread, so price, store and binding changes never overlap.
    /// </summary>
    public static class PositionsController
    {
        private static readonly Queue<Action> _commands = new Queue<Action>();
        private static Thread _worker;

        public static void DispatchCommand(Action command)
        {
            if (command == null)
                return;

            lock (_commands)
            {
                _commands.Enqueue(command);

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
                    while (_commands.Count == 0)
                        Monitor.Wait(_commands);

                    command = _commands.Dequeue();
                }

                try
                {
                    command();
                }
                catch (Exception ex)
                {
                    Logger.LogError("Positions command failed: " + ex.Message, ex);
                }
            }
        }
    }
}
