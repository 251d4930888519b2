using CALRIRIX.Protobuf.Models;

namespace CALRIRIX.Business.Rest.TradeCapture.TradeCaptureClient
{
    /// <summary>
    /// Config of the client trade approval service, "tradecapture/client-reports/accept" on the
    /// trade capture server, to which a ClientTradeCaptureAccept is posted.
    /// </summary>
    public class ClientTradeCaptureAcceptConfig : TradeCaptureRestConfig<ClientTradeCaptureAccept>
    {
        public ClientTradeCaptureAcceptConfig() : base("tradecapture/client-reports/accept")
        {
        }
    }
}
