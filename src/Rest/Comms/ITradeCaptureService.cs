using CALRIRIX.Business.Rest.Session;
using CALRIRIX.Business.Rest.TradeCapture;
using CALRIRIX.Business.Rest.TradeCapture.TradeCaptureDictionaries;
using CALRIRIX.Business.TradeCaptureService.Utils;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.Protobuf.Models;
using OneOf;
using Polly;
using RestSharp;
using System.Threading.Tasks;

namespace CALRIRIX.Business.Rest.Comms
{
    /// <summary>
    /// Trade capture reporting contract. Each operation has a blocking form returning bool and a
    /// Task form, and callers may use either, so any change in behaviour must be made to both.
    /// </summary>
    public interface ITradeCaptureService
    {
        /// <summary>
        /// For use by the Oddit. Created to ensure TRC can send Trades for execution. 
        /// </summary>
        bool CreateOrderTradeReport(L2Order_Fix order);

        /// <summary>
        /// Task form of CreateOrderTradeReport; it takes the same order and must report success the
        /// same way as the blocking call.
        /// </summary>
        Task<bool> CreateOrderTradeReportAsync(L2Order_Fix order);

        /// <summary>
        /// Looks up a trade report by its order id and rebuilds it as an L2Order_Fix.
        /// </summary>
        L2Order_Fix GetOrderTradeReport(string tradeReportOrderId);

        /// <summary>
        /// For use by the Oddit. Created to ensure TRC can request deleting of an order. 
        /// </summary>
        bool DeleteOrderTradeReport(string oldReportOrderId, string deleteReportOrderId);

        /// <summary>
        /// Task form of DeleteOrderTradeReport. The first id names the report being removed and the
        /// second names the delete request itself, so the two must not be swapped.
        /// </summary>
        Task<bool> DeleteOrderTradeReportAsync(string oldReportOrderId, string deleteReportOrderId);

        /// <summary>
        /// For use by WTS. Created to ensure TRC can request amending of an new existing order. 
        /// </summary>
        bool AmendOrderTradeReport(L2Order_Fix order, string deleteOrderID, string newAmendedOrderID);

        /// <summary>
        /// Task form of AmendOrderTradeReport. deleteOrderID names the report being replaced and
        /// newAmendedOrderID names its replacement.
        /// </summary>
        Task<bool> AmendOrderTradeReportAsync(L2Order_Fix order, string deleteOrderID, string newAmendedOrderID);

        /// <summary>
        /// Sends a client trade report, which is separate from the trade report sent by
        /// CreateOrderTradeReport.
        /// </summary>
        bool CreateClientOrderTradeReport(L2Order_Fix order);

        /// <summary>
        /// Task form of CreateClientOrderTradeReport.
        /// </summary>
        Task<bool> CreateClientOrderTradeReportAsync(L2Order_Fix order);

        /// <summary>
        /// For use by the Oddit. For automated client approval of a trade
        /// </summary>
        bool ApproveClientOrderTradeReport(string orderID, char fillTyp, string userName = "");

        /// <summary>
        /// Task form of ApproveClientOrderTradeReport. The default empty userName is passed through
        /// as it stands.
        /// </summary>
        Task<bool> ApproveClientOrderTradeReportAsync(string orderID, char fillTyp, string userName = "");

        /// <summary>
        /// For use by the Oddit, For sending a reject for a client trade.
        /// </summary>
        bool RejectClientOrderTradeReport(string orderID, string rejectOrderId, string reason, string userName = "");

        /// <summary>
        /// Task form of RejectClientOrderTradeReport. rejectOrderId names the reject request, and
        /// orderID names the client trade being rejected.
        /// </summary>
        Task<bool> RejectClientOrderTradeReportAsync(string orderID, string rejectOrderId, string reason, string userName = "");
    }
}
