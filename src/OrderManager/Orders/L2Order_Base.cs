/*
 * Two order-state enums: a detailed one covering sending, confirmation, rejection, full and
 * partial fills and replacement, and a short one with only sent, accepted and rejected.
 */
namespace CALRIRIX.Business.OrderManager.Orders
{
    /// <summary>
    ///     The state of the Order.
    /// </summary>
    public enum EOrderState
    {
        ORDER_NOT_SENT,
        ORDER_SENT,
        ORDER_CONFIRMED,
        ORDER_REJECTED,
        ORDER_FILL,
        ORDER_PARTIAL_FILL,
        ORDER_REPLACED,
    };

    public enum OrderState
    {
        Sent,
        Accepted,
        Rejected
    }
}
