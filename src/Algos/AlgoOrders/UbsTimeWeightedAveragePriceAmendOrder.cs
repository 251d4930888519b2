/*
 * Sends the TWAP order as an amendment. It builds the parent's FIX message and changes MsgType to
 * "G", the FIX order cancel/replace request. The inherited static Schema is the parent's field.
 */
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.Algos.AlgoOrders
{
    public class UbsTimeWeightedAveragePriceAmendOrder : UbsTimeWeightedAveragePriceOrder
    {
        public UbsTimeWeightedAveragePriceAmendOrder(CALRIRIX.Business.Algos.StrategyService.IAlgorithmicStrategyService strategyService) : base(strategyService)
        {

        }

        public override CALRIRIX.GeneralFunctionLibrary.Fix.FixMessage GetFixMessage(string clientOrderId)
        {
            // If the base returns null, the null-conditional call skips the tag and null is
            // returned.
            var fixMessage = base.GetFixMessage(clientOrderId);
            fixMessage?.Set(FixTag.MsgType, "G");
            return fixMessage;
        }
    }
}
