// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
using System;
using LocalLog = CALRIRIX.GeneralFunctionLibrary.Logger.Logger;

namespace CALRIRIX.Messaging.RemoteLogging
{
    /// <summary>
    /// Severity of a remote log entry.
    /// </summary>
    public enum MessageType
    {
        DEBUG,
        Info,
        Error
    }

    public interface IRemoteLogger
    {
        void Log(string account, string message, MessageType type, Type source, Exception exception = null);
    }

    /// <summary>
    /// Logs entries on behalf of an account, as the central log service would record them: one
    /// line with the account, the source type or category, the text and any exception, written
    /// to the local log at the entry's severity.
    /// </summary>
    public sealed class RemoteLogger : IRemoteLogger
    {
        private static readonly RemoteLogger _instance = new RemoteLogger();

        private RemoteLogger()
        {
        }

        public static RemoteLogger Instance
        {
            get { return _instance; }
        }

        public void Log(string account, string message, MessageType type, Type source, Exception exception = null)
        {
            string line = Format(account, source != null ? source.FullName : string.Empty, message);
            switch (type)
            {
                case MessageType.Error:
                    if (exception != null)
                        LocalLog.LogError(line, exception);
                    else
                        LocalLog.LogError(line);
                    break;
                case MessageType.Info:
                    LocalLog.LogInfo(exception != null ? line + " " + exception : line);
                    break;
                default:
                    if (exception != null)
                        LocalLog.LogDebug(line, exception);
                    else
                        LocalLog.LogDebug(line);
                    break;
            }
        }

        /// <summary>
        /// Records a timing entry under a category such as "Performance Tracker".
        /// </summary>
        public void LogPerformance(string account, string message, string category)
        {
            LocalLog.LogInfo(Format(account, category, message));
        }

        /// <summary>
        /// Records a client details request the service could not make properly.
        /// </summary>
        public void LogClientDetailsService(string client, string message, string caption)
        {
            LocalLog.LogInfo(Format(client, caption, message));
        }

        private static string Format(string account, string category, string message)
        {
            return string.Format("[remote] account={0} [{1}] {2}", account ?? string.Empty, category ?? string.Empty, message ?? string.Empty);
        }
    }
}
