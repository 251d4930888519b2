/*
 * REST settings: headers as a list of string pairs, server and service URLs, an XBenInputEnable
 * string, and methods that return the URL from config and the return format.
 */
using System.Collections.Generic;

namespace CALRIRIX.Business.Rest
{
    public interface IRestConfig
    {
        IList<(string,string)> RESTHeaders { get; set; } 

        string RESTServerURL { get; set; }
        string RESTServiceURL { get; }
        string XBenInputEnable { get; }
                
        string GetURLFromConfig();
        string GetReturnFormat();
    }
}
