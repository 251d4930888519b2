/*
 * Produces the amend for a UBS TAP order: it takes the FIX message UbsTapOrder builds and switches
 * only its message type.
 */
using CALRIRIX.Business.Algos.AlgoOrders.Ubs;
using CALRIRIX.Business.Algos.StrategyService;
using CALRIRIX.GeneralFunctionLibrary.Fix;


namespace CALRIRIX.Business.Algos.AlgoOrders
{
    public class UbsTapAmendOrder : UbsTapOrder
    {
        #region Constructor
        public UbsTapAmendOrder(IAlgorithmicStrategyService strategyService) : base(strategyService)
        {
        }
        #endregion // Constructor

        #region Override Methods
        public override FixMessage GetFixMessage(string clientOrderId)
        {
            FixMessage fixMessage = base.GetFixMessage(clientOrderId);
            // MsgType "G" marks a FIX cancel/replace request; if the base returns null, null is
            // passed through.
            fixMessage?.Set(FixTag.MsgType, "G");
            return fixMessage;
        }
        #endregion // Override Methods
    }
}
