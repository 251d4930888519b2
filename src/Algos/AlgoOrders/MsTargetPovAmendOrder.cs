/*
 * Builds the same FIX message as the target-POV order, then rewrites its MsgType to G, the FIX
 * cancel/replace request, so the same parameters go out as an amendment.
 */
using CALRIRIX.Business.Algos.AlgoOrders.MilaLio;
using CALRIRIX.Business.Algos.Enumerations;
using CALRIRIX.Business.Algos.StrategyService;
using CALRIRIX.Business.Algos.Trade;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.Algos.AlgoOrders
{
    public class MsTargetPovAmendOrder : MsTargetPovOrder
    {
        public MsTargetPovAmendOrder(IAlgorithmicStrategyService strategyService)
            : base(strategyService)
        {
            
        }

        public override FixMessage GetFixMessage(string clientOrderId)
        {
            var message = base.GetFixMessage(clientOrderId);

            //set to G amend
            message?.Set(FixTag.MsgType, "G");

            return message;
        }
    }
}
