// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
using System.Reflection;

namespace CALRIRIX.GeneralFunctionLibrary
{
    /// <summary>
    /// Version of the running client: the entry program's assembly version, or this library's
    /// when there is no entry assembly (for example under a test runner).
    /// </summary>
    public static class L2AssemblyVersion
    {
        public static string Value
        {
            get
            {
                Assembly assembly = Assembly.GetEntryAssembly() ?? typeof(L2AssemblyVersion).Assembly;
                return assembly.GetName().Version.ToString();
            }
        }
    }
}
