/*
 * Requests commission charges for a trade, passing size and price as strings, and returns the
 * result through a callback. Dispose is declared directly.
 */
namespace CALRIRIX.Business.SharesCharges
{
    public interface ICommissionValuesRequester
    {
        void RequestData(string account, string epic, string size, CALRIRIX.GeneralFunctionLibrary.EnumTypes.TradeDirection direction, string price, string currency, string channel, string executionType, CommissonRequester.CommissionRequesterChargesRespDelegate callback);

        void Dispose();
    }
}
