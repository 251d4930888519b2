// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
namespace CALRIRIX.GeneralFunctionLibrary.Logger
{
    /// <summary>
    /// Severity of a log line, lowest first. The upper-case and long names the callers use are
    /// aliases of the same levels.
    /// </summary>
    public enum LogLevel
    {
        Trace = 0,
        Debug = 1,
        DEBUG = Debug,
        Info = 2,
        INFO = Info,
        INFORMATION = Info,
        Warn = 3,
        Warning = Warn,
        Error = 4,
        ERROR = Error,
        Fatal = 5,
        FATAL = Fatal
    }
}
