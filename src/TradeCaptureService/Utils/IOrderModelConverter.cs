using CALRIRIX.Business.OrderManager.CommissionOverride;
using CALRIRIX.Protobuf.Models;

namespace CALRIRIX.Business.TradeCaptureService.Utils
{
    /// <summary>
    /// Converts between L2Order_Fix and the trade capture protobuf messages.
    /// </summary>
    public interface IOrderModelConverter
    {
        /// <summary>
        /// Converts the <![CDATA[L2Order_Fix]]> message and populates the proto <![CDATA[TraceCaptureReport]]> representation since Trade Capture Report (TCR) service only accepts
        ///  Amend TCR with the given value for below fields:
        /// 
        ///  TradeReportTransactionType == 2 > Replace
        ///  TradeReportType == 0 > Submit
        ///  OrigTradeID "to be used by post execution analysis"
        ///  TotNumReports == 1 (Optional needs attention)
        ///  LastRptRequested == true (Optional needs attention)
        ///  
        /// Since the majority of the values are the same as new Trade Capture; at present used to amend
        /// We are calling the ConvertL2Order_FixToTradeCaptureNew to perform all the proto field to <![CDATA[L2Order_Fix]]> mapping.
        /// </summary>
        /// <param name="amendOrderID">because the amend allows for a brand new order to replace where the order ID will
        /// change this is here to be the new ID</param>
        TradeCaptureReport ConvertL2Order_FixToTradeCaptureAmend(L2Order_Fix l2Order_Fix, string amendOrderID);

        /// <summary>
        /// Builds a new trade capture report; the amend conversion also relies on this mapping.
        /// </summary>
        CALRIRIX.Protobuf.Models.TradeCaptureReport ConvertL2Order_FixToTradeCaptureNew(L2Order_Fix l2Order_Fix);

        ClientTradeCaptureReport ConvertL2Order_FixToClientTradeCaptureNew(L2Order_Fix l2Order_Fix);

        L2Order_Fix ConvertTradeCaptureToL2Order_Fix(CALRIRIX.Protobuf.Models.TradeCaptureReport tradeCapture);

        ClientTradeCaptureAccept GetClientTCAccept(string orderID, char fillType, string userName = "");

        ClientTradeCaptureReject GetClientTCReject(string orderId, string rejectOrderId, string reason, string userName = "");

        /// <summary>
        /// Maps the order manager's commission type to the protobuf enum of the same name.
        /// </summary>
        CALRIRIX.Protobuf.Models.CommissionType ConvertCommissionType(CALRIRIX.Business.OrderManager.CommissionOverride.CommissionType commission);
    }
}
