// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace CALRIRIX.GeneralFunctionLibrary.Logger
{
    /// <summary>
    /// Writes log lines to Trace and, when LogFilePath is set, appends them to that text file.
    /// Lines below MinimumLevel are dropped. The static members log without a source; an instance
    /// made with a type logs with that type's name as the source.
    /// </summary>
    public class Logger : ILogger
    {
        private static readonly object _writeLock = new object();
        private static volatile int _minimumLevel = (int)LogLevel.Info;

        private readonly string _source;

        public Logger(Type type)
        {
            _source = type != null ? type.FullName : null;
        }

        /// <summary>Lowest level written. Info unless the host or EnableFullLogging changes it.</summary>
        public static LogLevel MinimumLevel
        {
            get { return (LogLevel)_minimumLevel; }
            set { _minimumLevel = (int)value; }
        }

        /// <summary>Text file the lines are appended to; null writes to Trace only.</summary>
        public static string LogFilePath { get; set; }

        #region Static interface

        public static bool IsDebugEnabled()
        {
            return IsEnabled(LogLevel.Debug);
        }

        /// <summary>Writes every level from now on.</summary>
        public static void EnableFullLogging()
        {
            MinimumLevel = LogLevel.Trace;
        }

        public static void Log(LogLevel level, string message)
        {
            Write(level, null, message, null);
        }

        public static void Log(LogLevel level, string message, Exception ex)
        {
            Write(level, null, message, ex);
        }

        public static void LogDebug(string message)
        {
            Write(LogLevel.Debug, null, message, null);
        }

        public static void LogDebug(string message, Exception ex)
        {
            Write(LogLevel.Debug, null, message, ex);
        }

        public static void LogInfo(string message)
        {
            Write(LogLevel.Info, null, message, null);
        }

        public static void LogError(string message)
        {
            Write(LogLevel.Error, null, message, null);
        }

        public static void LogError(string message, Exception ex)
        {
            Write(LogLevel.Error, null, message, ex);
        }

        public static void LogCritical(string message)
        {
            Write(LogLevel.Fatal, null, message, null);
        }

        #endregion

        #region Instance interface

        public void Debug(string format, params object[] args)
        {
            if (IsEnabled(LogLevel.Debug))
                Write(LogLevel.Debug, _source, Format(format, args), null);
        }

        public void Info(string format, params object[] args)
        {
            if (IsEnabled(LogLevel.Info))
                Write(LogLevel.Info, _source, Format(format, args), null);
        }

        public void Error(string format, params object[] args)
        {
            Write(LogLevel.Error, _source, Format(format, args), null);
        }

        public void Error(string message, Exception ex)
        {
            Write(LogLevel.Error, _source, message, ex);
        }

        public void Error(Exception ex)
        {
            Write(LogLevel.Error, _source, ex != null ? ex.Message : null, ex);
        }

        public void Critical(string message)
        {
            Write(LogLevel.Fatal, _source, message, null);
        }

        #endregion

        #region Writing

        private static bool IsEnabled(LogLevel level)
        {
            return (int)level >= _minimumLevel;
        }

        /// <summary>
        /// Formats only when there are arguments, so a plain message holding braces is written as
        /// it is. A format that does not match its arguments is written with the arguments after it.
        /// </summary>
        private static string Format(string format, object[] args)
        {
            if (format == null || args == null || args.Length == 0)
                return format;
            try
            {
                return string.Format(CultureInfo.InvariantCulture, format, args);
            }
            catch (FormatException)
            {
                return format + " [" + string.Join(", ", Array.ConvertAll(args, a => Convert.ToString(a, CultureInfo.InvariantCulture))) + "]";
            }
        }

        private static void Write(LogLevel level, string source, string message, Exception ex)
        {
            if (!IsEnabled(level))
                return;

            var line = new StringBuilder();
            line.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
            line.Append(" [").Append(LevelName(level)).Append("]");
            line.Append(" [").Append(Thread.CurrentThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture)).Append("] ");
            if (!string.IsNullOrEmpty(source))
                line.Append(source).Append(": ");
            line.Append(message);
            if (ex != null)
                line.Append(Environment.NewLine).Append(ex);
            string text = line.ToString();

            lock (_writeLock)
            {
                Trace.WriteLine(text);
                string path = LogFilePath;
                if (!string.IsNullOrEmpty(path))
                {
                    try
                    {
                        File.AppendAllText(path, text + Environment.NewLine, Encoding.UTF8);
                    }
                    catch (IOException)
                    {
                        // The line still went to Trace; a file that cannot be written loses it.
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                }
            }
        }

        private static string LevelName(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Trace: return "TRACE";
                case LogLevel.Debug: return "DEBUG";
                case LogLevel.Info: return "INFO";
                case LogLevel.Warn: return "WARN";
                case LogLevel.Error: return "ERROR";
                default: return "FATAL";
            }
        }

        #endregion
    }
}
