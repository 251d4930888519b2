/*
 * Models an order placed under a parent Order and keeps only the parent's client order id to tie
 * it back to that parent.
 */
using CALRIRIX.Business.OrderManager;

namespace CALRIRIX.Business.TradeBook.DataModel
{
    public sealed class ChildOrder : BaseOrder
    {
        private string _parentOrderId;


        /// <summary>
        /// Takes the parent id from parentOrder.ClientOrderId through the one-argument constructor,
        /// then copies the other fields through InitialiseFromParent; a null parentOrder throws
        /// before that runs.
        /// </summary>
        public ChildOrder(string OrderID, Order parentOrder, OrderType OT, decimal Qty, string StatusCode)
            : this(parentOrder.ClientOrderId)
        {
            InitialiseFromParent(OrderID, parentOrder, OT, Qty, StatusCode);
        }



        public ChildOrder(string parentOrderId)
        {
            _parentOrderId = parentOrderId;
        }

        public ChildOrder(string parentOrderId, IUserManager userManager)
            : base(userManager)
        {
            _parentOrderId = parentOrderId;
        }



        public string ParentOrderId
        {
            get { return _parentOrderId; }
            internal set { _parentOrderId = value; }
        }
    }
}
