using System;
using CALRIRIX.Business.OrderManager;

namespace CALRIRIX.Business
{
    /// <summary>
    ///     <para>Order Type Changed event argument class.</para>
    /// </summary>
    public class OrderTypeChangedEventArgs : EventArgs
    {
        #region Fields

        /// <summary>
        /// Both values are fixed when the object is made.
        /// </summary>
        private readonly OrderType _newOrderType;
        private readonly OrderType _oldOrderType;

        #endregion Fields

        /// <summary>
        /// Initialise an instance of OrderTypeChangedEventArgs.
        /// </summary>
        /// <param name="oldOrderType">Order Type before the change.</param>
        /// <param name="newOrderType">Order Type after the change.</param>
        public OrderTypeChangedEventArgs(OrderType oldOrderType, OrderType newOrderType)
        {
            // The old type comes first; callers must keep this argument order.
            _oldOrderType = oldOrderType;
            _newOrderType = newOrderType;
        }

        #region Public Properties

        /// <summary>
        /// Order Type prior to the change.
        /// </summary>
        public OrderType OldOrderType
        {
            get { return _oldOrderType; }
        }

        /// <summary>
        /// Order Type after the change.
        /// </summary>
        public OrderType NewOrderType
        {
            get { return _newOrderType; }
        }

        #endregion Public Properties
    }
}
