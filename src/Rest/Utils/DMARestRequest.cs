/*
 * A RestRequest that adds a list of header pairs and sends a multi-valued parameter as one
 * comma-joined value.
 */
using RestSharp;
using System.Collections.Generic;
using System.Linq;

namespace CALRIRIX.Business.Rest.Utils
{
    internal class DMARestRequest : RestRequest
    {
        internal void AddHeaders(IList<(string, string)> headers)
        {
            if (headers.Count > 0)
            {
                foreach ((string paramName, string value) in headers)
                {
                    this.AddHeader(paramName, value);
                }
            }
        }

        internal void AddRepeatParameters(string paramName, IEnumerable<string> values)
        {
            // A null or empty sequence adds no parameter at all.
            if (values == null || !values.Any())
                return;

            // For example, values "X" and "Y" give a single parameter with the value "X,Y".
            AddParameter(paramName, string.Join(",", values));
        }
    }
}
