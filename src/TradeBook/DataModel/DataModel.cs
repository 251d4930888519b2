/*
 * Defines the trade book's order model. The internal Operation enum names the kinds of change:
 * create, update, symbol price update and delete. PriceThresholds lists limit and stop kinds, each
 * in a plain and an absolute form. IBaseOrder exposes an order's identity, instrument, sizes,
 * prices, timing and status, many of them both as numbers and as preformatted strings. It raises
 * OrderUpdateEvent with two orders, and lets callers set the status, handle a cancel-reject FIX
 * message and clone the order.
 */
using CALRIRIX.Business.OrderManager;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using System;


namespace CALRIRIX.Business.TradeBook.DataModel
{
    /// <summary>
    /// Visible only inside this assembly; Create is zero and therefore the default.
    /// </summary>
    internal enum Operation
    {
        Create,
        Update,
        SymbolPriceUpdate,
        Delete
    }

    /// <summary>
    /// Limit is zero and the default. The absolute kinds come after the plain ones, so inserting a
    /// member would renumber the members after it.
    /// </summary>
    public enum PriceThresholds
    {
        Limit,
        Stop,
        AbsoluteLimit,
        AbsoluteStop
    }

    public interface IBaseOrder
    {
        /// <summary>
        /// Both arguments are typed as OrderManager.IOrder, so every raise carries two orders.
        /// </summary>
        event CALRIRIX.GeneralFunctionLibrary.Delegates.TwoParamsDelegate<OrderManager.IOrder, CALRIRIX.Business.OrderManager.IOrder> OrderUpdateEvent;

        TradeDirection StopSide { get; }
        string ClientOrderId { get; }
        string StatusCode { get; }
        string ExecInst { get; }
        /// <summary>
        /// Many numeric members, such as PegDifference, have a separate string companion.
        /// Implementers must supply each form themselves, because neither is derived from the other
        /// here.
        /// </summary>
        string PegDifferenceAsString { get; }
        double PegDifference { get; }
        string PegScope { get; }
        bool IsFX { get; }
        bool IsPeggedTradeType { get; }
        bool IsOTC { get; }
        bool IsBetInput { get; }
        bool IsHS { get; }
        bool IsFuture { get; }
        bool IsLondon { get; }
        bool IsStopOrder { get; }
        decimal CurrentSymbolPrice { get; }
        double TicksDelta { get; }
        string TicksDeltaAsString { get; }
        bool NeedsPricingInformation { get; }
        bool IsParentOrder { get; }
        string OrderTypeAsString { get; }
        string TransactionTime { get; }
        string Period { get; }
        string StopLevel { get; }
        string StopType { get; }
        string LimitLevel { get; }
        double LimitDistance { get; }
        string OrderTypeFriendly { get; }
        string StatusName { get; }
        string Client { get; }
        string FilterSymbolSfx { get; }
        string SymbolName { get; }
        TradeDirection Direction { get; }
        OrderSide Side { get; }
        string SizeAsString { get; }
        decimal SizeTotal { get; }
        decimal MaxFloorSize { get; }
        decimal SizeFilled { get; }
        string SizeFilledAsString { get; }
        decimal SizeLeft { get; }
        string SizeLeftAsString { get; }
        string L2IntraDayAuction { get; }
        string TimeInForceAsString { get; }
        DateTime ExpirationTime { get; }
        decimal AveragePrice { get; }
        string AveragePriceAsString { get; }
        string IcebergPublicCode { get; }
        bool IsIcebergParked { get; }
        DateTime OrderDateTime { get; }
        DateTime LastUpdate { get; }
        string OrderTypeLiteral { get; }
        string Channel { get; }
        string SiteType { get; }
        decimal StopPrice { get; }
        string StopPriceAsString { get; }
        double StopDistance { get; }
        string OrderId { get; }
        string Currency { get; }
        decimal PriceRaw { get; }
        decimal Price { get; }
        string PriceAsString { get; }
        string SecurityType { get; }
        string RejectionReason { get; }
        string TradeReport { get; }
        string OriginalClientOrderId { get; }
        string OriginalL2Account { get; }
        string SenderSubId { get; }
        string SecurityId { get; }
        string IDSource { get; }
        string ExecID { get; }
        string DatedFlag { get; }
        string BetInputUser { get; }
        /// <summary>
        /// The lower-case name stands as declared; the value is written through
        /// SetCurrentOrderStatus, not through a setter.
        /// </summary>
        string currentOrderStatus { get; }
        string CurrentOrderStatusRejectReason { get; }
        bool ClientTrade { get; }
        bool IsOffBook { get; }
        bool IsOffBook_OC { get; }
        bool IsClientTradeReport { get; }
        bool IsIceberg { get; }
        bool IsHiddenOrder { get; }
        bool IsRSPTradeType { get; }
        string Account { get; }
        string Symbol { get; }
        string SymbolSfx { get; }
        bool SmartRouted { get; }
        string DealID { get; }
        string Name { get; }
        /// <summary>
        /// This is the only property in the contract that has a setter; all other state is
        /// read-only through this interface.
        /// </summary>
        string SenderCompID { get; set; }

        /// <summary>
        /// Takes a FIX order status as a string, and is the way to change the status that
        /// currentOrderStatus reports.
        /// </summary>
        void SetCurrentOrderStatus(string newFixOrderStatus);
        void OnOrderCancelReject(CALRIRIX.GeneralFunctionLibrary.Fix.FixMessage msg);
        /// <summary>
        /// Returns object, so callers must cast the result to the order type they need.
        /// </summary>
        object Clone();
        /// <summary>
        /// Redeclared only so that the contract requires it; every object already has ToString.
        /// </summary>
        string ToString();
    }
}
