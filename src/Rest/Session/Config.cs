using CALRIRIX.GeneralFunctionLibrary;

namespace CALRIRIX.Business.Rest.Session
{
    /// <summary>
    /// Values the REST clients send with every session.
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// The User-Agent of the client's REST requests: the client's name and running version,
        /// for example "CALRIRIX/1.0.0.0".
        /// </summary>
        public static string L2_USER_AGENT
        {
            get { return "CALRIRIX/" + L2AssemblyVersion.Value; }
        }
    }
}
