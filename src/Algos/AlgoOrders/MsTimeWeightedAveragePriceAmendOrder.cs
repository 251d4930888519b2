/*
 * Amend variant of the MS TWAP order: it builds the same FIX message as its base, then changes
 * MsgType from D to G, the FIX Order Cancel/Replace Request.
 */
using CALRIRIX.Business.Algos.StrategyService;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.Algos.AlgoOrders
{
    public class MsTimeWeightedAveragePriceAmendOrder : MsTimeWeightedAveragePriceOrder
    {
        public MsTimeWeightedAveragePriceAmendOrder(IAlgorithmicStrategyService strategyService)
            : base(strategyService)
        {
        }

        public override FixMessage GetFixMessage(string clientOrderId)
        {
            var message = base.GetFixMessage(clientOrderId);
            // The base's schema-failure null is passed straight through.
            message?.Set(FixTag.MsgType, "G");
            return message;
        }
    }
}
