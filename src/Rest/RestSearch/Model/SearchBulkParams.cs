/*
 * Adds the symbol list to the inherited limit; Json.NET writes both attribute-marked members,
 * "symbols" and "limit", into one JSON object.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace CALRIRIX.Business.Rest.RestSearch.Model
{
    [JsonObject(MemberSerialization.OptIn)]
    internal sealed class SearchBulkParams : ParamsBase
    {
        public SearchBulkParams(IEnumerable<string> keySymbols, int limitQuery) : base(limitQuery)
        {
            KeySymbols = keySymbols;
        }

        [JsonProperty("symbols")]
        internal IEnumerable<string> KeySymbols { get; set; }
    }
}
