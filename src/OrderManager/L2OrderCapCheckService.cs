/*
 * Runs the pre-send cap check for an L2 order. It screens the order's state, limits wave sizes
 * against the parent order and hands message building to L2OrderCapCheckMessageBuilder. A
 * rejection or a build failure is shown to the user and reported as a null message. The base class
 * receives the callback and reads the order through the nested context.
 */
using CALRIRIX.Business.OrderManager.Orders;
using CALRIRIX.Business.TradeBook;
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using System;
using System.Windows.Forms;

namespace CALRIRIX.Business.OrderManager
{
    public class L2OrderCapCheckService : CapCheckServiceBase
    {
        private static readonly Logger _logger = new Logger(typeof(L2OrderCapCheckService));

        private readonly L2OrderCapCheckServiceContext _context;
        private readonly L2Order_Fix _order;
        public L2OrderCapCheckService(L2Order_Fix order,TwoParamsDelegate<object, ICapCheckResult> callBack) : base(callBack)
        {
            if (order == null) throw new ArgumentNullException("order");
            this._order = order;
            _context = new L2OrderCapCheckServiceContext(order);
        }

        protected override CapCheckContext Context
        {
            get { return _context; }
        }

        protected override FixMessage CreateCapCheckRequestMessage()
        {
            // Invalid orders produce no request at all.
            if (!_order.IsValid) return null;
            if (_order.ActionMode == EActionModes.NewOrder || _order.ActionMode == EActionModes.NewParent || _order.ActionMode == EActionModes.NewWave)
            {
                // New orders are reset first; a NewOrder that carries a parent quantity is then
                // treated as a new parent.
                _order.Reset();
                if (_order.ActionMode == EActionModes.NewOrder && _order.ParentQuantity > 0)
                {
                    _order.ActionMode = EActionModes.NewParent;
                }
            }

            if (_order.ActionMode == EActionModes.AmendWave || _order.ActionMode == EActionModes.NewWave)
            {
                BaseOrder parent = TradeBook.TradeBook.Instance.Repository.GetOrder(_order.ParentOrder.ClientOrderId);
                // -1 marks a parent missing from the trade book, which the check below rejects
                // whatever the sizes.
                decimal sizeFilled =  parent != null ? parent.SizeFilled : -1; 
                BaseOrder bo =  _order.BaseOrder as BaseOrder;
                var parentQuantity = _order.ParentQuantity;
                var sizeOfChildOrders = TradeBook.DataModel.Utils.GetCumulativeChildOrderSize(_order.ParentOrder.ClientOrderId);
                // An amended wave gets its own current total added back to the room left; a new
                // wave gets nothing added.
                var modifier = _order.ActionMode == EActionModes.AmendWave ? bo.SizeTotal : decimal.Zero;

                // Example: a parent of 1000 with children totalling 600 leaves 400, so a new wave
                // of 500 fails. Amending a 200 wave to 500 gives 1000 - 600 + 200 = 600, which
                // passes.
                decimal maxSizeAllowed = parentQuantity - sizeOfChildOrders + modifier;
                if (maxSizeAllowed < _order.Quantity || MathsHelper.DecimalsEqual(sizeFilled,-1))
                {
                    Logger.LogInfo("*** CreateCapCheckRequestMessage maxSizeAllowed: " + maxSizeAllowed + " _order.Quantity " + _order.Quantity + " parentQuantity " + parentQuantity + " sizeOfChildOrders " + sizeOfChildOrders + " modifier " + modifier);
                    string e = "Cannot enter size of " + _order.Quantity + " when size left is " + maxSizeAllowed;
                    _logger.Error(e);
                    MessageBox.Show(e, "Error", MessageBoxButtons.OK);
                    return null;
                }
            }
            try
            {
                CapCheckMessageBuilder builder = new L2OrderCapCheckMessageBuilder(_order);
                FixMessage m = builder.GetMessage();
                return m;

            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                // Builder exceptions are logged and shown, and null tells the caller that no
                // request was made.
                MessageBox.Show("Failed to CapCheck order: " + ex.Message, "L2 Order");
                return null;
            }
        }

        /// <summary>
        /// Holds the L2 order for the base cap check workflow, exposed through Context.
        /// </summary>
        public class L2OrderCapCheckServiceContext : CapCheckContext
        {
            private readonly L2Order_Fix _order;

            public L2OrderCapCheckServiceContext(L2Order_Fix order)
            {
                this._order = order;
            }

            public L2Order_Fix Order
            {
                get
                {
                    return this._order;
                }
            }
        }
    }
}
