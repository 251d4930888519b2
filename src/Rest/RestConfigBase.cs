using System.Collections.Generic;
using System.Configuration;

namespace CALRIRIX.Business.Rest
{
    /// <summary>
    /// What the REST configs share: the server address from the application settings (the
    /// instrument server's unless a config names another setting), the service path below it,
    /// the extra headers and the reply format (protobuf unless a config says otherwise).
    /// </summary>
    public abstract class RestConfigBase : IRestConfig
    {
        /// <summary>
        /// The application setting that holds the instrument REST server's base address.
        /// </summary>
        public const string ServerUrlSetting = "InstrumentRestServerURL";

        /// <summary>
        /// The application setting that holds the trade capture REST server's base address.
        /// </summary>
        public const string TradeCaptureServerUrlSetting = "TradeCaptureRestServerURL";

        protected RestConfigBase(string servicePath) : this(servicePath, ServerUrlSetting)
        {
        }

        /// <summary>
        /// A service on another server, whose base address is in the named application setting.
        /// </summary>
        protected RestConfigBase(string servicePath, string serverUrlSetting)
        {
            ServicePath = servicePath;
            ServerUrlSettingName = serverUrlSetting;
            RESTHeaders = new List<(string, string)>();
        }

        /// <summary>
        /// The application setting that holds this service's server address.
        /// </summary>
        public string ServerUrlSettingName { get; }

        /// <summary>
        /// The path of the service below the server address, for example "instruments/search".
        /// </summary>
        public string ServicePath { get; }

        public IList<(string, string)> RESTHeaders { get; set; }

        public string RESTServerURL { get; set; }

        /// <summary>
        /// The service's address: RESTServerURL and ServicePath joined by one '/'; empty while no
        /// server address is known.
        /// </summary>
        public string RESTServiceURL
        {
            get
            {
                if (string.IsNullOrEmpty(RESTServerURL)) return string.Empty;
                return RESTServerURL.TrimEnd('/') + "/" + ServicePath.TrimStart('/');
            }
        }

        /// <summary>
        /// The value of the bet input header: "true" when the user is a bet input user.
        /// </summary>
        public virtual string XBenInputEnable
        {
            get { return UserManager.Instance.IsBetInputUser ? "true" : "false"; }
        }

        /// <summary>
        /// The server address from the application settings; empty when it is not set.
        /// </summary>
        public string GetURLFromConfig()
        {
            return ConfigurationManager.AppSettings[ServerUrlSettingName] ?? string.Empty;
        }

        public virtual string GetReturnFormat()
        {
            return "application/x-protobuf";
        }
    }
}
