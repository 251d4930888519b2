/*
 * Order type for RSP instrument details that takes its instrument straight from the RSPInstDef it
 * is built from and adds the base order's client to cancel messages.
 */
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Business.OrderManager.Orders;
using CALRIRIX.Business.TradeBook.DataModel;

namespace CALRIRIX.Business
{
    public class L2Order_RSP_Alt : L2Order_Fix
    {
      
        protected L2Order_RSP_Alt(L2OrderManager orderManager, object orderDetails, bool unitTest, IUserManager userManager, IInstrumentDefinitionService instrumentDefinitionService)
            : base(orderManager, orderDetails, userManager, instrumentDefinitionService)
        {
            // The cast assumes an RSPInstDef; CreateInstance checks this first, so creating
            // through it avoids an invalid cast.
            Instrument = ((RSPInstDef)orderDetails).InstrumentDef;
            // Must follow the Instrument assignment so the order type is built from the RSP
            // definition.
            _OrderType = new L2OrderType_RSP(this.Instrument);
        }

        internal static new L2Order CreateInstance(L2OrderManager orderManager, object orderDetails, bool unitTest, IUserManager userManager, IInstrumentDefinitionService instrumentDefinitionService)
        {
            var orderCreationStatus = OrderSupported(orderDetails);
            if (orderCreationStatus)
            {
                return new L2Order_RSP_Alt(orderManager, orderDetails, unitTest, userManager, instrumentDefinitionService);
            }
            else
                return null;
        }

        /// <summary>
        /// True only for an RSPInstDef instance; null or any other type gives false.
        /// </summary>
        internal static bool OrderSupported(object order_details)
        {
            var rspinstdef = order_details as RSPInstDef;
            if (rspinstdef != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        protected override void OrderCancel(ref FixMessage msg)
        {
            base.OrderCancel(ref msg);
            // ClientID is added only when BaseOrder is a BaseOrder instance; otherwise the cancel
            // goes out as the base built it.
            BaseOrder bo = this.BaseOrder as BaseOrder;
            if (bo != null)
            {
                msg.Set(FixTag.ClientID, bo.Client);
            }
        }
    }
}
