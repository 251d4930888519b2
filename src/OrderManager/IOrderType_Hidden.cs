namespace CALRIRIX.Business.OrderManager
{
    /// <summary>
    /// Marks order types whose size is not displayed in the market (sent with MaxFloor 0).
    /// </summary>
    public interface IOrderType_Hidden
    {
    }
}
