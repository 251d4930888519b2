// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
using System;

namespace CALRIRIX.GeneralFunctionLibrary.Logger
{
    /// <summary>
    /// A logger bound to a source type. Messages with arguments are composite format strings.
    /// </summary>
    public interface ILogger
    {
        void Debug(string format, params object[] args);

        void Info(string format, params object[] args);

        void Error(string format, params object[] args);

        void Error(string message, Exception ex);

        void Error(Exception ex);

        void Critical(string message);
    }
}
