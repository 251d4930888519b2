/*
 * Places several bet-input orders as one stacked order. The child orders are copied at
 * construction, and each is pre-processed with its own StackedClOrdId. A single FIX message is
 * built for the whole stack, the children are post-processed, and the message goes out once to the
 * account manager's trade server.
 */
using System;
using System.Collections.Generic;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.Business.OrderManager;
using CALRIRIX.Business.OrderManager.Orders;

namespace CALRIRIX.Business
{
    public class L2Order_Stacked : L2Order_Fix, IL2Order_Stacked
    {
        private readonly ICollection<L2Order_BetInput> _betInputOrders;
        private readonly L2OrderManager _orderManager;

        /// <summary>
        /// Returns null unless the details are an L2Order_Stacked_Request; its Orders property
        /// already hands back a copy.
        /// </summary>
        internal static new L2Order CreateInstance(L2OrderManager orderManager, Object orderDetails, IUserManager userManager, IInstrumentDefinitionService instrumentDefinitionService)
        {
            L2Order_Stacked_Request orderRequest = orderDetails as L2Order_Stacked_Request;

            if (orderRequest != null)
            {
                return new L2Order_Stacked(orderManager, orderRequest.Orders, userManager, instrumentDefinitionService);
            }
            else
                return null;
        }

        /// <summary>
        /// Returns a new list each time, so callers cannot add or remove children, though the order
        /// objects themselves are shared.
        /// </summary>
        public ICollection<L2Order_BetInput> BetInputOrders
        {
            get
            {
                return new List<L2Order_BetInput>(_betInputOrders);
            }
        }

        private L2Order_Stacked(L2OrderManager orderManager, ICollection<L2Order_BetInput> betInputOrders, IUserManager userManager, IInstrumentDefinitionService instrumentDefinitionService)
            : base(orderManager, userManager, instrumentDefinitionService)
        {
            _orderManager = orderManager;
            _betInputOrders = new List<L2Order_BetInput>(betInputOrders);
        }

        public override string PlaceOrderWithOptionalOrderId(string orderId = null)
        {
            foreach (L2Order_BetInput o in _betInputOrders)
            {
                o.PreProcessOrderPublic(o.StackedClOrdId);
            }

            L2OrderStackedPlaceMessageBuilder builder = new L2OrderStackedPlaceMessageBuilder(this);
            FixMessage fix = builder.GetMessage();

            foreach (L2Order_BetInput o in _betInputOrders)
            {
                o.PostProcessOrderPublic();
            }

            // Sent as a non-parent order with no preset client order id; the id that comes back is
            // the method's result.
            String orderID = _orderManager.PlaceOrder(fix.ToString(), _orderManager.AccountMan.TradeServerName, false, null);
            return orderID;
        }        
    }
}
