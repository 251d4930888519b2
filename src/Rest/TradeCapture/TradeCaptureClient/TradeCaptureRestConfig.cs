using CALRIRIX.Messaging.Protobuf_Services.Interface;
using CALRIRIX.Messaging.Protobuf_Services.Utilities;

namespace CALRIRIX.Business.Rest.TradeCapture.TradeCaptureClient
{
    /// <summary>
    /// What the trade capture configs share: the trade capture REST server, whose base address is
    /// the application setting TradeCaptureRestServerURL, and the protobuf reader of the service's
    /// reply, a T.
    /// </summary>
    public abstract class TradeCaptureRestConfig<T> : RestConfigBase, IProtobufRestConfig<T>
    {
        private static readonly IMessageSerializer<T> _serializer = new ProtobufSerializer<T>();

        protected TradeCaptureRestConfig(string servicePath) : base(servicePath, TradeCaptureServerUrlSetting)
        {
        }

        public IMessageSerializer<T> GetDefSearchSerializer
        {
            get { return _serializer; }
        }
    }
}
