using CALRIRIX.Business.OrderManager;
using CALRIRIX.Business.OrderManager.Orders;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business
{
    /// <summary>
    /// The cap check request ("UCAP") for a stacked order: the orders as they would be placed, with
    /// no list id. The cap check service adds the request id.
    /// </summary>
    public class L2OrderStackedCapCheckMessageBuilder : L2OrderStackedMessageBuilder
    {
        public L2OrderStackedCapCheckMessageBuilder(IL2Order_Stacked order)
            : base(order)
        {
        }

        protected override void BuildMessage(FixMessage msg)
        {
            msg.Set(FixTag.MsgType, CapCheckConstants.MESSAGETYPE_CAPCHECK);
            base.BuildMessage(msg);
        }
    }
}
