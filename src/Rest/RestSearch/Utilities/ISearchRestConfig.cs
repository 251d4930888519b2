using CALRIRIX.Protobuf.Models;
using System.Collections.Generic;

namespace CALRIRIX.Business.Rest.RestSearch.Utilities
{
    /// <summary>
    /// Signifies a type of Rest Config for Searching for Instruments which should:
    /// <list type="bullet">
    /// <item>
    /// include the necessary parameters to query the end point service
    /// (e.g; including the query type, exchanges, currency etc)
    /// </item>
    /// <item>use the InstrumentSearchResult protobuf definition as an object to be populated from end service request</item>
    /// <item>extend the Base Rest Config for all other necessary parameters</item>
    /// </list>
    /// </summary>
    /// <seealso cref="IProtobufRestConfig{InstrumentSearchResult}" />
    public interface ISearchRestConfig : IProtobufRestConfig<InstrumentSearchResult>, IRestConfig
    {
        /// <summary>
        /// Exchanges to search. Unlike the other members, this property has a setter, so the set of
        /// exchanges can be changed on an existing config.
        /// </summary>
        IEnumerable<string> RequestedExchanges { get; set; }
        /// <summary>
        /// Read-only flag that the search config exposes to its implementations.
        /// </summary>
        bool BenInputEnable { get; }
    }
}
