/*
 * A REST config that also supplies the IMessageSerializer of T through GetDefSearchSerializer.
 */
using CALRIRIX.Messaging.Protobuf_Services.Interface;

namespace CALRIRIX.Business.Rest
{
    public interface IProtobufRestConfig<T>: IRestConfig
    {
        IMessageSerializer<T> GetDefSearchSerializer { get; }
    }
}
