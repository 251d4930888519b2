/*
 * Sends the VWAP order as an amendment. It reuses the parent's FIX message and overwrites MsgType
 * with "G", the FIX order cancel/replace request; the inherited static Schema is the parent's.
 */
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.Algos.AlgoOrders
{
    public class UbsVolumeWeightedAveragePriceAmendOrder : UbsVolumeWeightedAveragePriceOrder
    {
        public UbsVolumeWeightedAveragePriceAmendOrder(CALRIRIX.Business.Algos.StrategyService.IAlgorithmicStrategyService strategyService) : base(strategyService)
        {

        }

        public override CALRIRIX.GeneralFunctionLibrary.Fix.FixMessage GetFixMessage(string clientOrderId)
        {
            var fixMessage = base.GetFixMessage(clientOrderId);
            // Null-conditional: if the base produces no message, null is returned without error.
            fixMessage?.Set(FixTag.MsgType, "G");
            return fixMessage;
        }
    }
}
