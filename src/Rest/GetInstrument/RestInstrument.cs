using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CALRIRIX.Business.Rest.GetInstrument.Utilities;
using CALRIRIX.Protobuf.Models;
using RestSharp;

namespace CALRIRIX.Business.Rest.GetInstrument
{
    /// <summary>
    /// Looks instruments up on the instrument REST service: GET with the identifier and its type as
    /// query parameters; the reply is one InstrumentProtobufDefinition, or 404 when the service
    /// knows no such instrument. A list is looked up one identifier at a time, all at once.
    /// </summary>
    public class RestInstrument : IRestInstrumentGet
    {
        private readonly IInstrumentRestConfig _config;
        private readonly RestProtobufClient _client;

        public RestInstrument(IInstrumentRestConfig config)
        {
            _config = config;
            _client = new RestProtobufClient(config);
        }

        /// <summary>
        /// Null when the instrument is not found or the service cannot be reached.
        /// </summary>
        public InstrumentProtobufDefinition GetInstrument(string identifier, InstrumentIdentifier.IdentifierType type = InstrumentIdentifier.IdentifierType.Unknown)
        {
            if (string.IsNullOrEmpty(identifier)) return null;

            return RestProtobufClient.ReadItem(_config.GetDefSearchSerializer, _client.Send(CreateRequest(identifier, type)));
        }

        public async Task<InstrumentProtobufDefinition> GetInstrumentAsync(CancellationToken token, string identifier, InstrumentIdentifier.IdentifierType type = InstrumentIdentifier.IdentifierType.Unknown)
        {
            if (string.IsNullOrEmpty(identifier)) return null;

            var body = await _client.SendAsync(CreateRequest(identifier, type), token).ConfigureAwait(false);
            return RestProtobufClient.ReadItem(_config.GetDefSearchSerializer, body);
        }

        /// <summary>
        /// The instruments found, in the order asked; those not found are left out.
        /// </summary>
        public IList<InstrumentProtobufDefinition> GetInstruments(IEnumerable<InstrumentIdentifier> instrumentToQuery)
        {
            return GetInstrumentsAsync(CancellationToken.None, instrumentToQuery).GetAwaiter().GetResult();
        }

        public async Task<IList<InstrumentProtobufDefinition>> GetInstrumentsAsync(CancellationToken token, IEnumerable<InstrumentIdentifier> instrumentToQuery)
        {
            var lookups = (instrumentToQuery ?? Enumerable.Empty<InstrumentIdentifier>())
                .Where(x => x != null && !string.IsNullOrEmpty(x.Value))
                .Select(x => Task.Run(() => GetInstrumentAsync(token, x.Value, x.Type)))
                .ToList();

            var results = await Task.WhenAll(lookups).ConfigureAwait(false);
            return results.Where(x => x != null).ToList();
        }

        private IRestRequest CreateRequest(string identifier, InstrumentIdentifier.IdentifierType type)
        {
            var request = _client.CreateRequest(string.Empty, Method.GET);
            request.AddQueryParameter(_config.IdentifierParam, identifier);
            request.AddQueryParameter(_config.TypeParam, type.ToString());
            return request;
        }
    }
}
