/*
 * Lets a back-dated trades view be told of order type changes and of the current order.
 */
using CALRIRIX.Business.OrderManager;

namespace CALRIRIX.Business.BetInput
{
    public interface IBackDatedView
    {
        void OnOrderTypeChanged(string orderType);

        void SetOrder(IL2Order_BetInput order);
    }
}
