/*
 * Builds futures orders on top of the FIX order class. CreateInstance accepts a future instrument
 * definition, or a BaseOrder, given directly or inside a WaveOrderRequest, whose segment belongs
 * to an exchange aliased FUTURE. Each order carries a client-trade flag, taken from the base order
 * or derived from the account manager, and writes it into the IGClientTrade tag on new and amended
 * messages. Before sending, the order can create and store a parent order for attached orders. It
 * registers a new repository order when it has neither a base order nor a parent order.
 */
using System;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Extension;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Business.OrderManager;
using CALRIRIX.Business.TradeBook.DataModel;

namespace CALRIRIX.Business
{
    // Future order inherits from FIX order.

    #region FutureOrder
    public class L2Order_Future : L2Order_Fix
    {
        /// <summary>
        /// PrivateInit sets this on construction and again in InitialiseOrder, so a later
        /// InitialiseOrder overwrites any value assigned through ClientTrade.
        /// </summary>
        private bool _bClientTrade=false;

        protected L2Order_Future(L2OrderManager orderManager, object orderDetails, IUserManager userManager, IInstrumentDefinitionService instrumentDefinitionService) :
            base((IL2OrderManager)orderManager, orderDetails, userManager, instrumentDefinitionService)
        {
            PrivateInit();
        }

        private void PrivateInit()
        {
            // Check that the client order is an order and not another object type
            BaseOrder order = BaseOrder as BaseOrder;
            if (order != null)
            {
                _bClientTrade = order.ClientTrade;
            }
            else
            {
                // With no originating order, trades count as client trades unless the account
                // manager reports an IG user.
                _bClientTrade = !OrderManager.IGUser;
            }

        }

        public override void InitialiseOrder()
        {
            base.InitialiseOrder();

            PrivateInit();
        }

        protected override FixMessage CreateMessage()
        {
            FixMessage msg = base.CreateMessage();

            msg.Set(FixTag.IGClientTrade, ClientTradeValue);

            return msg;
        }

        protected override void OrderAmend(ref FixMessage msg)
        {
            // The tag is set before the base amend runs, so it is already in the message when
            // base.OrderAmend is called.
            msg.Set(FixTag.IGClientTrade, ClientTradeValue);
           base.OrderAmend(ref msg);
            
        }

        public bool ClientTrade
        {
            get
            {
                return _bClientTrade;
            }
            set
            {
                _bClientTrade = value;
            }
        }

        public string ClientTradeValue
        {
            get
            {
                if (_bClientTrade)
                {
                    // Client trades map to OMNIBUS, house trades to BRATEVIK.
                    return "OMNIBUS";
                }
                else
                {
                    return "BRATEVIK";
                }
            }
        }

        /// <summary>
        /// Creates a parent only once, and only when both ParentQuantity and Quantity are set and
        /// non-zero. For example, ParentQuantity 5 with Quantity 2 produces a parent order for 5
        /// under a fresh parent ID, which is registered in the trade book and kept in ParentOrder.
        /// A ParentQuantity of 0 builds nothing.
        /// </summary>
        protected override void BuildAttachedParentOrder()
        {
            if ((ParentOrder != null) || (ParentQuantity.IsMinValue()) || (MathsHelper.DecimalsEqual(ParentQuantity, decimal.Zero)) || Quantity.IsMinValue() ||
                (MathsHelper.DecimalsEqual(Quantity, decimal.Zero)))
                return;
            else
            {
                string strParentSeqNo = OrderManager.NewClientOrderID(true);
                BaseOrder parentOrder = new Order(strParentSeqNo, Instrument, false, OrderManager.AccountMan.UserName,
                    AccountAsString(), Side, null, ParentQuantity, ClientTrade, "A",
                    StopDistance, LimitDistance);
                BAttached = true;
                TradeBook.TradeBook.Instance.Repository.AddOrder(parentOrder);
                ParentOrder = parentOrder;
            }
        }
        protected override void PreProcessOrder(string orderID)
        {
            try
            {
                // An order with neither an originating order nor a parent is registered here under
                // the given ID; otherwise the base class handles it.
                if (BaseOrder == null && ParentOrder == null)
                {
                    CALRIRIX.Business.TradeBook.DataModel.Order order = new CALRIRIX.Business.TradeBook.DataModel.Order
                        (orderID, Instrument, false, OrderManager.AccountMan.UserName, AccountAsString(), Side, Type,
                        Quantity, ClientTrade, "A", StopDistance, LimitDistance);
                    _MyOrder = order;
                    TradeBook.TradeBook.Instance.Repository.AddOrder(order);
                }
                else
                {
                    base.PreProcessOrder(orderID);
                }
            }
            catch (Exception ex)
            {
                // Repository failures are logged and not rethrown, so the caller continues even
                // when the order was not stored.
                GeneralFunctionLibrary.Logger.Logger.LogError("Error inserting order into repository", ex);
            }
        }

        #region internal

        internal static L2Order CreateInstance(L2OrderManager order_man, object order_details, IUserManager userManager, IInstrumentDefinitionService instrumentDefinitionService)
        {
            if (OrderSupported(order_details))
            {
                return new L2Order_Future(order_man, order_details, userManager, instrumentDefinitionService);
            }

            return null;
        }

        /// <summary>
        /// Checks the instrument type first, then falls back to a wave request's order when the
        /// details are not a BaseOrder themselves.
        /// </summary>
        internal static bool OrderSupported(object order_details)
        {
            if (order_details is InstrumentDefinitionFuture)
            {
                return true;
            }

            BaseOrder test_order = order_details as BaseOrder;
            if (test_order == null)
            {
                WaveOrderRequest waveRequest = order_details as WaveOrderRequest;
                if (waveRequest != null)
                {
                    test_order = waveRequest.Order;
                }
            }

            if (test_order != null)
            {
                // The details are rejected when there is no exchange definition service, when the
                // segment maps to no exchange, or when that exchange lacks the FUTURE alias.
                IExchangeDefinitionService esrv = ExchangeDefinitionService.Instance(false);

                if (esrv != null)
                {
                    ExchangeDefinition exchange = esrv.GetExchangeBySegmentID(test_order.SymbolSfx);
                    if (exchange != null && exchange.HasAlias("FUTURE"))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only a future definition on a tradable exchange yields the Future type; every other case
        /// returns null.
        /// </summary>
        internal static Type TradableType(InstrumentDefinitionClass testobject)
        {
            InstrumentDefinitionFuture temp = testobject as InstrumentDefinitionFuture;
            if (temp != null)
            {
                if (temp.Exchange.Tradable)
                {
                    return typeof(L2Order_Future);
                }
            }

            return null;
        }

        #endregion
    }
    #endregion
}
