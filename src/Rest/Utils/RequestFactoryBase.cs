/*
 * Builds a new T through its parameterless constructor and fills in the account, order and
 * trade-date values that IRequest exposes.
 */
namespace CALRIRIX.Business.Rest.Utils
{
    public class RequestFactoryBase<T> where T : class, IRequest, new()
    {
        public static T CreateInstance(string accountId, string orderId, string tradeDate)
        {
            T newObj = new T();
            newObj.accountID = accountId;
            newObj.tradeDate = tradeDate;
            newObj.orderId   = orderId;
            return newObj;
        }
    }
}
