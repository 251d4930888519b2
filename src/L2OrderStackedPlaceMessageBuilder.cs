using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business
{
    /// <summary>
    /// The message that places a stacked order: a NewOrderList (35=E) whose ListID is the
    /// &lt;CLORDID&gt; the order manager fills in; each entry carries its order's StackedClOrdId.
    /// </summary>
    public class L2OrderStackedPlaceMessageBuilder : L2OrderStackedMessageBuilder
    {
        public L2OrderStackedPlaceMessageBuilder(L2Order_Stacked order)
            : base(order)
        {
        }

        protected override void BuildMessage(FixMessage msg)
        {
            msg.Set(FixTag.MsgType, "E");
            msg.Set(FixTag.ListID, "<CLORDID>");
            base.BuildMessage(msg);
        }
    }
}
