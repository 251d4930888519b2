// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
using System.IO;

namespace CALRIRIX.Messaging.Protobuf_Services.Interface
{
    /// <summary>
    /// Reads one message of type T from a stream.
    /// </summary>
    public interface IMessageSerializer<T>
    {
        T DeserializeItem(Stream stream);
    }
}

namespace CALRIRIX.Messaging.Protobuf_Services.Utilities
{
    using CALRIRIX.Messaging.Protobuf_Services.Interface;

    /// <summary>
    /// Reads a protobuf-encoded T (a [ProtoContract] model) through protobuf-net.
    /// </summary>
    public class ProtobufSerializer<T> : IMessageSerializer<T>
    {
        public T DeserializeItem(Stream stream)
        {
            return ProtoBuf.Serializer.Deserialize<T>(stream);
        }
    }
}
