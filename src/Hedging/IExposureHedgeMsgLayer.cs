/*
 * Message layer for exposure hedging. It declares the lock state, the two update-type enums and
 * the handling instruction. The layer holds a message policy that declares the same four events
 * and send methods. It adds trade placement, an event for new pending hedge orders, and Fire
 * methods that build events from flat field lists.
 */
using System;

namespace CALRIRIX.Business.Hedging
{
    public enum Locked
    {
        False,
        True
    }

    /// <summary>
    /// Starts at 1, so Lock is 2 and Unlock is 3; the default value 0 matches no member.
    /// </summary>
    public enum UpdateType1
    {
        Delete=1,
        Lock,
        Unlock
    }

    /// <summary>
    /// Add is 1, Update is 2 and Delete is 3; 0 is unnamed, as in UpdateType1.
    /// </summary>
    public enum UpdateType2
    {
        Add = 1,
        Update,
        Delete
    }

    /// <summary>
    /// Only 1 and 3 are defined, so 2 has no name.
    /// </summary>
    public enum HandlInst
    {
        Auto = 1,
        Manual = 3
    }

    public interface IExposureHedgeMsgLayer
    {
        IExposureHedgeMsgPolicy MsgPolicy { get; }

        event EventHandler<HedgingOrderListRejectEventArgs> HedgingOrderListReject;

        event EventHandler<AdvisedHedgeTradeSnapshotResponseEventArgs> AdvisedHedgeTradeSnapshotResponse;

        event EventHandler<AdvisedHedgeOrderUpdateBroadcastEventArgs> AdvisedHedgeOrderUpdateBroadcast;

        event EventHandler<AdvisedHedgeOrderStateChangeRejectionEventArgs> AdvisedHedgeOrderStateChangeReject;

        void SendHedgingOrdersListRequest(string clientOrderId, string senderCompId, string targetCompId);

        /// <summary>
        /// Takes a nullable time and update type; the overload below makes both required and adds a
        /// reject reason. Here the first parameter is named exposureId, while the policy calls it
        /// clientOrderId.
        /// </summary>
        void SendAdvisedHedgeOrderStateChange(string exposureId, string originalClientOrderId,
            string senderCompId, string targetCompId,
            DateTime? transactTime, UpdateType1? updateType, string lockedBy);

        void SendAdvisedHedgeOrderStateChange(string exposureId, string originalClientOrderId,
            string senderCompId, string targetCompId,
            DateTime transactTime, UpdateType1 updateType, string lockedBy, string rejectReason);

        void SendStopExposureFlow(string symbol, string senderCompId, string targetCompId);

        void Dispose();

        event EventHandler<PendingNewExposureHedgeOrderEventArgs> PlaceExposureHedgeOrder;

        /// <summary>
        /// Price is passed as a string and size as a decimal, and the method returns a success
        /// flag.
        /// </summary>
        bool PlaceTrade(string exposureId, string orderRef,
            string client, string account,
            string symbol, GeneralFunctionLibrary.EnumTypes.TradeDirection side,
            string price, decimal size);

        void FireHedgingOrderListReject(string refSeqNum, string text, string exposureOrderId);

        /// <summary>
        /// updateType is a string here, whereas the broadcast Fire method takes UpdateType2.
        /// </summary>
        void FireHedgingOrdersListResponse(string symbol, double price, string orderId, string execId, 
            string clOrdId, GeneralFunctionLibrary.EnumTypes.TradeDirection side, decimal size, string ordType, 
            string timeInForce, string ordStatus, string senderCompId, string targetCompId, DateTime sendingTime,
            string updateType, string lockedBy, bool locked, bool lastTrade, int numMsgs);

        void FireAdvisedHedgeOrderStateChangeReject(string msgType, string cliOrdId, string text);

        void FireAdvisedHedgeOrderUpdateBroadcast(string clOrdId, string symbol, double price, string orderId, string execId, 
            GeneralFunctionLibrary.EnumTypes.TradeDirection side, decimal size, string ordType, string timeInForce, 
            string ordStatus, string senderCompId, string targetCompId, UpdateType2 updateType, string username, 
            bool locked, string lockedBy, DateTime sendingTime);
    }
}
