/*
 * Pairs a BaseOrder with an Operation; only code in this assembly can create one or read its
 * Operation, while Order is public.
 */
namespace CALRIRIX.Business.TradeBook.DataModel
{
    /// <summary>
    /// Immutable object contains updated order and operation name
    /// </summary>
    public struct OrderUpdate
    {
        private readonly BaseOrder _order;
        private readonly Operation _operation;


        internal OrderUpdate(BaseOrder order, Operation operation)
        {
            _order = order;
            _operation = operation;
        }

        public BaseOrder Order
        {
            get { return _order; }
        }


        internal Operation Operation
        {
            get { return _operation; }
        }
    }
}
