/*
 * Layered order contracts. IL2Order_Fix extends IL2Order with type, quantity, side, prices and
 * account profile, plus the steps for initialising, placing and deleting an order and for reading
 * FIX messages. IL2Order_OTC adds currency, a feed scale factor, trailing and absolute stop/limit
 * distances and a backdated time. IL2Order_BetInput adds a stacked order id and a flag that leaves
 * the trade out of the transaction report.
 */
using System;
using CALRIRIX.Business.AccountManagement;
using CALRIRIX.Business.Pricing.L1;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.OrderManager
{
    public interface IL2Order_OTC : IL2Order_Fix
    {
        string Currency { get; set; }
        decimal ScaleFactorFromFeed { get; }

        bool TrailingStop { get; }
        double TrailingStep { get; set; }

        bool AbsoluteStopLimit { get; set; }
        double AbsStopDistance { get; set; }
        double AbsLimitDistance { get; set; }

        DateTime BackdatedDateAndTime { get; set; }
    }

    public interface IL2Order_Fix : IL2Order
    {
        OrderType Type { get; set; }
        PriceUpdateL1 MarketPrices { get; }
        IAllocationIdentifier AccountProfile { get; }
        decimal Quantity { get; set; }
        /// <summary>
        /// The type is nullable, so null is a third value besides true and false.
        /// </summary>
        bool? ForceOpen { get; set; }
        IOrderSide Side { get; set; }
        bool ControlledRisk { get; set; }
        string POADecisionMaker { get; set; }

        double LimitDistance { get; set; }

        double StopDistance { get; set; }

        void PrivateProcessOrder(ref string strOrder);
        void ProcessMetaData(FixMessage msg);
        void SetOrderPrices(FixMessage msg);
        void SetPhysicalTradeOverride(FixMessage msg);
        void SetPositionList(FixMessage msg);
        string DeleteOrder();
        void InitialiseOrder();
        string PlaceOrderWithOptionalOrderId(string orderId = null);
        void RaiseAccountProfileChangedEvents();
        void RaisePOAChangedEvents();
        void SetActionMode(bool isNew);
        /// <summary>
        /// Follows the try pattern: the bool return reports success, and the order reference and
        /// the message come back through out parameters.
        /// </summary>
        bool TryPlaceOrder(out string orderRef, out string message);
    }

    public interface IL2Order_BetInput : IL2Order_OTC
    {
        string StackedClOrdId { get; set; }
        bool ExcludeTransactionReport { get; set; }
    }
}
