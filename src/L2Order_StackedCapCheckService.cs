/*
 * Cap-check service for a stacked order. The base class drives the check and calls back with the
 * result, while this class supplies a context holding the order and a request message built from
 * it.
 */
using System;
using CALRIRIX.Business.OrderManager;
using CALRIRIX.Business.OrderManager.Orders;
using CALRIRIX.GeneralFunctionLibrary.Delegates;

namespace CALRIRIX.Business
{
    public class L2Order_StackedCapCheckService : CapCheckServiceBase
    {
        public class L2Order_StackedCapCheckContext : CapCheckContext
        {
            private readonly L2Order_Stacked _order;

            public L2Order_StackedCapCheckContext(L2Order_Stacked order)
            {
                _order = order;
            }

            public L2Order_Stacked Order
            {
                get { return _order; }
            }
        }

        private readonly L2Order_StackedCapCheckContext _context;
        private readonly L2Order_Stacked _order;

        public L2Order_StackedCapCheckService(L2Order_Stacked order, TwoParamsDelegate<Object, ICapCheckResult> callBack)
            : base(callBack)
        {
            _order = order;
            // The context is created once here, and Context returns this same instance every time.
            _context = new L2Order_StackedCapCheckContext(order);
        }

        protected override CapCheckContext Context
        {
            get {
                return _context;
            }
        }

        protected override GeneralFunctionLibrary.Fix.FixMessage CreateCapCheckRequestMessage()
        {
            // A new builder and message are made on each call, so the request reflects the order's
            // state at that moment.
            L2OrderStackedCapCheckMessageBuilder builder = new L2OrderStackedCapCheckMessageBuilder((IL2Order_Stacked)_order);
            GeneralFunctionLibrary.Fix.FixMessage fix = builder.GetMessage();
            return fix;
        }

      
    }
}
