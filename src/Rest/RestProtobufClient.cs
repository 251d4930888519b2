using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using CALRIRIX.Business.Rest.Utils;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using CALRIRIX.Messaging.Protobuf_Services.Interface;
using RestSharp;

namespace CALRIRIX.Business.Rest
{
    /// <summary>
    /// Sends requests to a REST service named by an IRestConfig and reads its protobuf replies.
    /// A reply holding a list is a run of messages, each preceded by its length as a base-128
    /// varint. A failed request (no server address, no answer, a status other than 200) gives no
    /// data and is logged, so callers get an empty result and not an exception.
    /// </summary>
    internal class RestProtobufClient
    {
        /// <summary>
        /// The header that carries IRestConfig.XBenInputEnable.
        /// </summary>
        internal const string BenInputHeader = "X-BenInput-Enable";
        private const int TimeoutMilliseconds = 10000;

        private static readonly Logger _logger = new Logger(typeof(RestProtobufClient));
        private readonly IRestConfig _config;

        internal RestProtobufClient(IRestConfig config)
        {
            _config = config;
            // A server address given in the config wins over the one in the settings.
            if (string.IsNullOrEmpty(_config.RESTServerURL))
            {
                _config.RESTServerURL = _config.GetURLFromConfig();
            }
        }

        /// <summary>
        /// A request for the given resource below the service address, with the config's headers.
        /// </summary>
        internal DMARestRequest CreateRequest(string resource, Method method)
        {
            var request = new DMARestRequest { Resource = resource ?? string.Empty, Method = method };
            request.AddHeaders(_config.RESTHeaders);
            request.AddHeader("Accept", _config.GetReturnFormat());
            request.AddHeader(BenInputHeader, _config.XBenInputEnable);
            return request;
        }

        /// <summary>
        /// The reply's body, or null when the request failed.
        /// </summary>
        internal byte[] Send(IRestRequest request)
        {
            var client = CreateClient();
            if (client == null) return null;

            return ReadBody(client.Execute(request));
        }

        /// <summary>
        /// The reply's body, or null when the request failed or was cancelled.
        /// </summary>
        internal async Task<byte[]> SendAsync(IRestRequest request, CancellationToken token)
        {
            var client = CreateClient();
            if (client == null) return null;

            try
            {
                return ReadBody(await client.ExecuteAsync(request, token).ConfigureAwait(false));
            }
            catch (OperationCanceledException)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads a run of length-prefixed messages; a null body gives an empty list.
        /// </summary>
        internal static List<T> ReadItems<T>(IMessageSerializer<T> serializer, byte[] body)
        {
            var items = new List<T>();
            if (body == null) return items;

            using (var stream = new MemoryStream(body))
            {
                long length;
                while ((length = ReadVarint(stream)) >= 0)
                {
                    if (length > stream.Length - stream.Position)
                    {
                        throw new InvalidDataException("Truncated protobuf item in REST reply.");
                    }
                    var item = new byte[length];
                    stream.Read(item, 0, (int)length);
                    items.Add(serializer.DeserializeItem(new MemoryStream(item)));
                }
            }
            return items;
        }

        /// <summary>
        /// Reads one message that is the whole body; a null body gives default(T).
        /// </summary>
        internal static T ReadItem<T>(IMessageSerializer<T> serializer, byte[] body)
        {
            if (body == null) return default(T);
            return serializer.DeserializeItem(new MemoryStream(body));
        }

        /// <summary>
        /// The next base-128 varint, or -1 at the end of the stream.
        /// </summary>
        private static long ReadVarint(Stream stream)
        {
            long value = 0;
            int shift = 0;
            while (true)
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    if (shift == 0) return -1;
                    throw new InvalidDataException("Truncated length prefix in REST reply.");
                }
                value |= (long)(b & 0x7F) << shift;
                if ((b & 0x80) == 0) return value;
                shift += 7;
                if (shift > 63) throw new InvalidDataException("Bad length prefix in REST reply.");
            }
        }

        private RestClient CreateClient()
        {
            var url = _config.RESTServiceURL;
            if (string.IsNullOrEmpty(url))
            {
                _logger.Error("No REST server address; set the application setting {0}.", RestConfigBase.ServerUrlSetting);
                return null;
            }
            return new RestClient(url) { Timeout = TimeoutMilliseconds };
        }

        private static byte[] ReadBody(IRestResponse response)
        {
            if (response.ResponseStatus != ResponseStatus.Completed)
            {
                _logger.Error("REST request {0} failed: {1}", response.ResponseUri, response.ErrorMessage);
                return null;
            }
            if (response.StatusCode != HttpStatusCode.OK)
            {
                // Not found is an answer, not a fault: the service knows no such instrument.
                if (response.StatusCode != HttpStatusCode.NotFound)
                {
                    _logger.Error("REST request {0} answered {1}", response.ResponseUri, response.StatusCode);
                }
                return null;
            }
            return response.RawBytes ?? new byte[0];
        }
    }
}
