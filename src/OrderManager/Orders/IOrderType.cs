/*
 * Splits an order's definition into small parts: a side that holds its direction and can write
 * itself into a FIX message, and separate IValidatable parts for limit price, stop price, peg
 * difference, stop basis and tranche size.
 */
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.OrderManager
{
    public interface IOrderSide
    {
        TradeDirection Direction { get; set; }
        /// <summary>
        /// The message is passed by ref, so an implementation may replace the whole message and not
        /// only change its fields.
        /// </summary>
        void ProcessFixMessage(ref FixMessage msg);
    }

    public interface IOrderType_LimitPrice : IValidatable
    {
        double LimitPrice { get; set; }
        bool IsInEquitiesForm { get; set; }
    }

    public interface IOrderType_StopPrice : IValidatable
    {
        double StopPrice { get; set; }
        bool IsInEquitiesForm { get; set; }
    }

    public interface IOrderType_PegDifference : IValidatable
    {
        double PegDifference { get; set; }
        string ExecInstance { get; }
    }

    public interface IOrderType_StopBasis : IValidatable
    {
        TradeDirection Side { get; set; }
        bool ForceValidation { get; set; }
    }

    public interface IOrderType_TranchQty : IValidatable
    {
        decimal TranchSize { get; set; }
    }
}
