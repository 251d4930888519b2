/*
 * Holds the child bet-input orders for a stacked order, copying the list on construction and on
 * every read so neither side can change the other's list.
 */
using System.Collections.Generic;

namespace CALRIRIX.Business
{
    public class L2Order_Stacked_Request
    {
        private readonly ICollection<L2Order_BetInput> _orders;       

        public L2Order_Stacked_Request(ICollection<L2Order_BetInput> orders)
        {
            _orders = new List<L2Order_BetInput>(orders);
        }

        public ICollection<L2Order_BetInput> Orders
        {
            get { return new List<L2Order_BetInput>(_orders); }
        }
    }
}
