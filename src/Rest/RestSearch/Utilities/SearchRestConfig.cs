using System.Collections.Generic;
using CALRIRIX.Messaging.Protobuf_Services.Interface;
using CALRIRIX.Messaging.Protobuf_Services.Utilities;
using CALRIRIX.Protobuf.Models;

namespace CALRIRIX.Business.Rest.RestSearch.Utilities
{
    /// <summary>
    /// Config of the instrument search service ("instruments/search" on the instrument REST
    /// server).
    /// </summary>
    public class SearchRestConfig : RestConfigBase, ISearchRestConfig
    {
        private static readonly IMessageSerializer<InstrumentSearchResult> _serializer = new ProtobufSerializer<InstrumentSearchResult>();

        public SearchRestConfig() : base("instruments/search")
        {
            RequestedExchanges = new List<string>();
        }

        /// <summary>
        /// The exchanges a search is limited to, unless AllowBrowseOnAllExchange is set.
        /// </summary>
        public IEnumerable<string> RequestedExchanges { get; set; }

        /// <summary>
        /// When set, searches are not limited to RequestedExchanges.
        /// </summary>
        public bool AllowBrowseOnAllExchange { get; set; }

        /// <summary>
        /// True when the user is a bet input user.
        /// </summary>
        public bool BenInputEnable
        {
            get { return UserManager.Instance.IsBetInputUser; }
        }

        public IMessageSerializer<InstrumentSearchResult> GetDefSearchSerializer
        {
            get { return _serializer; }
        }
    }
}
