using CALRIRIX.Protobuf.Models;

namespace CALRIRIX.Business.Rest.TradeCapture.TradeCaptureClient
{
    /// <summary>
    /// Config of the client trade rejection service, "tradecapture/client-reports/reject" on the
    /// trade capture server, to which a ClientTradeCaptureReject is posted.
    /// </summary>
    public class ClientTradeCaptureRejectConfig : TradeCaptureRestConfig<ClientTradeCaptureReject>
    {
        public ClientTradeCaptureRejectConfig() : base("tradecapture/client-reports/reject")
        {
        }
    }
}
