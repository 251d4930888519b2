using CALRIRIX.Protobuf.Models;

namespace CALRIRIX.Business.Rest.TradeCapture.TradeCaptureClient
{
    /// <summary>
    /// Config of the client trade report service, "tradecapture/client-reports" on the trade
    /// capture server, to which a new client trade report is posted.
    /// </summary>
    public class TradeCaptureReportClientConfig : TradeCaptureRestConfig<ClientTradeCaptureReport>
    {
        public TradeCaptureReportClientConfig() : base("tradecapture/client-reports")
        {
        }
    }
}
