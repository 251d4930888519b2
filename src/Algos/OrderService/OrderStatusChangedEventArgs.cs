/*
 * Carries an order's status text and any rejection reason to handlers of a status-change event;
 * both strings are taken unchecked in the constructor and remain writable afterwards.
 */
using System;

namespace CALRIRIX.Business.Algos.OrderService
{
    public class OrderStatusChangedEventArgs : EventArgs
    {
        
        private string _orderStatus;
        private string _rejectionReason;

        public OrderStatusChangedEventArgs(string orderStatus, string rejectionReason)
        {
            OrderStatus = orderStatus;
            RejectionReason = rejectionReason;
        }
        public string OrderStatus
        {
            get => _orderStatus;
            set { _orderStatus = value; }
        }

        public string RejectionReason
        {
            get => _rejectionReason;
            set { _rejectionReason = value; }
        }
    }
}
