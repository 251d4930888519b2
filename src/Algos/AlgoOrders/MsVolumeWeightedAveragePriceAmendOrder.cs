/*
 * Reuses the VWAP order's FIX message and changes its MsgType to G, the FIX cancel/replace
 * request, so the same VWAP parameters amend an existing order.
 */
using CALRIRIX.Business.Algos.AlgoOrders.MilaLio;
using CALRIRIX.Business.Algos.Enumerations;
using CALRIRIX.Business.Algos.StrategyService;
using CALRIRIX.Business.Algos.Trade;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.Algos.AlgoOrders
{
    public class MsVolumeWeightedAveragePriceAmendOrder : MsVolumeWeightedAveragePriceOrder
    {
        public MsVolumeWeightedAveragePriceAmendOrder(IAlgorithmicStrategyService strategyService)
            : base(strategyService)
        {
            
        }

        public override FixMessage GetFixMessage(string clientOrderId)
        {
            var message = base.GetFixMessage(clientOrderId);

            // When the base produces no message, null is passed straight back.
            if (message == null)
            {
                return null;
            }

            //set to G amend
            message?.Set(FixTag.MsgType, "G");

            return message;
        }
    }
}
