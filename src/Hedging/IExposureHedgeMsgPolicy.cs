/*
 * Disposable message policy for exposure hedging with Start and Stop. It sends hedge order list
 * requests, advised hedge state changes and stop-exposure-flow messages, and raises the same four
 * events as IExposureHedgeMsgLayer.
 */
using System;
using CALRIRIX.Business.Dictionary.DataModel;
namespace CALRIRIX.Business.Hedging
{
    public interface IExposureHedgeMsgPolicy : IDisposable
    {
        event EventHandler<HedgingOrderListRejectEventArgs> HedgingOrderListReject;

        event EventHandler<AdvisedHedgeTradeSnapshotResponseEventArgs> AdvisedHedgeTradeSnapshotResponse;

        event EventHandler<AdvisedHedgeOrderUpdateBroadcastEventArgs> AdvisedHedgeOrderUpdateBroadcast;

        event EventHandler<AdvisedHedgeOrderStateChangeRejectionEventArgs> AdvisedHedgeOrderStateChangeReject;

        void SendHedgingOrdersListRequest(string clientOrderId, string senderCompId, string targetCompId);

        /// <summary>
        /// The nullable overload leaves the time and type optional; the next overload requires them
        /// and adds a reject reason.
        /// </summary>
        void SendAdvisedHedgeOrderStateChange(string clientOrderId, string originalClientOrderId,
            string senderCompId, string targetCompId,
            DateTime? transactTime, UpdateType1? updateType, string lockedBy);

        void SendAdvisedHedgeOrderStateChange(string clientOrderId, string originalClientOrderId,
            string senderCompId, string targetCompId,
            DateTime transactTime, UpdateType1 updateType, string lockedBy, string rejectReason);

        void SendStopExposureFlow(string symbol, string senderCompId, string targetCompId);

        /// <summary>
        /// Start and Stop have no arguments and return nothing.
        /// </summary>
        void Start();

        void Stop();
    }

   
}
