/*
 * Opt-in serialization writes only attribute-marked members, so the row limit goes out as JSON
 * "limit".
 */
using Newtonsoft.Json;

namespace CALRIRIX.Business.Rest.RestSearch.Model
{
    [JsonObject(MemberSerialization.OptIn)]
    internal class ParamsBase
    {
        public ParamsBase(int limitQuery)
        {
            LimitQuery = limitQuery;
        }

        [JsonProperty("limit")]
        internal int LimitQuery { get; set; }
    }
}
