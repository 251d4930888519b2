using System;

namespace CALRIRIX.Business.Algos.OrderService
{
    /// <summary>
    /// Sends algorithmic orders; disposing it should stop further status notifications.
    /// </summary>
    public interface IAlgorithmicOrderService : IDisposable
    {
        void SendOrder(CALRIRIX.Business.Algos.AlgoOrders.L2AlgoOrderBase algorithmicOrder);

        /// <summary>
        /// Event will be fired when a L2Order status changes from OrderStates.ORDER_STATE_PENDING_NEW to OrderStates.ORDER_STATE_OPEN or to OrderStates.ORDER_STATE_REJECTED ONLY, 
        /// later changes of the L2Order status will propogate through the core event handling system.
        /// </summary>
        event EventHandler<OrderStatusChangedEventArgs> OrderStatusChanged;
    }
}
