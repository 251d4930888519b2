/*
 * Exposes the bet-input orders grouped under one stacked order.
 */
using System.Collections.Generic;
using CALRIRIX.GeneralFunctionLibrary;

namespace CALRIRIX.Business.OrderManager.Orders
{
    public interface IL2Order_Stacked
    {
        ICollection<L2Order_BetInput> BetInputOrders { get; }
    }
}
