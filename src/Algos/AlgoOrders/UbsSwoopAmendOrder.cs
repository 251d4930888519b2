/*
 * Builds an amend for a UBS swoop order by reusing the new-order FIX message from UbsSwoopOrder
 * and changing only its message type.
 */
using CALRIRIX.Business.Algos.AlgoOrders.Ubs;
using CALRIRIX.Business.Algos.StrategyService;
using CALRIRIX.GeneralFunctionLibrary.Fix;


namespace CALRIRIX.Business.Algos.AlgoOrders
{
    public class UbsSwoopAmendOrder : UbsSwoopOrder
    {
        #region Constructor
        public UbsSwoopAmendOrder(IAlgorithmicStrategyService strategyService) : base(strategyService)
        {
        }
        #endregion // Constructor

        #region Override Methods
        public override FixMessage GetFixMessage(string clientOrderId)
        {
            FixMessage fixMessage = base.GetFixMessage(clientOrderId);
            // "G" is the FIX order cancel/replace request type; a null message is returned
            // unchanged.
            fixMessage?.Set(FixTag.MsgType, "G");
            return fixMessage;
        }
        #endregion // Override Methods
    }
}
